/*
 * Creates instances through compiled constructor delegates, caching one delegate per type full
 * name so reflection and compilation happen once per type. A non-abstract type's parameterless
 * constructor is preferred; otherwise a constructor taking one ResourceBase is used, and _args
 * must then hold exactly that argument.
 */
using System;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Reflection;

namespace SolbeTec.ResourcesNOV23;

public static class ResourceActivator
{
	private static readonly Type[] mResourceTypes = new Type[0];
	private static readonly Type[] mAdapterTypes = new Type[] { typeof(ResourceBase) };
	private static readonly ParameterExpression[] mAdapterExpressions = { Expression.Parameter(typeof(ResourceBase)) };
	private static readonly ConcurrentDictionary<string, Delegate> mStore = new ConcurrentDictionary<string, Delegate>();
	
	public static object CreateInstance(Type _type, object[] _args = null)
	{
		// If neither constructor exists, null is cached for the name, and every later call returns
		// null without invoking anything.
		return mStore.GetOrAdd(_type.FullName, key =>
		{
			var ctorResource =
				(_type.Attributes & TypeAttributes.Abstract) == 0 // Applies to classes as well as interfaces (so extra safety)
					? _type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, mResourceTypes, null)
					: null;

			var ctorAdapter = _type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, mAdapterTypes, null);
			if (null != ctorResource)
			{
				return Expression.Lambda(Expression.New(ctorResource)).Compile();
			}
			else if (null != ctorAdapter)
			{
				// Pass the arguments - we only accept 1 argument of where `_args[0]` is a ResourceBase
				var ctor = ctorAdapter;
				var @params = mAdapterExpressions;
				return Expression.Lambda(Expression.New(ctor, @params), @params).Compile();
			}
			else
			{
				return null;
			}
		})?.DynamicInvoke(_args);
	}
}
