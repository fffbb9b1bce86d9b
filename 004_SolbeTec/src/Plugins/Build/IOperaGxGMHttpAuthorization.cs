/*
 * Authorized GET returning the response body, POST reporting success with the response as an out
 * parameter, and formatted output.
 */
namespace SolbeTec.Plugins.Build
{
    public interface IOperaGxGMHttpAuthorization
    {
        string Get(string serverUrl, string requestUrl);

        void Output(string stringPattern, params object[] args);

        bool Post(string serverUrl, string api, string postBody, string userAgentOverride, string logSectionTitle, out string serverResponse);
    }
}
