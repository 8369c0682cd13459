namespace BriteLio.Service
{
    /// <summary>
    /// The middleware that writes the service's response headers.
    /// </summary>
    public interface IHeaderWriterMiddleware : IMiddleware
    {
    }
}
