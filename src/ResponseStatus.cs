namespace Cytera.Manimal.Http
{
    /// <summary>
    /// Outcome of an HTTP request.
    /// </summary>
    public enum ResponseStatus
    {
        Success,
        Error,
        Aborted
    }
}
