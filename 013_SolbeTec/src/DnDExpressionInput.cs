using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;

namespace SolbeTec.DnD.Arguments
{
    /// <summary>
    /// The input of a visual action's expression argument (no file declares it; written from its callers): the text
    /// box the expression is typed in (named "expression").
    /// </summary>
    public class DnDExpressionInput : GUIBase
    {
        public TextBox TextBox { get; } = new TextBox { LayoutID = new LayoutID("expression") };

        /// <summary>The property of the bound model object the expression shows and sets.</summary>
        public string BindPropertyName
        {
            get => TextBox.BindPropertyName;
            set => TextBox.BindPropertyName = value;
        }

        public DnDExpressionInput()
        {
            AddGadget(TextBox);
        }
    }
}
