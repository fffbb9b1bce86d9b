/*
 * Creates resource objects by reflection, compiling a constructor call once per type and caching
 * it by the type's full name. A type that is not abstract uses its parameterless constructor;
 * otherwise the constructor that takes a single ResourceBase is used. _args must match: null or
 * empty for the first, one ResourceBase for the second.
 */
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Reflection;

namespace SolbeTec.ResourcesLTS22
{
    public static class ResourceActivator
    {
        private static readonly System.Type[] mResourceTypes = new System.Type[0];
        private static readonly System.Type[] mAdapterTypes = { typeof(ResourceBase) };
        private static readonly ParameterExpression[] mAdapterExpressions = { System.Linq.Expressions.Expression.Parameter(typeof(ResourceBase)) };

        public static object CreateInstance(System.Type _type, object[] _args = null)
        {
            // GetOrAdd caches by FullName, so a type with no usable constructor stores null and
            // every later call returns null without checking again.
            return mStore.GetOrAdd(_type.FullName, key => 
            {
                ConstructorInfo ctor = (_type.Attributes & TypeAttributes.Abstract) == 0 ? _type.GetConstructor(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, mResourceTypes, null) : null;
                ConstructorInfo param_ctor = _type.GetConstructor(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, mAdapterTypes, null);
                if (null != ctor)
                {
                    return System.Linq.Expressions.Expression.Lambda(System.Linq.Expressions.Expression.New(ctor), false, new ParameterExpression[0]).Compile();
                }
                else if (null != param_ctor)
                {
                    // The shared parameter expression becomes the lambda's single argument, so
                    // DynamicInvoke passes _args[0] to the constructor.
                    return System.Linq.Expressions.Expression.Lambda(System.Linq.Expressions.Expression.New(param_ctor, mAdapterExpressions), false, mAdapterExpressions).Compile();
                }
                return null;
            })?.DynamicInvoke(_args);
        }

        private static readonly ConcurrentDictionary<string, System.Delegate> mStore = new ConcurrentDictionary<string, System.Delegate>();
    }
}
