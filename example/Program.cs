/*
 * Maps one file name through a manifest loaded over HTTP, then downloads any further arguments as
 * patches and prints each result. Both steps post their callbacks to the same context, and Main
 * blocks on a wait handle until they report. The manifest is loaded in versioned mode with one
 * retry. Patches run at most two at a time, with a 10-second timeout and one retry each.
 */
using System;
using System.Threading;

namespace Cytera.Manimal.Steamboat.Example
{
    /// <summary>
    /// Maps a file name through a manifest loaded over HTTP, then loads patches, printing what each reports.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Both the manifest URL and the file name are required, so fewer than two arguments
            // return 1 before anything is loaded.
            if (args.Length < 2)
            {
                Console.WriteLine("usage: Example <manifest-url> <file-name> [<patch-url>...]");
                return 1;
            }

            // The base SynchronizationContext posts work to the thread pool, so the callbacks run
            // without a message loop.
            var context = new SynchronizationContext();
            var config = new FmsConfig { Mode = FmsMode.VersionedFile, ManifestUrl = args[0], RetryLimit = 1 };
            using (var fms = HttpFmsBuilder.From(config).SynchronizationContext(context).Build())
            using (var done = new ManualResetEventSlim())
            {
                fms.Load(() =>
                {
                    Console.WriteLine("{0} -> {1}", args[1], fms.GetFileName(args[1]));
                    done.Set();
                }, (error, tries) =>
                {
                    Console.WriteLine("manifest failed after {0} tries: {1}", tries, error);
                    done.Set();
                });
                // Waiting here keeps the using block from disposing the FMS, which would abort the
                // manifest request before either callback sets the event.
                done.Wait();
            }

            // The countdown starts at the number of patch arguments: "m f p1 p2" needs two
            // signals, and with no patches it starts at zero and Wait returns at once.
            using (var patches = new HttpPatchLoader(context, 2, TimeSpan.FromSeconds(10), 1))
            using (var pending = new CountdownEvent(args.Length - 2))
            {
                patches.PatchLoaded += (url, content) =>
                {
                    Console.WriteLine("{0}: {1}", url, content.Trim());
                    pending.Signal();
                };
                patches.PatchFailed += (url, error, tries) =>
                {
                    Console.WriteLine("{0} failed after {1} tries: {2}", url, tries, error);
                    pending.Signal();
                };
                for (var i = 2; i < args.Length; i++)
                {
                    patches.Load(args[i]);
                }
                pending.Wait();
            }
            return 0;
        }
    }
}
