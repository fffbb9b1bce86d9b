/*
 * Lets an inspector hold a settable target object and ask which objects to record for undo.
 */
using System.Collections.Generic;

namespace SolbeTec.Inspector
{
    public interface IInspectorProxy
    {
        object Target { get; set; }
        IEnumerable<object> GetUndoObjects(object _target);
    }
}
