using System;
using System.Collections.Generic;
using SolbeTec.Resources;

/// <summary>
/// The IDE's resource adapters of this library, found by ResourceInfo.FindAllResourceAdapters (which looks for a
/// class of this name in each assembly).
/// </summary>
public class ResourceAdapterProvider : IProvideResourceAdapters
{
    public IEnumerable<Tuple<Type, Type>> ProvidedResourceAdapters()
    {
        yield return Tuple.Create(typeof(GMExtensionFunction), typeof(GMExtensionFunctionAdapter));
        yield return Tuple.Create(typeof(GMProject), typeof(GMProjectAdapter));
        yield return Tuple.Create(typeof(GMSprite), typeof(GMSpriteAdapter));
        yield return Tuple.Create(typeof(GMSpriteFrame), typeof(GMSpriteFrameAdapter));
        yield return Tuple.Create(typeof(GMTileSet), typeof(GMTileSetAdapter));
        yield return Tuple.Create(typeof(GMSound), typeof(GMSoundAdapter));
    }
}
