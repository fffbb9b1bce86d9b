using System.Collections.Generic;

namespace SolbeTec.MVC
{
    /// <summary>
    /// Represents a callback to listen for the configs being reordered.
    /// </summary>
    /// <param name="_configOrder">The new order of the configs.</param>
    internal delegate void ConfigReorderCallback (List<string> _configOrder);
}
