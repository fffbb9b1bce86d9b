/*
 * Holds, set only by the constructor, the resource types an editor can edit together with its
 * name, icon path and localised name.
 */
using System;

namespace SolbeTec.ResourcesLTS22
{
    public class ResourceEditorMetaData
    {
        public Type[]    editable        { get; private set; }
        public string    name            { get; private set; }
        public string    iconPath        { get; private set; }
        public string    localisedName   { get; private set; }

        public ResourceEditorMetaData(Type[] _types, string _name, string _iconPath, string _localisedName)
        {
            editable        = _types;
            name            = _name;
            iconPath        = _iconPath;
            localisedName   = _localisedName;
        }
    }
}
