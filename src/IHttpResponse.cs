namespace Cytera.Manimal.Http
{
    /// <summary>
    /// Result of an <see cref="HttpRequest" />: the body on success, else the error.
    /// </summary>
    public interface IHttpResponse
    {
        ResponseStatus ResponseStatus { get; }

        string Content { get; }

        string ErrorMessage { get; }
    }
}
