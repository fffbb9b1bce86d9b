using System.Linq;

namespace SolbeTec.Resources
{
    /// <summary>
    /// The IDE's adapter of an extension function: what the
    /// code editor shows as the function's arguments.
    /// </summary>
    public class GMExtensionFunctionAdapter : ResourceAdapter
    {
        public GMExtensionFunctionAdapter(ResourceBase _resource) : base(_resource)
        {
        }

        /// <summary>
        /// The function's help text (its signature as the extension's author wrote it), or, without one, its name
        /// and its arguments' types (1 string, 2 real).
        /// </summary>
        public string GetArgsString()
        {
            var function = (GMExtensionFunction)Resource;
            if (!string.IsNullOrWhiteSpace(function.help))
                return function.help;
            var args = function.args?.Select(_type => _type == 1 ? "string" : "real") ?? Enumerable.Empty<string>();
            return function.name + "(" + string.Join(", ", args) + ")";
        }
    }
}
