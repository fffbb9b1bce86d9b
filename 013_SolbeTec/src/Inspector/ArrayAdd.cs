using System.Collections.Generic;

namespace SolbeTec.Inspector
{
    /// <summary>
    /// Represents a callback to add a new member to the array
    /// </summary>
    /// <param name="_member">The array being passed.</param>
    public delegate void ArrayAdd(List<object> _member);
}
