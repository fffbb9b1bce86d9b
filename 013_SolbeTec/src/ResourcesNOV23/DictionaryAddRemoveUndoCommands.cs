/*
 * Two undoable commands record one key/value change to a dictionary-typed property and reverse it.
 * The add command removes the key on Undo and writes the value back on Redo, and the remove
 * command does the reverse. Both find the dictionary through a ResourceLocator anchored on the
 * owning IChangeable and wrap the edit in the owner's Pre/Post hooks. They then assign the
 * dictionary back to its property. Both also serialise to JSON through Newtonsoft, with a version
 * string and a type tag, so a stored command can be read back.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolbeTec.Utils.Serialisation.JSONSerialisationImplementation;

namespace SolbeTec.ResourcesNOV23;

/// <summary>
/// Key and Value are the pair that was added: Undo needs only Key, and Redo needs both.
/// </summary>
[DataContract]
public class DictionaryAddUndoCommand<T, U> : IUndoRedoCommand, IJSONSerialiseGeneric
{
  [DataMember]
  T Key;
  [DataMember]
  U Value;
  [DataMember]
  ResourceLocator Locator;

  /// <summary>
  /// Resolved from the locator on every access rather than stored, so it follows whatever resource
  /// the locator currently resolves to.
  /// </summary>
  public ResourceBase Context => Locator.GetResource();

  /// <summary>
  /// Fixed at 1.0 and written out only through resourceVersion; Upgrade does not read it.
  /// </summary>
  SerialiseVersion version = new(1, 0);

  /// <summary>
  /// Parameterless constructor for the JSON deserialiser, which fills Key, Value and Locator
  /// afterwards through DeserializeObject or Populate.
  /// </summary>
  public DictionaryAddUndoCommand() {

  }

  public DictionaryAddUndoCommand(T _key, U _value, IChangeable _instance) {
    Key = _key;
    Value = _value;
    Locator = new ResourceLocator(_instance, "", true);
  }

  #region Undo Implementation
  /// <summary>
  /// Removing a key that is absent is a no-op, so repeating Undo has no further effect on the
  /// entries. Returns the owner object.
  /// </summary>
  public object Undo() {
    IChangeable owner = (IChangeable)Locator.GetObject();

    owner.PreUndo();

    Tuple<object, PropertyInfo>? linkedProperty = Locator.GetProperty();
    if (linkedProperty != null) {
      IDictionary<T, U>? cur = linkedProperty.Item2.GetValue(linkedProperty.Item1) as IDictionary<T, U>;
      if (cur != null) {
        cur.Remove(Key);
      }
      // The same dictionary instance is assigned back through the property setter, so the setter
      // runs after the in-place edit, which Remove alone would bypass.
      linkedProperty.Item2.SetValue(linkedProperty.Item1, cur);
    }

    owner.PostUndo();
    return owner;
  }

  public object Redo() {
    IChangeable owner = (IChangeable)Locator.GetObject();

    owner.PreRedo();

    Tuple<object, PropertyInfo>? linkedProperty = Locator.GetProperty();
    if (linkedProperty != null) {
      IDictionary<T, U>? cur = linkedProperty.Item2.GetValue(owner) as IDictionary<T, U>;
      if (cur != null) {
        // Indexer assignment rather than Add, so Redo overwrites an entry already present under
        // Key instead of throwing on a duplicate key.
        cur[Key] = Value;
      }
      linkedProperty.Item2.SetValue(linkedProperty.Item1, cur);
    }

    owner.PostRedo();
    return owner;
  }

  /// <summary>
  /// Null Key or Value print as empty text because of the null-conditional ToString.
  /// </summary>
  public string Description => $"Added Key {Key?.ToString()} with Value {Value?.ToString()} to {Locator.GetAnchorName()} on {Locator.GetPropertyName()}";

  public ResourceLocator PropertyLocator => Locator;
  #endregion

  #region ISerialise Implementation
  /// <summary>
  /// Records the generic arguments by short type name, e.g. "String,Int32" for &lt;string, int&gt;.
  /// </summary>
  [DataMember]
  public string elementType => $"{typeof(T).Name},{typeof(U).Name}";

  /// <summary>
  /// The setter discards its input, so a loaded JSON tag never overrides the runtime class name;
  /// Order -10540 puts this tag ahead of the other properties in the output.
  /// </summary>
  [DataMember]
  [JsonProperty(Order = -10540)]
  public string resourceType { get => GetType().Name; set { } }

  [DataMember]
  public string resourceVersion => version.ToString();

  public SerialiseVersion loadedVersion { get; set; }

  public string Serialise() {
    return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
  }

  public object Deserialise(string _object) {
    return JsonConvert.DeserializeObject<DictionaryAddUndoCommand<T, U>>(_object, JSONSerialiseInfo.DefaultSettings)!;
  }

  public bool Populate(string _object) {
    try {
      JsonConvert.PopulateObject(_object, this, JSONSerialiseInfo.DefaultSettings);
      return true;
    }
    catch (Exception error) {
      MessageIO.ShowError(error.Message);
      return false;
    }
  }

  /// <summary>
  /// Only parses and re-serialises with the default settings; no field is renamed or added.
  /// </summary>
  public string Upgrade(string _object) {
    return JsonConvert.SerializeObject(JObject.Parse(_object), JSONSerialiseInfo.DefaultSettings);
  }

  /// <summary>
  /// Exact string comparison against a fresh serialisation, so any difference in property order,
  /// formatting or values counts as a mismatch.
  /// </summary>
  public bool Verify(string _object) {
    string serialised = Serialise();
    return _object == serialised;
  }
  #endregion
}

/// <summary>
/// Mirror image of the add command: Key and Value are the pair that was removed.
/// </summary>
[DataContract]
public class DictionaryRemoveUndoCommand<T, U> : IUndoRedoCommand, IJSONSerialiseGeneric
{
  [DataMember]
  T Key;
  [DataMember]
  U Value;
  [DataMember]
  ResourceLocator Locator;

  public ResourceBase Context => Locator.GetResource();
  SerialiseVersion version = new(1, 0);

  public DictionaryRemoveUndoCommand() {

  }

  public DictionaryRemoveUndoCommand(T _key, U _value, IChangeable _instance) {
    Key = _key;
    Value = _value;
    Locator = new ResourceLocator(_instance, "", true);
  }

  #region Undo Implementation
  public object Undo() {
    IChangeable owner = (IChangeable)Locator.GetObject();

    owner.PreUndo();

    Tuple<object, PropertyInfo>? linkedProperty = Locator.GetProperty();
    if (linkedProperty != null) {
      IDictionary<T, U>? cur = linkedProperty.Item2.GetValue(linkedProperty.Item1) as IDictionary<T, U>;
      if (cur != null) {
        // Undo restores the pair with the indexer, so an entry put back under Key since the
        // removal is overwritten rather than causing an exception.
        cur[Key] = Value;
      }
      linkedProperty.Item2.SetValue(linkedProperty.Item1, cur);
    }

    owner.PostUndo();
    return owner;
  }

  public object Redo() {
    IChangeable owner = (IChangeable)Locator.GetObject();

    owner.PreRedo();

    Tuple<object, PropertyInfo>? linkedProperty = Locator.GetProperty();
    if (linkedProperty != null) {
      IDictionary<T, U>? cur = linkedProperty.Item2.GetValue(linkedProperty.Item1) as IDictionary<T, U>;
      if (cur != null) {
        cur.Remove(Key);
      }
      linkedProperty.Item2.SetValue(linkedProperty.Item1, cur);
    }

    owner.PostRedo();
    return owner;
  }

  public string Description => $"Removed Key {Key?.ToString()} with Value {Value?.ToString()} from {Locator.GetAnchorName()} on {Locator.GetPropertyName()}";

  public ResourceLocator PropertyLocator => Locator;
  #endregion

  #region ISerialise Implementation
  [DataMember]
  public string elementType => $"{typeof(T).Name},{typeof(U).Name}";

  [DataMember]
  public string resourceVersion => version.ToString();

  public SerialiseVersion loadedVersion { get; set; }

  [DataMember]
  [JsonProperty(Order = -10540)]
  public string resourceType { get => GetType().Name; set { } }

  public string Serialise() {
    return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
  }

  public object Deserialise(string _object) {
    return JsonConvert.DeserializeObject<DictionaryRemoveUndoCommand<T, U>>(_object, JSONSerialiseInfo.DefaultSettings)!;
  }

  public bool Populate(string _object) {
    try {
      JsonConvert.PopulateObject(_object, this, JSONSerialiseInfo.DefaultSettings);
      return true;
    }
    catch (Exception error) {
      MessageIO.ShowError(error.Message);
      return false;
    }
  }

  public string Upgrade(string _object) {
    return JsonConvert.SerializeObject(JObject.Parse(_object), JSONSerialiseInfo.DefaultSettings);
  }

  public bool Verify(string _object) {
    string serialised = Serialise();
    return _object == serialised;
  }
  #endregion
}
