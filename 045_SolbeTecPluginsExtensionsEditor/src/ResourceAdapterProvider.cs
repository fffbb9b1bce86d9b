using System;
using System.Collections.Generic;
using ExtensionsEditor;
using SolbeTec.Resources;


/// <summary>
/// Registers GMExtensionAdapter as the adapter type for GMExtension resources, as one type pair.
/// </summary>
public class ResourceAdapterProvider : IProvideResourceAdapters
{
  public IEnumerable<Tuple<Type,Type>> ProvidedResourceAdapters()
  {
    return new List<Tuple<Type, Type>>
    {
      new Tuple<Type, Type>( typeof( GMExtension ), typeof( GMExtensionAdapter ) ),
    };
  }
}
