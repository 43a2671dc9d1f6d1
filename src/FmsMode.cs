namespace Cytera.Manimal.Steamboat
{
    /// <summary>
    /// How an FMS maps file names.
    /// </summary>
    public enum FmsMode
    {
        Passthrough,
        VersionedFile
    }
}
