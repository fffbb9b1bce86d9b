using System.Collections.Generic;
using SolbeTec.GMDebug.Debugger;
using SolbeTec.GMDebug.Utils;

namespace SolbeTec.GMDebug.Graphics
{
    /// <summary>
    /// The render states the game reports when it stops: u32 count, then per state its name and
    /// value as text.
    /// </summary>
    internal class RenderStateManager
    {
        public List<RenderStateModel> RenderStates { get; private set; } = new List<RenderStateModel>();

        public void ReadRenderStates(DataBuffer _buff)
        {
            uint count = _buff.ReadU32();
            var states = new List<RenderStateModel>((int)count);
            for (int i = 0; i < count; ++i)
            {
                string name = _buff.ReadString();
                string value = _buff.ReadString();
                states.Add(new RenderStateModel(name, value));
            }
            RenderStates = states;
        }
    }
}

namespace SolbeTec.GMDebug.Debugger
{
    public class RenderStateModel
    {
        public string Name { get; }
        public string DisplayValue { get; }

        public RenderStateModel(string _name, string _value)
        {
            Name = _name;
            DisplayValue = _value;
        }
    }
}
