using SolbeTec.GMDebug.Debugger;

namespace SolbeTec.GMDebug.Utils
{
    /// <summary>
    /// One request for data from the game: a texture or surface (id and view type), or a compiled
    /// watch or edit (vm) whose result is written to varModel; originalValue is the value to put back
    /// when an edit cannot be evaluated.
    /// </summary>
    internal struct SFetchData
    {
        public uint id;
        public int type;
        public VarModel varModel;
        public byte[] vm;
        public Variable originalValue;

        public SFetchData(uint _id, int _type)
        {
            id = _id;
            type = _type;
            varModel = null;
            vm = null;
            originalValue = null;
        }

        public SFetchData(VarModel _varModel, byte[] _vm, uint _id, Variable _originalValue)
        {
            id = _id;
            type = 0;
            varModel = _varModel;
            vm = _vm;
            originalValue = _originalValue;
        }
    }
}
