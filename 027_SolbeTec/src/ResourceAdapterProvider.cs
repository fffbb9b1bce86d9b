/*
 * Supplies the adapter registration that pairs the GMIncludedFile resource type with
 * GMIncludedFileAdapter, as a one-entry list of type tuples.
 */
using System;
using System.Collections.Generic;

using SolbeTec.Resources;

public class ResourceAdapterProvider : IProvideResourceAdapters
{
	public IEnumerable<Tuple<Type, Type>> ProvidedResourceAdapters()
	{
		return new List<Tuple<Type, Type>>
		{
			new Tuple<Type, Type>( typeof( GMIncludedFile ),	typeof( GMIncludedFileAdapter ) ),
		};
	}
}
