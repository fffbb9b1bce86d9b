/*
 * Models a priority queue for the debugger: each value is stored by index, then relabelled with
 * its priority, so priority 2.5 shows as [2.5].
 */
using System;

namespace SolbeTec.GMDebug.Debugger.Types
{
    class DSPriority : DSStructure
    {
        public DSPriority(Int32 _dsIndex, UInt32 size) : base(_dsIndex, eDSType.eDS_Priority, size)
        { }

        public void AddVariable(Int32 _varindex, Variable val, double priority)
        {
            AddVariable(_varindex, val);
            val.Name = string.Format("[{0}]", priority);
        }
    }
}
