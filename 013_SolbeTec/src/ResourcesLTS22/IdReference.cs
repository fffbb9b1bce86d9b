/*
 * Holds a reference to a resource, given either directly or as a name and path read from JSON. A
 * JSON-built reference is resolved lazily through ProjectInfo.FindResource the first time resource
 * is read. Once found, the resource is cached; until then each access retries the lookup and
 * returns null. References are equal when they are the same instance or both resolve to the same
 * resource, so two unresolved references never compare equal.
 */
using System.Runtime;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;

namespace SolbeTec.ResourcesLTS22
{
    [DataContract]
    [DebuggerDisplay("{name} - {type.ToString()} ({hostedPath})")]
    internal sealed class IdReference : IEquatable<IdReference>
    {
        /// <summary>
        /// Set only by the JSON constructor; null when built from a live resource.
        /// </summary>
        public readonly string loadedName;
        public readonly string loadedPath;

        private ResourceBase mResource;
        public ResourceBase resource
        {
            get
            {
                if (mResource == null)
                {
					// A missing name or path means the reference cannot be resolved, so null is
					// returned without a lookup.
					if (string.IsNullOrWhiteSpace(loadedName) || string.IsNullOrWhiteSpace(loadedPath))
						return null;

					ResourceBase resource = ProjectInfo.FindResource(loadedName, loadedPath);
                    if (resource == null)
                        return null;

                    mResource = resource;
				}
                return mResource;
            }
        }

        public bool isLoaded()
        {
            return resource != null;
        }

        internal IdReference(ResourceBase _res)
        {
            mResource = _res;
        }

#pragma warning disable CS8618
        [JsonConstructor]
        private IdReference(string name, string path)
        {
            // Backslashes become forward slashes, and a null path becomes empty, which the
            // resource getter then treats as unresolvable.
            path = path?.Replace('\\', '/') ?? "";

            loadedName = name;
            loadedPath = path;
            mResource = null;
        }
#pragma warning restore CS8618

        public static bool operator ==(IdReference? lhs, IdReference? rhs)
        {
            if (ReferenceEquals(lhs, rhs)) // this catches null == null
                return true;
            if (lhs is null)
                return false;
            if (rhs is null)
                return false;
            return lhs.Equals(rhs);
        }

        public static bool operator !=(IdReference? lhs, IdReference? rhs)
        {
            return !(lhs == rhs);
        }


        #region IEquatable<IdReference>
        public override bool Equals(object? obj)
        {
            IdReference? _rhs = obj as IdReference;
            if (_rhs == null)
                return false;
            return Equals(_rhs);
        }

        public override int GetHashCode()
        {
            // Hashes only the cached resource; a reference not yet resolved hashes to 0.
            return mResource?.GetHashCode() ?? 0;
        }

        public bool Equals(IdReference? _rhs)
        {
            // if we compare to null return false
            if (_rhs is null)
                return false;
            // just compare references first
            if (ReferenceEquals(this, _rhs))
                return true;

            // if we haven't loaded the resources yet then we are not equal
            if (resource == null)
                return false;
            if (_rhs.resource == null)
                return false;

            // now see if resource references are equal
            if (resource == _rhs.resource)
                return true;

            return false;
        }
        #endregion
        public override string ToString()
        {
			// Prefers the live name, so a renamed resource shows its current name; otherwise falls
			// back to the name read from JSON.
			return mResource?.name ?? loadedName;
		}
    }
}
