// Stands in for the GUI toolkit's label (SolbeTec.GUI.Gadgets.Label): a caption, given as text or as a
// localisation key (looked up in Language when shown).
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public class Label : GUIBase
    {
        public string Caption { get; set; }
        public string LocalisationCaption { get; set; }
        /// <summary>The property of the bound model object (BindModelObject) that the label shows.</summary>
        public string BindPropertyName { get; set; }

        public Label()
        {
        }

        public Label(string _name) : base(_name)
        {
        }

        public override string DisplayText => BindPropertyName != null && ModelObject != null
            ? ModelObject.GetType().GetProperty(BindPropertyName)?.GetValue(ModelObject)?.ToString()
            : LocalisationCaption != null ? Language.GetString(LocalisationCaption) : Caption;
    }
}
