namespace SolbeTec.ResourcesJUN23;

using GMSCLibrary23;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Inspector23;

using Newtonsoft.Json;

/// <summary>
/// An container for a collection of sounds that are mixed together to create one sound effect.
/// </summary>
[DataContract]
public class GMAudioEmitter : ResourceBase
{
    private List<GMSound> mSounds = new();

    /// <summary>
    /// The collection of sounds or sound effects that belong to this emitter.
    /// </summary>
    [DataMember]
    [JsonConverter(typeof(ResourceLinkListConverter<GMSound>))]
    [GMSCSymbolicLink(typeof(List<FastSerialisation.ResourceSymbolicLink>))]
    public List<GMSound> sounds
    {
        get => GetValue<List<GMSound>>(mSounds, nameof(sounds));
        set => SetValueAndThrowChange(value, ref mSounds, nameof(sounds));
    }

    /// <summary>
    /// An empty name gives ".yy"; the _name argument takes precedence over the emitter's own name.
    /// </summary>
    public override string GetPath(string _name = null) => $"{_name ?? this.name ?? string.Empty}.yy";

    public override string GetDirectory(string _name = null) => FileIO.PathCombine("audioemitters", _name ?? this.name ?? string.Empty);
}
