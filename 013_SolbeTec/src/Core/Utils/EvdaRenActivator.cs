using System;
using System.Collections.Concurrent; // ConcurrentDictionary	
using System.Linq.Expressions; // Expression.Lambda

using SolbeTec.Core.Utils;

namespace SolbeTec.Core.Utils
{
	// Wrapper that uses cached Compiled Expression (rather than reflection)
	// for faster instantiation of object by type.
	public class EvdaRenActivator
	{
		//
		// Creates an object by invoking the parameterless (default)
		// constructor of the specified Type using
		// Expression.Lambda.Compile caching
		//
		public static object CreateInstance(Type _type)
		{
			// The key is the type's full name, so two types sharing a full name across assemblies
			// would share one cached constructor.
			return mStore.GetOrAdd(_type.FullName, (key) =>
			{
				// GetConstructor returns null when the type has no public parameterless
				// constructor, and Expression.New then throws.
				var _constructor = _type.GetConstructor(mTypes);

				var _expression = Expression.Lambda(Expression.New(_constructor)).Compile();

				// DynamicInvoke runs the cached delegate on every call, so only the compile step
				// is saved, not late-bound invocation.
				return _expression;
			}).DynamicInvoke();
		}

		// Constructor Type
		// Only support parameterless constructors for now
		private readonly static Type[] mTypes = Array.Empty<Type>();

		// Thread-Safe Delegate instance storage
		// This caches the expressions per-type (unique full names) for fast instantiation
		private readonly static ConcurrentDictionary<string, Delegate> mStore =
			new ConcurrentDictionary<string, Delegate>();
	}
}
