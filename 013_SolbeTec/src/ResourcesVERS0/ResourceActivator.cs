/*
 * Builds objects of a given type through compiled constructor delegates, cached per type name so
 * reflection and expression compilation run once per type. A parameterless constructor is
 * preferred; otherwise a constructor taking one ResourceBase is used, and the caller must then
 * pass that resource in the argument array.
 */
using System.Collections.Concurrent;
using System.Linq.Expressions;

namespace SolbeTec.Resources
{
    public static class ResourceActivator
    {
        /// <summary>
        /// The empty signature matches a parameterless constructor of any visibility.
        /// </summary>
        private static readonly System.Type[] mResourceTypes = new System.Type[] { };
        private static readonly System.Type[] mAdapterTypes = new System.Type[] { typeof(ResourceBase) };

        /// <summary>
        /// Serves as both the New argument and the lambda parameter, so the compiled adapter
        /// delegate takes exactly one ResourceBase.
        /// </summary>
        private static readonly ParameterExpression[] mAdapterExpressions = new ParameterExpression[]
        {
            System.Linq.Expressions.Expression.Parameter(typeof(ResourceBase)),
        };

        /// <summary>
        /// Keyed by FullName. A type with neither constructor caches a null delegate, so later
        /// calls return null without searching again.
        /// </summary>
        private static readonly ConcurrentDictionary<string, System.Delegate> mStore = new ConcurrentDictionary<string, System.Delegate>();

        public static object CreateInstance(System.Type _type, object[] _args = null)
        {
            var @delegate = mStore.GetOrAdd(_type.FullName, /* Do NOT replace with method group... */ key =>
            {
                var resourceConstructor = ((_type.Attributes & System.Reflection.TypeAttributes.Abstract) == 0) ? _type.GetConstructor(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, mResourceTypes, null) : null;
                var adapterConstructor = _type.GetConstructor(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, mAdapterTypes, null);

                if (null != resourceConstructor)
                    return System.Linq.Expressions.Expression.Lambda(System.Linq.Expressions.Expression.New(resourceConstructor)).Compile();

                if (null != adapterConstructor)
                    return System.Linq.Expressions.Expression.Lambda(System.Linq.Expressions.Expression.New(adapterConstructor, mAdapterExpressions), mAdapterExpressions).Compile();

                return default;
            });

            // An adapter type needs _args holding one ResourceBase, while a parameterless type
            // takes null or an empty array.
            return @delegate?.DynamicInvoke(_args);
        }
    }
}
