/*
 * Shows one checkbox row per entry in Targets.TargetList and keeps those checkboxes in step with a
 * long bitmask bound property, using each checkbox's Tag as its bit index. SetFromBoundProperty
 * reads the mask into the checkboxes. ApplyToBoundProperty writes them back onto the current mask.
 * Refresh re-reads the bound value, and Save adds the multi_select attribute to the standard
 * gadget XML.
 */
using System.Collections.Generic;
using System.Xml;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;
using SolbeTec.Utils;
using SolbeTec;

namespace SolbeTec.Plugins.ExtensionsEditor
{
    /// <summary>
    /// A <see cref="TableListBox"/> with support for target options
    /// </summary>
    /// <remarks>
    /// The bound value is a <see cref="long"/> bitmask with one bit set for each selected target.
    /// </remarks>
    internal partial class TargetsTableListBox : TableListBox
    {
        /// <summary>
        /// These target keys get extra visibility checks in AddTargetCheckboxes, and like every key
        /// they are also bit positions in the mask.
        /// </summary>
        private const int TvOSTargetKey = 53;
        private const int RedditTargetKey = 31;

        /// <summary>
        /// Sets up the <see cref="TargetsTableListBox"/>
        /// </summary>
        public TargetsTableListBox()
        {
            HighlightSelected = false;

            // Rows are built in the constructor, so the set of targets shown is fixed when the
            // gadget is created.
            AddTargetCheckboxes();
        }

        /// <summary>
        /// Refreshes the checkboxes to match the inputted data
        /// </summary>
        public void Refresh()
        {
            // This goes from the model to the checkboxes only and writes nothing back.
            var value = RetrieveBoundProperty();
            SetFromBoundProperty(value);
        }

        /// <summary>
        /// Adds all currently supported targets being shown
        /// </summary>
        private void AddTargetCheckboxes()
        {
            foreach (KeyValuePair<int, string> bin in Targets.TargetList)
            {
                // This entry is left out unless the current user can run the tvos platform.
                if (!IDE.CurrentUser.CanRunPlatform("tvos") && (bin.Key == TvOSTargetKey))
                {
                    continue;
                }
                if (bin.Key == RedditTargetKey)
                {

                    // This entry also needs the IDE feature flag, and no row is added while the
                    // flag is off.
                    if (!IDE.Reddit_FeatureAllowed)
                    {
                        continue;
                    }
                }

                CheckBox checkBox = new CheckBox();
                checkBox.LocalisedLabel = bin.Value;
                checkBox.Left = SolbeTec.GUI.GUIMeasurement.NativePixels(0);
                // Tag holds the target key, which is later cast back to int and used as the shift
                // count for that target's bit.
                checkBox.Tag = bin.Key;
                checkBox.HandleMouseEvents = false;

                TableRow row = AddRow(new GUIBase[] { checkBox }, new[] { new GridLayout(100.0f, eGridLayoutMode.ClampToDPI) });
                // The row Tag holds the localised target name, not the key.
                row.Tag = Language.GetString(bin.Value);
            }

            UpdateRowColouring();

            OnGadgetSelected.DoEveryTime(GadgetSelected);
        }

        /// <inheritdoc/>
        protected override void SetFromBoundProperty(object _propertyValue)
        {
            // A value that is not a boxed long, including null, leaves every checkbox unchanged.
            if (_propertyValue is long)
            {
                long value = (long)_propertyValue;

                foreach (var item in Items)
                {
                    TableRow row = item as TableRow;
                    if (row != null)
                    {
                        CheckBox checkbox = row.GetGadget(0) as CheckBox;
                        if (checkbox != null)
                        {
                            // Tag 3 with value 10 (binary 1010) gives 10 & 8 = 8, so the box is
                            // checked, while Tag 2 gives 10 & 4 = 0, so it is unchecked.
                            checkbox.Checked = (value & (1L << (int)checkbox.Tag)) != 0;
                        }
                    }
                }
            }
        }

        /// <inheritdoc/>
        protected override void ApplyToBoundProperty()
        {
            // The mask starts from the current value, so bits for hidden targets are kept on
            // write.
            object current = RetrieveBoundProperty();
            // A bound value that is not a long starts the mask at zero.
            long value = current is long ? (long)current : 0L;

            foreach (var item in Items)
            {
                TableRow row = item as TableRow;
                if (row != null)
                {
                    CheckBox checkbox = row.GetGadget(0) as CheckBox;
                    if (checkbox != null)
                    {
                        long bit = 1L << (int)checkbox.Tag;
                        // Value 10 with Tag 1 unchecked stays 10 & ~2 = 10, and with Tag 2 checked
                        // it becomes 10 | 4 = 14.
                        value = checkbox.Checked ? (value | bit) : (value & ~bit);
                    }
                }
            }

            // The whole mask is written once, after every row has been applied.
            SetBoundProperty(value);
        }

        /// <inheritdoc/>
        public override XmlElement Save(XmlElement _parentNode, XmlDocument _parentDocument)
        {
            XmlElement xml = LayoutManager.SaveGadget(this, _parentNode, _parentDocument);
            xml.SetAttribute("multi_select", MultiSelect.ToString());
            return xml;
        }
    }
}
