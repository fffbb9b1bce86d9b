/*
 * Holds the types an editor can edit, with its name, icon path and localised name, all read-only
 * after construction.
 */
using System;

namespace SolbeTec.ResourcesNOV23
{
    public class ResourceEditorMetaData
    {
        public ResourceEditorMetaData(Type[] _types, string _name, string _iconPath, string _localisedName)
        {
            editable = _types;
            name = _name;
            iconPath = _iconPath;
            localisedName = _localisedName;
        }
        public Type[] editable { get; private set; }
        public string name { get; private set; }
        public string iconPath { get; private set; }
        public string localisedName { get; private set; }
    }
}
