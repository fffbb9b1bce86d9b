/*
 * Grid row editing a minimum version for one build type, built from the
 * "PF_MinVersionGrid_Content" layout. Its three numeric boxes hold major, minor and build, and
 * Version joins or splits them on dots. The Stable row has its delete button removed.
 */
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;
using static SolbeTec.IDE;

namespace SolbeTec.Plugins.PrefabBuilder
{
    class MinVersionGadget : Grid
    {
        public eBuildType BuildType { get; private set; }
        /// <summary>
        /// Monthly has an explicit caption; every other build type uses its enum name.
        /// </summary>
        public static string GetBuildTypeCaption(eBuildType buildType)
        {
            switch (buildType)
            {
                case eBuildType.Monthly:
                    return "Monthly";
                default:
                    return buildType.ToString();
            }
        }
        NumericTextBox[] mVersionBoxes = new NumericTextBox[3];
        public string Version
        {
            get { return this.mVersionBoxes[0].Text + "." + this.mVersionBoxes[1].Text + "." + this.mVersionBoxes[2].Text; }
            set
            {
                if(value != null)
                {
                    string[] versionParts = value.Split('.');
                    if(versionParts.Length >= 3)
                    {
                        this.mVersionBoxes[0].Text = versionParts[0];
                        this.mVersionBoxes[1].Text = versionParts[1];
                        this.mVersionBoxes[2].Text = versionParts[2];
                    }
                }                
            }
        }
        public Button DeleteButton { get; private set; }
        
        public MinVersionGadget( eBuildType eBuildType)
        {
            this.StyleName = "minver_grid";

            LayoutManager.AddLayout( this, LayoutManager.RetrieveLayoutID("PF_MinVersionGrid_Content"));

            mVersionBoxes[0] = base.FindGadget<NumericTextBox>("min_version_major", true);
            mVersionBoxes[1] = base.FindGadget<NumericTextBox>("min_version_minor", true);
            mVersionBoxes[2] = base.FindGadget<NumericTextBox>("min_version_build", true);

            Label label = FindGadget<Label>("label", true);
            DeleteButton = FindGadget<Button>("btn_remove", true);

            // For Stable, DeleteButton ends up null, so callers must check it before use.
            if (eBuildType == eBuildType.Stable )
            {
                // Can't delete/ignore this one
                DeleteButton?.Destroy();
                DeleteButton = null;
            }

            label.Caption = GetBuildTypeCaption(eBuildType);
            BuildType = eBuildType;
        }
    }
}
