using System;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Reflection;

namespace SolbeTec.ResourcesJUN23 {
    public static class ResourceActivator {
        private static readonly Type[] mResourceTypes = new Type[0];
        private static readonly Type[] mAdapterTypes = { typeof(ResourceBase) };
        private static readonly ParameterExpression[] mAdapterExpressions = { Expression.Parameter(typeof(ResourceBase)) };

        // To allow us to call a constructor that we retrieve via reflection, we get the constructor and compile a lambda-expression
        private static readonly ConcurrentDictionary<string, Delegate> mStore = new ConcurrentDictionary<string, Delegate>();

        public static object CreateInstance(Type _type, object[] _args = null) {
            // The cache is keyed by full type name, so the first type seen under a given name
            // fixes the creator for every later call with that name. A null result is cached too,
            // so a type with neither constructor keeps returning null without a second reflection
            // lookup.
            Delegate Creator = mStore.GetOrAdd(_type.FullName, key => {
                // Parameterless constructor of a non-abstract type, or null
                var resourceTypeConstructor = (_type.Attributes & TypeAttributes.Abstract) == 0 ? _type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, mResourceTypes, null) : null;
                // Constructor taking a ResourceBase, or null
                var adapterTypeConstructor = _type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, mAdapterTypes, null);
                // A parameterless constructor takes priority, so a type that has both constructors
                // is always built without a resource.
                if(null != resourceTypeConstructor)
                    return Expression.Lambda(Expression.New(resourceTypeConstructor)).Compile();
                if(null != adapterTypeConstructor) {
                    // The single shared parameter is used both in the constructor call and as the
                    // lambda's parameter, which makes _args carry exactly one ResourceBase.
                    return Expression.Lambda(Expression.New(adapterTypeConstructor, mAdapterExpressions), mAdapterExpressions).Compile();
                }
                return null;
            });
            // A null creator yields null rather than throwing; DynamicInvoke still fails if _args
            // does not match the chosen constructor's arity.
            return Creator?.DynamicInvoke(_args);
        }
    }
}
