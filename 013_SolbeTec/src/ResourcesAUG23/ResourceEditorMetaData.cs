/*
 * An immutable description of a resource editor: the types it can edit, its name, its icon path
 * and its localised name, all set once by the constructor.
 */
using System;

namespace SolbeTec.ResourcesAUG23
{
    public class ResourceEditorMetaData
    {
        public Type[] editable { get; private set; }

        public string name { get; private set; }

        public string iconPath { get; private set; }

        public string localisedName { get; private set; }

        public ResourceEditorMetaData(Type[] _types, string _name, string _iconPath, string _localisedName)
        {
            editable = _types;
            name = _name;
            iconPath = _iconPath;
            localisedName = _localisedName;
        }

    }
}
