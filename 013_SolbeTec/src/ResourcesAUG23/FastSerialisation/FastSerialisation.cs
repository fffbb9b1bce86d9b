/*
 * Declares four small data-contract structs, each holding a name and a path that refer to a
 * resource, a folder, an audio group or a texture group. Both fields are data members, so
 * DataContractSerializer writes them. Each struct exposes UIString, a read-only text form for
 * display.
 */
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;

namespace SolbeTec.ResourcesAUG23.FastSerialisation
{
    [DataContract]
    public struct ResourceSymbolicLink
    {
        [DataMember]
        public string name;
        [DataMember]
        public string path;

        /// <summary>
        /// Doubled braces produce literal braces, so the result reads "{ Resource path=...,
        /// name=... }".
        /// </summary>
        public string UIString => $"{{ Resource path={this.path}, name={this.name} }}";

        /// <summary>
        /// Both fields start null, so a link built this way serialises with a null name and path.
        /// </summary>
        public ResourceSymbolicLink()
        {
            this.name = null;
            this.path = null;
        }

        /// <summary>
        /// Copies the name and path of the given resource; this is the only constructor here that
        /// fills a link from another object.
        /// </summary>
        public ResourceSymbolicLink(ResourceBase resource) : this()
        {
            this.name = null;
            this.path = null;
            this.name = resource.name;
            this.path = resource.path;
        }
    }

    [DataContract]
    public struct FolderSymbolicLink
    {
        [DataMember]
        public string name;
        [DataMember]
        public string path;

        /// <summary>
        /// Same shape as the resource link, with a different label in the display text.
        /// </summary>
        public string UIString => $"{{ GMProject.Folders path={this.path}, name={this.name} }}";

        public FolderSymbolicLink()
        {
            this.name = null;
            this.path = null;
        }
    }

    [DataContract]
    public struct AudioGroupsSymbolicLink
    {
        [DataMember]
        public string name;
        [DataMember]
        public string path;

        public string UIString => $"{{ GMProject.AudioGroups path={this.path}, name={this.name} }}";

        public AudioGroupsSymbolicLink()
        {
            this.name = null;
            this.path = null;
        }
    }

    [DataContract]
    public struct TextureGroupsSymbolicLink
    {
        [DataMember]
        public string name;
        [DataMember]
        public string path;

        public string UIString => $"{{ GMProject.TextureGroups path={this.path}, name={this.name} }}";

        public TextureGroupsSymbolicLink()
        {
            this.name = null;
            this.path = null;
        }
    }
}
