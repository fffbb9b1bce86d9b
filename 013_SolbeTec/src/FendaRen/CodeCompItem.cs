using FendaRen.Config;

namespace FendaRen
{
    /// <summary>An entry of the code completion list: the symbol's kind, its name, the text after it and its description.</summary>
    public class CodeCompItem
    {
        public eSymbolType Type { get; }
        public string Name { get; }
        public string Suffix { get; }
        public string Description { get; }

        public CodeCompItem(eSymbolType _type, string _name, string _suffix, string _description)
        {
            Type = _type;
            Name = _name;
            Suffix = _suffix;
            Description = _description;
        }

        public override string ToString() => Name + Suffix;
    }
}
