// Stands in for the maker's AI chat service (IAIChatService, AIChatServiceProvider, TestChatService, AIResponse):
// the assistants the IDE offers and the answer to a query. Every query needs a signed-in session (IDE.CurrentUser):
// without one the answer is "authorisation failed" and nothing is sent. No assistant is reachable from this
// machine, so a signed-in query fails too.
namespace SolbeTec.Plugins.AIAssistant
{
    public enum AIResponseState
    {
        Pending,
        Success,
        Unauthorised,
        Failed,
        /// <summary>Cancelled.</summary>
        Reset,
    }

    /// <summary>A query's answer as it arrives.</summary>
    public class AIResponse
    {
        public AIResponseState State { get; internal set; } = AIResponseState.Pending;
        public string Answer { get; internal set; }
        internal string Result { get; set; }

        public string GetResultString() => Result ?? State.ToString();

        public void Cancel() => State = AIResponseState.Reset;
    }

    public interface IAIChatService
    {
        string FriendlyName { get; }
        bool IsPremium { get; }

        /// <summary>Sends the query; _onResponse gets the response and whether the session was accepted.</summary>
        AIResponse SendQuery(string _query, Action<AIResponse, bool> _onResponse);
    }

    public class AIChatService : IAIChatService
    {
        public string FriendlyName { get; }
        public bool IsPremium { get; }

        public AIChatService(string _friendlyName, bool _premium)
        {
            FriendlyName = _friendlyName;
            IsPremium = _premium;
        }

        public AIResponse SendQuery(string _query, Action<AIResponse, bool> _onResponse)
        {
            var response = new AIResponse();
            var user = IDE.CurrentUser;
            bool authorised = user != null && user.IsLoggedIn && !string.IsNullOrEmpty(user.SessionToken);
            Task.Run(() =>
            {
                if (response.State != AIResponseState.Reset)
                {
                    response.State = authorised ? AIResponseState.Failed : AIResponseState.Unauthorised;
                    response.Result = authorised ? "no assistant service on this machine" : "not signed in";
                }
                _onResponse(response, authorised);
            });
            return response;
        }
    }

    /// <summary>The assistant used to try the chat.</summary>
    public class TestChatService : AIChatService
    {
        public TestChatService() : base("Test", false)
        {
        }
    }

    public static class AIChatServiceProvider
    {
        /// <summary>The assistants the user's licence offers (the free one; the premium one needs a paid licence).</summary>
        public static IList<IAIChatService> GetChatServices()
        {
            var services = new List<IAIChatService> { new AIChatService("AI Assistant", false) };
            if (IDE.CurrentUser != null && !IDE.CurrentUser.IsFreeLicense)
                services.Add(new AIChatService("AI Assistant Premium", true));
            return services;
        }
    }
}
