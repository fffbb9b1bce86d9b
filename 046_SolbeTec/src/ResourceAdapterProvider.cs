/*
 * Reports one resource adapter pairing, GMShape to GMShapeAdapter, as a new list of type tuples on
 * every call.
 */
using SolbeTec.Resources;
using System;
using System.Collections.Generic;

public class ResourceAdapterProvider : IProvideResourceAdapters
{
    public IEnumerable<Tuple<Type, Type>> ProvidedResourceAdapters()
    {
        return new List<Tuple<Type, Type>>
        {
            new Tuple<Type, Type>(typeof(GMShape), typeof(GMShapeAdapter))
        };
    }
}
