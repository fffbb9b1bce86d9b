/*
 * Small data-contract structs that point to a resource, folder, audio group or texture group by
 * name and path; only the two fields are serialised, and UIString formats them for display.
 */
using System.Runtime.Serialization;

namespace SolbeTec.ResourcesNOV23.FastSerialisation
{
    /// <summary>
    /// A serialisable reference to a resource by its name and path.
    /// </summary>
    [DataContract]
    public struct ResourceSymbolicLink
    {
        [DataMember]
        public string name;
        [DataMember]
        public string path;
        public string UIString
        {
            get
            {
                // Doubled braces produce literal braces, so name a and path b read as { Resource
                // path=b, name=a }.
                return $"{{ Resource path={path}, name={name} }}";
            }
        }
        public ResourceSymbolicLink()
        {
            name = null;
            path = null;
        }
        /// <summary>
        /// Copies the name and path references from the given resource at construction, so later
        /// reassignment of them on that resource does not reach this link.
        /// </summary>
        public ResourceSymbolicLink(ResourceBase resource)
        {
            name = null;
            path = null;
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
        public string UIString
        {
            get
            {
                // The display text differs from the other link types only in its label.
                return $"{{ GMProject.Folders path={path}, name={name} }}";
            }
        }
        /// <summary>
        /// default(FolderSymbolicLink) skips this constructor, but it leaves the same null fields.
        /// </summary>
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
        public string UIString
        {
            get
            {
                return $"{{ GMProject.AudioGroups path={path}, name={name} }}";
            }
        }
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
        public string UIString
        {
            get
            {
                return $"{{ GMProject.TextureGroups path={path}, name={name} }}";
        }
        }
        public TextureGroupsSymbolicLink()
        {
            name = null;
            path = null;
        }
    }
}
