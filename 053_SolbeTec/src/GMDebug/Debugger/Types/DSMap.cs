/*
 * Models a map for the debugger: each value is stored by index through the base class, then
 * renamed to its key's display text.
 */
using System;

namespace SolbeTec.GMDebug.Debugger.Types
{
    class DSMap : DSStructure
    {
        public DSMap(Int32 _dsIndex, UInt32 size) : base(_dsIndex, eDSType.eDS_Map, size)
        { }

        public void AddVariable(Int32 _varIndex, Variable key, Variable value)
        {
            AddVariable(_varIndex, value);
            
            var dsKey    = key; 
            string name    = dsKey.DisplayValue;
            value.Name = name;
        }
    }
}
