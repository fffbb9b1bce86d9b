/*
 * Base error carrying a message; because the setter is protected init, subclasses can rewrite the
 * message in their constructors.
 */
namespace CorePlugins.ErrorHandling
{
    public class Error
    {
        public string ErrorMessage { get; protected init; }

        public override string ToString()
        {
            return ErrorMessage;
        }

        public Error(string message)
        {
            ErrorMessage = message;
        }
    }
}
