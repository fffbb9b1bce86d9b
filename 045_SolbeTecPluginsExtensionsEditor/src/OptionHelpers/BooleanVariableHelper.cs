/*
 * Mirrors a true/false option in a check box and writes "True" or "False" back through Set
 * whenever the box changes.
 */
using SolbeTec.GUI.Gadgets;

namespace SolbeTec.Plugins.ExtensionsEditor
{
    /// <summary>The input of a true/false option: a check box.</summary>
    public class BooleanVariableHelper : OptionInputHelper<CheckBox>
    {
        /// <summary>
        /// Empty or unparseable text leaves the box unticked; bool.TryParse ignores case, so "true"
        /// also ticks it.
        /// </summary>
        protected override void Show() => m_input.Checked = bool.TryParse(Value, out bool on) && on;

        protected override void Hook(bool _hook)
        {
            if (_hook)
                m_input.OnUpdated.DoEveryTime(Changed);
            else
                m_input.OnUpdated.Remove(Changed);
        }

        private void Changed(bool _checked) => Set(_checked ? "True" : "False");
    }
}
