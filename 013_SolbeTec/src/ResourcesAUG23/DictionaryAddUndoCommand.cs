/*
 * Undo command for a key/value pair added to a dictionary-valued property; it can also save and
 * load itself as JSON. Undo removes Key and Redo sets Key to Value. Each call finds the owning
 * IChangeable and its property through the stored ResourceLocator at call time and runs the edit
 * between that object's Pre and Post hooks.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Resources;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolbeTec;
using SolbeTec.ResourcesAUG23.Modifications;
using SolbeTec.ResourcesAUG23;
using SolbeTec.Resources;
using SolbeTec.Project;
using Encoding = System.Text.Encoding;

namespace SolbeTec.ResourcesAUG23
{
  /// <summary>
  /// Json.NET honours DataContract, so only DataMember-marked members are written, including the
  /// private Key, Value and Locator fields; loadedVersion and version are left out.
  /// </summary>
  [DataContract]
  public class DictionaryAddUndoCommand<T, U> : IUndoRedoCommand, IUndoCommand, IJSONSerialiseGeneric
  {
    [DataMember]
    private T Key;
    [DataMember]
    private U Value;
    [DataMember]
    private ResourceLocator Locator;

    public ResourceBase Context => this.Locator.GetResource();

    public DictionaryAddUndoCommand()
    {
    }

    public DictionaryAddUndoCommand(T _key, U _value, IChangeable _instance)
    {
      this.Key = _key;
      this.Value = _value;
      this.Locator = new ResourceLocator(_instance, "", true);
    }

    public object Undo()
    {
      // The located object must be an IChangeable; otherwise the as-cast yields null and the
      // PreUndo call throws NullReferenceException.
      IChangeable instance = this.Locator.GetObject() as IChangeable;
      instance.PreUndo();
      Tuple<object, PropertyInfo> property = this.Locator.GetProperty();
      if (property != null)
      {
        if (property.Item2.GetValue(property.Item1) is IDictionary<T, U> dictionary)
        {
          // Remove returns false for an absent key instead of throwing, so a repeated undo leaves
          // the dictionary unchanged.
          dictionary.Remove(this.Key);
          // Writing the same reference back makes the property setter run after the in-place
          // change.
          property.Item2.SetValue(property.Item1, (object) dictionary);
        }
      }
      instance.PostUndo();
      return (object) instance;
    }

    public object Redo()
    {
      IChangeable instance = this.Locator.GetObject() as IChangeable;
      instance.PreRedo();
      Tuple<object, PropertyInfo> property = this.Locator.GetProperty();
      if (property != null)
      {
        if (property.Item2.GetValue((object) instance) is IDictionary<T, U> dictionary)
        {
          // The indexer adds the key or replaces its value, so redo still succeeds if the key is
          // already present.
          dictionary[this.Key] = this.Value;
          property.Item2.SetValue(property.Item1, (object) dictionary);
        }
      }
      instance.PostRedo();
      return (object) instance;
    }

    public string Description => "Added Key " + (object) this.Key + " with Value " + (object) this.Value + " to " + this.Locator.GetAnchorName() + " on " + this.Locator.GetPropertyName();

    public ResourceLocator PropertyLocator => this.Locator;

    /// <summary>
    /// For T = string and U = int this gives "String,Int32".
    /// </summary>
    [DataMember]
    public string elementType => typeof (T).Name + "," + typeof (U).Name;

    private SerialiseVersion version { get; set; } = new SerialiseVersion(1, 0);

    /// <summary>
    /// The runtime name of this generic class is "DictionaryAddUndoCommand`2". The empty setter
    /// discards any loaded value, and the large negative Order writes this property ahead of
    /// default-ordered ones.
    /// </summary>
    [DataMember]
    [JsonProperty(Order = -10540)]
    public string resourceType
    {
      get => this.GetType().Name;
      set
      {
      }
    }

    [DataMember]
    public string resourceVersion => this.version.ToString();

    public SerialiseVersion loadedVersion { get; set; }

    public string Serialise() => (string) JsonConvert.SerializeObject((object) this, JSONSerialiseInfo.DefaultSettings);

    /// <summary>
    /// Returns a new instance and leaves this one untouched; Populate fills this instance instead
    /// and reports a failure to the user rather than throwing.
    /// </summary>
    public object Deserialise(string _object) => (object) JsonConvert.DeserializeObject<DictionaryAddUndoCommand<T, U>>(_object, JSONSerialiseInfo.DefaultSettings);

    public bool Populate(string _object)
    {
      try
      {
        JsonConvert.PopulateObject(_object, (object) this, JSONSerialiseInfo.DefaultSettings);
        return true;
      }
      catch (Exception ex)
      {
        MessageIO.ShowError(ex.Message);
        return false;
      }
    }

    public string Upgrade(string _object) => (string) JsonConvert.SerializeObject((object) JObject.Parse(_object), JSONSerialiseInfo.DefaultSettings);

    /// <summary>
    /// Compares exact strings, so any change in formatting or member order fails verification.
    /// </summary>
    public bool Verify(string _object)
    {
      string rhs = this.Serialise();
      return _object == rhs;
    }
  }
}
