/*
 * Undo command for a key/value pair removed from a dictionary-valued property; it keeps the
 * removed Value so that Value can be put back, and it can save and load itself as JSON. Undo sets
 * Key back to Value and Redo removes it again. Both find the owning IChangeable and its property
 * through the stored ResourceLocator when called and run between that object's Pre and Post hooks.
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
  /// Only DataMember-marked members take part in the JSON, among them the three private fields
  /// below.
  /// </summary>
  [DataContract]
  public class DictionaryRemoveUndoCommand<T, U> : IUndoRedoCommand, IUndoCommand, IJSONSerialiseGeneric
  {
    [DataMember]
    private T Key;
    [DataMember]
    private U Value;
    [DataMember]
    private ResourceLocator Locator;

    public ResourceBase Context => this.Locator.GetResource();

    public DictionaryRemoveUndoCommand()
    {
    }

    public DictionaryRemoveUndoCommand(T _key, U _value, IChangeable _instance)
    {
      this.Key = _key;
      this.Value = _value;
      this.Locator = new ResourceLocator(_instance, "", true);
    }

    public object Undo()
    {
      IChangeable instance = this.Locator.GetObject() as IChangeable;
      instance.PreUndo();
      // If the locator finds no property, or its value is not an IDictionary<T, U>, the edit is
      // skipped silently but the Pre and Post hooks still run.
      Tuple<object, PropertyInfo> property = this.Locator.GetProperty();
      if (property != null)
      {
        if (property.Item2.GetValue(property.Item1) is IDictionary<T, U> dictionary)
        {
          // The indexer re-adds the key, or overwrites it if the same key has been added again
          // since the removal.
          dictionary[this.Key] = this.Value;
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
        if (property.Item2.GetValue(property.Item1) is IDictionary<T, U> dictionary)
        {
          // An absent key makes Remove return false without throwing.
          dictionary.Remove(this.Key);
          property.Item2.SetValue(property.Item1, (object) dictionary);
        }
      }
      instance.PostRedo();
      return (object) instance;
    }

    public string Description => "Removed Key " + (object) this.Key + " with Value " + (object) this.Value + " from " + this.Locator.GetAnchorName() + " on " + this.Locator.GetPropertyName();

    public ResourceLocator PropertyLocator => this.Locator;

    /// <summary>
    /// Names both type arguments, e.g. "Int32,String" for T = int and U = string.
    /// </summary>
    [DataMember]
    public string elementType => typeof (T).Name + "," + typeof (U).Name;

    /// <summary>
    /// The large negative Order writes this property first. The empty setter ignores loaded values,
    /// so the name always reflects the running type.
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

    private SerialiseVersion version { get; set; } = new SerialiseVersion(1, 0);

    public string Serialise() => (string) JsonConvert.SerializeObject((object) this, JSONSerialiseInfo.DefaultSettings);

    public object Deserialise(string _object) => (object) JsonConvert.DeserializeObject<DictionaryRemoveUndoCommand<T, U>>(_object, JSONSerialiseInfo.DefaultSettings);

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

    /// <summary>
    /// Round-trips the text through a JObject with the shared settings, leaving its content as it
    /// was.
    /// </summary>
    public string Upgrade(string _object) => (string) JsonConvert.SerializeObject((object) JObject.Parse(_object), JSONSerialiseInfo.DefaultSettings);

    /// <summary>
    /// Compares the given text with this command's own serialised output character for character.
    /// </summary>
    public bool Verify(string _object)
    {
      string rhs = this.Serialise();
      return _object == rhs;
    }
  }
}
