/*
 * Reference to a resource, either held directly or looked up lazily by the name and path read from
 * JSON. The resource property resolves through ProjectInfo.FindResource on demand and caches the
 * first hit. A failed lookup is not cached and is retried on the next access. Equality compares
 * the resolved resources by identity.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace SolbeTec.Resources
{

    [DebuggerDisplay("{name} - {type.ToString()} ({hostedPath})")]
    [DataContract]
    public sealed class IdReference : IEquatable<IdReference>
    {

        /// <summary>
        /// Set only by the JSON constructor; left null when the reference is built from a resource
        /// directly.
        /// </summary>
        public readonly string loadedName;
        public readonly string loadedPath;

        // Cache a reference once it hasn't null'd
        private ResourceBase mResource;

        public ResourceBase resource
        {
            get
            {
                // A miss returns null without caching, so a resource added later can still be
                // found.
                if (mResource == null)
                {
                    if (string.IsNullOrWhiteSpace(loadedName) || string.IsNullOrWhiteSpace(loadedPath))
                    {
                        return null;
                    }

                    var res = ProjectInfo.FindResource(loadedName, loadedPath);
                    if (res == null)
                    {

                        return null;
                    }
                    mResource = res;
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

        [Newtonsoft.Json.JsonConstructor]
        internal IdReference(string name, string path)
        {
            // A null path becomes empty, and a\b is stored as a/b.
            path ??= "";
            path = path.Replace('\\', '/');

            this.loadedName = name;
            this.loadedPath = path;
            mResource = null;
        }

        public static bool operator ==(IdReference lhs, IdReference rhs)
        {
            // If both are null, or both are same instance, return true.
            if (ReferenceEquals(lhs, rhs))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (lhs is null)
            {
                return false;
            }
            if (rhs is null)
            {
                return false;
            }

            return lhs.Equals(rhs);
        }

        public static bool operator !=(IdReference lhs, IdReference rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object obj)
        {
            IdReference rhs = obj as IdReference;
            if (rhs is null)
            {
                return false;
            }

            return Equals(rhs);
        }

        public override int GetHashCode()
        {
            return mResource?.GetHashCode() ?? 0;
        }

        /// <summary>
        /// Two distinct references are equal only when both resolve to the same resource instance;
        /// matching names and paths are not enough. Reading resource here may trigger the lookup on
        /// either side, and an unresolved reference equals only itself.
        /// </summary>
        public bool Equals(IdReference _rhs)
        {
            if (_rhs is null)
            {
                return false;
            }

            // Optimization for a common success case.
            if (ReferenceEquals(this, _rhs))
            {
                return true;
            }


            if (resource == null)
            {
                return false; 
            }

            if (_rhs.resource == null)
            {
                return false;
            }


            if (ReferenceEquals(resource, _rhs.resource))
            {
                return true;
            }

            return false;
        }

        public override string ToString()
        {
            // Uses the cached resource's current name when resolved, otherwise the name loaded
            // from JSON.
            return mResource?.name ?? loadedName;
        }
    }
}
