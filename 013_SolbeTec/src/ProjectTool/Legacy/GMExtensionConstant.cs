/*
 * Reads one extension constant: a skipped leading integer, then its name and value, both kept as
 * strings.
 */
using System.IO;

namespace ProjectTool.Legacy
{
    public class GMExtensionConstant : GMResource
    {
        #region Properties

        public string Value { get; private set; }

        #endregion

        #region Methods

        public GMExtensionConstant(Stream _s) {
            StreamHelper.ReadInteger(_s);
            Name = StreamHelper.ReadString(_s);
            Value = StreamHelper.ReadString(_s);
        }

        #endregion
    }
}
