using System.Drawing;
using System.Windows.Forms;

namespace WeldeNix.CodeLib
{
    /// <summary>The icon the system shows for a file.</summary>
    public static class ExtractIcon
    {
        /// <summary>The icon associated with the file; small gives the size of tree and list items.</summary>
        public static Icon GetIcon(string file, bool small)
        {
            Icon icon = Icon.ExtractAssociatedIcon(file);
            return small ? new Icon(icon, SystemInformation.SmallIconSize) : icon;
        }
    }
}
