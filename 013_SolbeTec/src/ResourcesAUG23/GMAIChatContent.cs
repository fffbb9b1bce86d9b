/*
 * Holds one author's chat entries for a parent chat. It is stored in the parent's aichat folder
 * rather than a folder of its own, and its resource name is the author id.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace SolbeTec.ResourcesAUG23
{
    /// <summary>
    /// note: this object doesn't have a name, the author is the name
    /// </summary>
    [DataContract]
    public class GMAIChatContent : ResourceBase
    {
        private ResourceList<GMAIChatEntry> mChatEntries = new ResourceList<GMAIChatEntry>();

        public override string GetDirectory(string _name = null)
        {
            return FileIO.PathCombine("aichat", _name ?? parent?.name ?? string.Empty);
        }

        public override bool HasOwnDirectory()
        {
            return false;
        }

        public string author
        {
            get { return name; }
        }

        [DataMember]
        public ResourceList<GMAIChatEntry> chatEntries
        {
            get { return this.GetValue(mChatEntries, "chatEntries"); }
            set { this.SetValueAndAlwaysThrowChange(value, ref mChatEntries, "chatEntries"); }
        }

        /// <summary>
        /// Makes the list the owner of each entry and this content the owner of the list.
        /// GMAIChatEntry.author follows that two-step chain to read the name.
        /// </summary>
        protected override void SetIChangeableOwners()
        {
            base.SetIChangeableOwners();
            if (chatEntries != null)
            {
                chatEntries.Owner = this;
                foreach (var item in chatEntries)
                {
                    item.Owner = chatEntries;
                }
            }
        }

    }
}
