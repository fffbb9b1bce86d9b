using System;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Reflection;

namespace SolbeTec.ResourcesAUG23 {
    /// <summary>
    /// Utility class providing fast accessor methods to resource activators, which are cached in a concurrent dictionary for speed in later requests.
    /// </summary>
    public static class ResourceActivator {
        /// <summary>
        /// Field reference for a list of types constituting one legal Resource constructor
        /// </summary>
        private static readonly System.Type[] mResourceTypes = { };
        
        /// <summary>
        /// Field reference for a list of types constituting one legal ResourceBase constructor
        /// </summary>
        private static readonly System.Type[] mAdapterTypes = { typeof(ResourceBase) };
        
        /// <summary>
        /// Field reference for a list of parameters constituting one legal ResourceBase constructor 
        /// </summary>
        private static readonly ParameterExpression[] mAdapterExpressions = { Expression.Parameter(typeof(ResourceBase)) };
        
        /// <summary>
        /// ConcurrentDictionary of all known activator expressions for discovered resources and their subclasses
        /// </summary>
        private static readonly ConcurrentDictionary<string, Delegate> mStore = new();
        
        /// <summary>
        /// Create an instance of a named resource type
        /// </summary>
        /// <param name="_type">The resource's type</param>
        /// <param name="_args">Arguments for constructing the type</param>
        /// <returns>The resulting new instance of the resource's type, or null if it could not be instantiated</returns>
        public static object CreateInstance(Type _type, object[] _args = null) {
            // Activators are cached by full type name, so a type's constructor is searched and
            // compiled only once; a null result is cached too and gives null every time.
            var activator = mStore.GetOrAdd(_type.FullName, key => {
                // Abstract types are never given a parameterless activator; the adapter-style
                // constructor is still looked up for them.
                var ctor_resource = !_type.Attributes.HasFlag(TypeAttributes.Abstract) ? _type.GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, null, mResourceTypes, null) : null;
                var ctor_adapter = _type.GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, null, mAdapterTypes, null);

                // A parameterless constructor wins over one taking a ResourceBase when a type has
                // both, so _args must then be null or empty.
                if (ctor_resource != null)
                    return Expression.Lambda(Expression.New(ctor_resource)).Compile();
                
                if (ctor_adapter != null)
                    return Expression.Lambda(Expression.New(ctor_adapter, mAdapterExpressions), mAdapterExpressions).Compile();

                return null;
            });

            // DynamicInvoke checks _args against the compiled signature; an adapter activator
            // needs exactly one ResourceBase argument.
            return activator?.DynamicInvoke(_args);
        }
    }
}
