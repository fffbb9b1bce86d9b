/*
 * Represents one drag-and-drop action's code as a lightweight resource under a parent, identified
 * by a unique hash. It supplies a single text document link derived from the parent's own link,
 * which places the code in a per-hash file under that location. Equality and hashing depend only
 * on UniqueHash, so separate instances created for the same action count as the same resource. The
 * creation, deletion and context-menu command properties all return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolbeTec.Core.Utils;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.CodeEditor2.GUI
{
    public sealed class GMDnDAction : ResourceBase, IProvideText, IEquatable<GMDnDAction>
    {
        public string UniqueHash { get; }
        public string Code { get; }

        IReadOnlyList<DocumentLink> IProvideText.DocumentLinks
        {
            get
            {
                // Searches the parent, grandparent and great-grandparent in turn, each time for a
                // link whose Resource is the direct parent.
                DocumentLink documentLink =
                    (parent as IProvideText)?.DocumentLinks.FirstOrDefault(x => x.Resource == parent) ??
                    (parent?.parent as IProvideText)?.DocumentLinks.FirstOrDefault(x => x.Resource == parent) ??
                    (parent?.parent?.parent as IProvideText)?.DocumentLinks.FirstOrDefault(x => x.Resource == parent);

                if (documentLink == null)
                    return Array.Empty<DocumentLink>();

                // The new path combines the parent link's path with "dnd-hash" and the hash plus
                // ".gml". For path "objects/a" and hash "abc", the parts are "objects/a",
                // "dnd-hash" and "abc.gml", and the parent's display name is kept.
                return new[]
                {
                    new DocumentLink(
                        this,
                        FileAPIPath.Combine(documentLink.Path, "dnd-hash", UniqueHash + ".gml"),
                        documentLink.Name,
                        documentLink.NameArguments
                    )
                };
            }
        }

        string IProvideText.CreateNewDocumentCommand
        {
            get { return null; }
        }

        string IProvideText.DeleteDocumentCommand
        {
            get { return null; }
        }

        string IProvideText.DocumentContextMenuCommand
        {
            get { return null; }
        }

        string IProvideText.DocumentLinksSourceProperty
        {
            get { return null; }
        }

        public GMDnDAction(ResourceBase parent, string uniqueHash, string code)
        {
            // Events are suppressed for this resource from construction on.
            EventsSuppressed = true;
            this.parent = parent;
            // The project is taken from the parent, so it is null when there is no parent.
            project = parent?.project;

            UniqueHash = uniqueHash;
            Code = code;
        }

        /// <summary>
        /// Creates an action with no code.
        /// </summary>
        public GMDnDAction(ResourceBase parent, string uniqueHash)
            : this(parent, uniqueHash, null)
        {
        }

        #region Object Overrides

        public bool Equals(GMDnDAction other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Two instances whose hashes are both null also compare equal.
            return UniqueHash == other.UniqueHash;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
                return true;

            return obj is GMDnDAction other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Matches Equals: a null hash hashes to 0, as do all other null-hash instances.
            return UniqueHash == null ? 0 : UniqueHash.GetHashCode();
        }

        public static bool operator ==(GMDnDAction left, GMDnDAction right)
        {
            // object.Equals handles nulls and same references, then calls the override above.
            return Equals(left, right);
        }

        public static bool operator !=(GMDnDAction left, GMDnDAction right)
        {
            return !Equals(left, right);
        }

        #endregion
    }
}
