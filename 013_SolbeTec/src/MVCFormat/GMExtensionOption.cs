/*
 * Plain data holders for a named output made of name/value entries; strings and the list start
 * empty.
 */
using System.Collections.Generic;

namespace SolbeTec.MVCFormat
{
    public class GMExtensionOptionOutputEntry
    {
        public string name = "";
        public string value = "";
    }

    public class GMExtensionOptionOutput
    {
        public List<GMExtensionOptionOutputEntry> entries = new List<GMExtensionOptionOutputEntry>();
        public string name = "";
    }
}
