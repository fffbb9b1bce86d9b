using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SolbeTec.ResourcesLTS22
{
  /// <summary>
  /// A command that will trigger instances of the same command repeated directly after this command in the stack prior 
  /// to encountering a command with a separate property to edit.  
  /// </summary>
  /// <remarks>
  /// Useful in cases where repeated commands don't contain 1:1 information about a series of value changes,
  /// or your undo/redo behaviour changes dynamically.
  /// </remarks>
  public class CollapseRepeatedUndoCommand : IUndoStackCommand
  {
    /// <summary>
    /// Index of the stack to begin looking for repeated commands to collapse.
    /// </summary>
    private int mStart;

    // It is not valid for this command to have context
    public ResourceBase Context => throw new InvalidOperationException();
    public string Description => "Collapsed multiple undo commands";

    public CollapseRepeatedUndoCommand(int start = 0)
    {
      mStart = start;
    }

    public void Perform(UndoStackContext context)
    {
      // Do not process the Start command and if it is past the end of the stack
      if (mStart >= context.Stack.Count)
        return;

      // Only Property Commands currently supported
      if (context.Stack[mStart] is not IPropertyUndoCommand initialPropertyUndoCommand)
        return;

      // Get anchor and property, should be well formed
      var anchorProperty = initialPropertyUndoCommand.PropertyLocator.GetProperty();

      var iCurr = mStart;
      
      // Continue looking through the stack until we find a command referencing a different property/anchor 
      for (int i = mStart + 1; i < context.Stack.Count; i++)
      {
        // If we got a non-property undo, stop processing the stack
        if (context.Stack[i] is not IPropertyUndoCommand propertyUndo)
          break;
        
        // Update our sequence if the property is the same
        var currProperty  = propertyUndo.PropertyLocator.GetProperty();
        // Properties are compared by the contents of the tuples the locator returns.
        if (!Equals(anchorProperty, currProperty))
          break; // Stop processing the stack if the property changes
        
        iCurr = i;
      }

      // If we have something to collapse, remove all entries between our starting point and the found command
      if (iCurr > mStart)
      {
        if (context.Stack[iCurr] is not IPropertyUndoCommand property)
          return;

        // Use the iFrom value from the found command otherwise we will stop the chain events from being triggered.
        initialPropertyUndoCommand.IFrom = property.IFrom;
        // Removes the entries after mStart up to and including iCurr. For example, mStart 0 and
        // iCurr 3 removes entries 1 to 3.
        context.Stack.RemoveRange(mStart + 1, iCurr - mStart);
        // The stack position is reset after the entries are removed.
        context.Index = 0;
      }
    }
  }
  
  /// <inheritdoc cref="IUndoRedoCommand"/>
  public class UndoActionCommand : IUndoRedoCommand
  {
    private readonly string mDescription;
    private UndoFocus mObject;

    // Context of the command, can be anything including null as it's a delegated call
    public ResourceBase Context => mObject?.Ids.FirstOrDefault();
    
    private Action UndoAction;
    private Action RedoAction;

    public UndoActionCommand(string _description, UndoFocus _object, Action _undo, Action _redo)
    {
      mDescription = _description;
      mObject = _object;
      UndoAction = _undo;
      RedoAction = _redo;
    }

    /// <summary>
    /// The focus is returned unchanged so that the undo system keeps the same selection after the
    /// action.
    /// </summary>
    public object Undo()
    {
      UndoAction();
      return mObject;
    }

    public object Redo()
    {
      RedoAction();
      return mObject;
    }

    public string Description => mDescription;

    public ResourceLocator PropertyLocator => null;

    /// <summary>
    /// This tells Newtonsoft.Json never to write Description.
    /// </summary>
    public bool ShouldSerializeDescription()
    {
      return false;
    }
  }
  
  /// <inheritdoc cref="IUndoRedoCommand"/>
  /// <remarks>
  /// This command is useful in cases where you wish to always track an instance of a command throughout its lifetime.
  /// You can pass in any tool context as is necessary.
  /// </remarks>
  public sealed class UndoActionContextCommand : IUndoRedoCommand
  {
    // Passing anything into the context delegate parameter (in addition to the tool context)
    // can cause strange runtime type resolving issues in the type converter. Just covert values passed into the delegate to JSON.
    private readonly object mContext; 
    
    private readonly ContextAction UndoAction;
    private readonly ContextAction RedoAction;

    private readonly UndoFocus mFocus; // Not serialised

    public ResourceBase Context => mFocus?.Ids.FirstOrDefault();
    public string Description { get; }
    public ResourceLocator PropertyLocator => null;

    public bool ShouldSerializeDescription() { return false; }

    public UndoActionContextCommand(string _description, UndoFocus _focus, object _context, ContextAction _undo, ContextAction _redo)
    {
      // A focus is required because both actions receive it and both Undo and Redo return it.
      if (_focus == null)
        throw new Exception("Focus is null");
      
      Description = _description;
      mContext = _context;
      mFocus = _focus;
      UndoAction = _undo;
      RedoAction = _redo;
    }
     
    public object Undo()
    {
      // The same stored context object is passed to every call. Changes that the delegates make to
      // it carry over to later undos and redos.
      UndoAction(mContext, mFocus);
      return mFocus; // Maintain the focus
    }

    public object Redo()
    {
      RedoAction(mContext, mFocus);
      return mFocus;
    }
  }

  /// <inheritdoc cref="IUndoRedoCommand"/>
  [DataContract]
  public class DictionaryAddUndoCommand<T, U>: IUndoRedoCommand, IJSONSerialiseGeneric
  {
    [DataMember]
    private T Key;
    [DataMember]
    private U Value;
    [DataMember]
    private ResourceLocator Locator;

    public ResourceBase Context => Locator.GetResource();

    private SerialiseVersion version = new SerialiseVersion(1, 0);

    public DictionaryAddUndoCommand()
    {
    }
    public DictionaryAddUndoCommand(T _key, U _value, IChangeable _instance)
    {
      Key = _key;
      Value = _value;
      // The locator holds the instance. Undo and Redo find the dictionary property again through
      // it each time they run.
      Locator = new ResourceLocator(_instance, "", true);
    }
    public object Undo()
    {
      // The located object must be an IChangeable, or the PreUndo call below throws.
      var instance = Locator.GetObject() as IChangeable;
      instance.PreUndo();
      var property = Locator.GetProperty();
      if (property is not null)
      {
        var dict = property.Item2.GetValue(property.Item1) as IDictionary<T, U>;
        // Removing a key that is absent does nothing. The dictionary is still set back so that the
        // property setter runs.
        dict?.Remove(Key);
        property.Item2.SetValue(property.Item1, dict);
      }
      instance.PostUndo();
      return instance;
    }

    public object Redo()
    {
      var instance = Locator.GetObject() as IChangeable;
      instance.PreRedo();
      var property = Locator.GetProperty();
      if (property is not null)
      {
        var dict = property.Item2.GetValue(instance) as IDictionary<T, U>;
        if (dict != null)
          dict[Key] = Value;
        property.Item2.SetValue(property.Item1, dict);
      }
      instance.PostRedo();
      return instance;
    }

    public string Description => $"Added Key {Key} with Value {Value} to {Locator.GetAnchorName()} on {Locator.GetPropertyName()}";
    
    public ResourceLocator PropertyLocator => Locator;

    [DataMember]
    public string elementType
    {
      // This records the names of the key and value types for the serialised form.
      get { return typeof(T).Name + "," + typeof(U).Name; }
    }

    [DataMember]
    public string resourceVersion
    {
      get { return version.ToString(); }
    }
    public SerialiseVersion loadedVersion { get; set; }

    [DataMember]
    public string resourceType
    {
      get { return GetType().Name; }
    }

    public string Serialise()
    {
      return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
    }

    public object Deserialise(string _object)
    {
      return JsonConvert.DeserializeObject<DictionaryAddUndoCommand<T, U>>(_object, JSONSerialiseInfo.DefaultSettings);
    }

    public bool Populate(string _object)
    {
      try
      {
        // A parse failure is reported to the user and gives false. The command may be left partly
        // filled in.
        JsonConvert.PopulateObject(_object, this, JSONSerialiseInfo.DefaultSettings);
      }
      catch (Exception e)
      {
        MessageIO.ShowError(e.Message);
        return false;
      }
      return true;
    }

    public string Upgrade(string _object)
    {
      // Need to do this so extra, non-serialisable properties are populated
      return JsonConvert.SerializeObject(JObject.Parse(_object), JSONSerialiseInfo.DefaultSettings);
    }
    
    /// <summary>
    /// Matches only when the text is exactly what Serialise produces now.
    /// </summary>
    public bool Verify(string _object)
    {
      var serialised = Serialise();
      return _object == serialised;
    }

  }

  /// <summary>
  /// Undo command that removes a key-value pair from a dictionary.
  /// </summary>
  /// <typeparam name="T">Type of the dictionary key.</typeparam>
  /// <typeparam name="U">Type of the dictionary value.</typeparam>
  [DataContract]
  public class DictionaryRemoveUndoCommand<T, U>: IUndoRedoCommand, IJSONSerialiseGeneric
  {
    [DataMember]
    private T Key;
    [DataMember]
    private U Value;
    [DataMember]
    private ResourceLocator Locator;

    public ResourceBase Context => Locator.GetResource();

    private SerialiseVersion version = new SerialiseVersion(1, 0);

    /// <summary>
    /// Default constructor for serialisation purposes only; does not store anything in the undo command!
    /// </summary>
    public DictionaryRemoveUndoCommand()
    {
    }

    /// <summary>
    /// Constructor for normal usage.
    /// </summary>
    /// <param name="_key">Key that will be removed by this command.</param>
    /// <param name="_value">Value associated with the key being removed.</param>
    /// <param name="_instance">Instance that will have it's property changed during an Undo/Redo.</param>
    public DictionaryRemoveUndoCommand(T _key, U _value, IChangeable _instance)
    {
      Key = _key;
      Value = _value;
      // The locator holds the instance. Undo and Redo find the dictionary property again through
      // it each time they run.
      Locator = new ResourceLocator(_instance, "", true);
    }
    public object Undo()
    {
      // The located object must be an IChangeable, or the PreUndo call below throws.
      var instance = Locator.GetObject() as IChangeable;
      instance.PreUndo();
      var property = Locator.GetProperty();
      if (property is not null)
      {
        var dict = property.Item2.GetValue(property.Item1) as IDictionary<T, U>;
        // Undo puts back the stored value, overwriting any value added under the same key since
        // the removal.
        if (dict != null)
          dict[Key] = Value;
        property.Item2.SetValue(property.Item1, dict);
      }
      instance.PostUndo();
      return instance;
    }

    public object Redo()
    {
      var instance = Locator.GetObject() as IChangeable;
      instance.PreRedo();
      var property = Locator.GetProperty();
      if (property is not null)
      {
        var dict = property.Item2.GetValue(property.Item1) as IDictionary<T, U>;
        // Removing a key that is absent does nothing. The dictionary is still set back so that the
        // property setter runs.
        dict?.Remove(Key);
        property.Item2.SetValue(property.Item1, (object)dict);
      }
      instance.PostRedo();
      return instance;
    }

    public string Description => $"Removed Key {Key} with Value {Value} from {Locator.GetAnchorName()} on {Locator.GetPropertyName()}";
    public ResourceLocator PropertyLocator => Locator;

    [DataMember]
    public string elementType
    {
      get { return typeof(T).Name + "," + typeof(U).Name; }
    }

    [DataMember]
    public string resourceVersion
    {
      get { return version.ToString(); }
    }
    public SerialiseVersion loadedVersion { get; set; }

    [DataMember]
    public string resourceType
    {
      get { return GetType().Name; }
    }

    public string Serialise()
    {
      return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
    }

    public object Deserialise(string _object)
    {
      return JsonConvert.DeserializeObject<DictionaryRemoveUndoCommand<T, U>>(_object, JSONSerialiseInfo.DefaultSettings);
    }

    public bool Populate(string _object)
    {
      try
      {
        // A parse failure is reported to the user and gives false. The command may be left partly
        // filled in.
        JsonConvert.PopulateObject(_object, this, JSONSerialiseInfo.DefaultSettings);
      }
      catch (Exception e)
      {
        MessageIO.ShowError(e.Message);
        return false;
      }
      return true;
    }

    public string Upgrade(string _object)
    {
      // Need to do this so extra, non-serialisable properties are populated
      return JsonConvert.SerializeObject(JObject.Parse(_object), JSONSerialiseInfo.DefaultSettings);
    }
    
    public bool Verify(string _object)
    {
      var serialised = Serialise();
      return _object == serialised;
    }

  }

}
