/*
 * TryHandle takes an HTTP status and body and reports whether it handled them.
 */
using System.Net;

namespace SolbeTec.Plugins.Build
{
    public interface IOperaGxRequestHandlerStrategy
    {
        bool TryHandle(HttpStatusCode statusCode, string content);
    }
}
