using System.Collections.Generic;
using System.Threading.Tasks;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;

namespace SolbeTec.Resources
{
    /// <summary>What the code editor answers for the IDE's code publishing (symbols, completion, script code).</summary>
    public interface ICodePublisher2Driver
    {
        Task<bool> IsSymbolDefined(string symbolName);
        Task<IReadOnlyList<FendaRen.CodeCompItem>> GetCodeCompletionList(string candidate);
        bool AppendToExistingScript(GMScript asset, string _fileContents);
        void GoToSymbol(string symbolName);
        void HookCodeDescription(Label _labelDesc, GMObject _obj, GMEvent _ev, GUIBase _gadget, string _parentObjectName = null);
    }

    /// <summary>The IDE's code publishing, answered by the driver the code editor sets.</summary>
    public static class CodePublisher2
    {
        public static ICodePublisher2Driver Driver { get; set; }
    }
}
