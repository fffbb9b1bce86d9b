/*
 * Serialisable links that point to a resource, folder, audio group or texture group by its name
 * and path strings. Only the two DataMember fields take part in data-contract serialisation.
 * UIString is a display form built from them in which doubled braces give literal braces, so name
 * "a" and path "b" give "{ Resource path=b, name=a }".
 */
using System.Runtime.Serialization;

namespace SolbeTec.ResourcesJUN23.FastSerialisation
{
    [DataContract]
    public struct ResourceSymbolicLink
    {
        [DataMember]
        public string name;
        [DataMember]
        public string path;

        public string UIString => $"{{ Resource path={path}, name={name} }}";

        /// <summary>
        /// The parameterless constructors of all four structs leave both fields null.
        /// </summary>
        public ResourceSymbolicLink()
        {
            name = null;
            path = null;
        }
        /// <summary>
        /// Constructs a link which can be serialized and stored without false-alarm version conflict errors
        /// </summary>
        /// <param name="resource">The original Resource or Child to represent</param>
        public ResourceSymbolicLink(ResourceBase resource)
        {
            name = null;
            path = null;

            // Only the resource's name and path strings are copied, so the link holds no reference
            // to the resource object itself.
            name = resource.name;
            path = resource.path;
        }
    }
    [DataContract]
    public struct FolderSymbolicLink
    {
        [DataMember]
        public string name;
        [DataMember]
        public string path;

        public string UIString => $"{{ GMProject.Folders path={path}, name={name} }}";

        public FolderSymbolicLink()
        {
            name = null;
            path = null;
        }
    }

    [DataContract]
    public struct AudioGroupsSymbolicLink
    {
        [DataMember]
        public string name;
        [DataMember]
        public string path;

        public string UIString => $"{{ GMProject.AudioGroups path={path}, name={name} }}";

        public AudioGroupsSymbolicLink()
        {
            name = null;
            path = null;
        }
    }

    [DataContract]
    public struct TextureGroupsSymbolicLink
    {
        [DataMember]
        public string name;
        [DataMember]
        public string path;

        public string UIString => $"{{ GMProject.TextureGroups path={path}, name={name} }}";


        public TextureGroupsSymbolicLink()
        {
            name = null;
            path = null;
        }
    }
}
