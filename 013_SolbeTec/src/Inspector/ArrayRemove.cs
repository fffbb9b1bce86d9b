using System.Collections.Generic;

namespace SolbeTec.Inspector
{
    /// <summary>
    /// Represents a callback to remove a member from the array.
    /// </summary>
    /// <param name="_member">The array being passed along.</param>
    /// <param name="index">The index to remove</param>
    public delegate bool ArrayRemove(List<object> _member, int index);
}
