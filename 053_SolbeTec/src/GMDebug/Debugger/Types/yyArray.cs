/*
 * Holds a debugger array's elements as Variables named [0], [1] and so on. SetValues builds a new
 * list each time rather than merging, so a list obtained earlier from GetVarList keeps its old
 * contents.
 */
using System;
using System.Collections.Generic;

namespace SolbeTec.GMDebug.Debugger.Types
{
    class yyArray
    {
        private List<Variable> m_vars;
        public UInt64 arrayID;
        public int TimeStamp = -1;

        public yyArray(UInt64 _arrayID)
        {
            arrayID = _arrayID;

            m_vars = new List<Variable>();
        }

        public void SetValues(List<RValue> values)
        {
            m_vars = new List<Variable>();

            for (int i = 0; i < values.Count; ++i)
            {
                Variable var =  new Variable(string.Format("[{0}]", i));
                var.SetValue(values[i]);

                m_vars.Add(var);
            }
        }

        public List<Variable> GetVarList()
        {
            return m_vars;
        }
    }
}
