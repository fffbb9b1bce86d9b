/*
 * Undo and redo commands that each record one edit to a dictionary, a list or a single property of
 * an object reached through a ResourceLocator, plus a composite that groups several commands into
 * one step. Each command stores the before and after values, or a saved collection, together with
 * the locator. Undo and Redo resolve the target object and property through the locator, call the
 * matching Pre and Post hooks on the IChangeable around the change, and apply the value by
 * reflection. Commands that change a list follow the change with Throw_Change, while the
 * dictionary and property commands write back through the property setter. Every command
 * serialises itself to JSON with Json.NET using shared default settings, and can deserialise,
 * populate, pass an upgrade straight through and verify by string comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using XnaFramework;
using System.ComponentModel;
using XnaFramework.CollisionGeometry;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using Microsoft.Xna.Framework;
using SolbeTec.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;



namespace SolbeTec.ResourcesNOV23
{
	/// <summary>
	/// Records setting one dictionary entry: Redo writes To under Key and Undo writes From back
	/// under the same Key.
	/// </summary>
	[DataContract]
	public class DictionarySetUndoCommand<T,U> : IUndoRedoCommand
	{
		/// <summary>
		/// Key, From, To and Locator are private but marked [DataMember], so they are part of the
		/// serialised form and are restored by Deserialise or Populate.
		/// </summary>
		[DataMember]
		T Key = default(T);
		[DataMember]
		U From = default(U);		
		[DataMember]
		U To = default(U);
		[DataMember]
		ResourceLocator Locator = null;

		public ResourceBase Context { get { return Locator.GetResource(); } }


		/// <summary>
		/// Not itself serialised; its text is exposed through resourceVersion, so saved commands
		/// always carry 1.0 whatever loadedVersion holds.
		/// </summary>
		SerialiseVersion version = new SerialiseVersion(1, 0);

		/// <summary>
		/// Parameterless constructor for deserialisation; it leaves Locator null, so Undo, Redo,
		/// Context and Description all need Populate or Deserialise to have run first.
		/// </summary>
		public DictionarySetUndoCommand()
		{ 
		}

		public DictionarySetUndoCommand(T _key, U _from, U _to, IChangeable _instance)
		{
			Key = _key;
			From = _from;
			To = _to;
			Locator = new ResourceLocator(_instance, "", true);
		}

		/// <summary>
		/// Resolves the target through Locator, brackets the edit with PreUndo and PostUndo, and
		/// returns the resolved object. The located object must be an IChangeable, since the hooks
		/// are called on the result of the as cast.
		/// </summary>
		public object Undo()
		{
			IChangeable instance = Locator.GetObject() as IChangeable;
			instance.PreUndo();
			Tuple<object, PropertyInfo> prop = Locator.GetProperty();

			if (null != prop)
			{
				IDictionary<T,U> data = prop.Item2.GetValue(prop.Item1) as IDictionary<T,U>;
				if (null != data)
				{
					// The indexer overwrites or adds, so after Undo the key is always present and
					// holds From.
					data[Key] = From;
				}
				// Assigns the same dictionary instance back through the setter, so the setter runs
				// even though the reference is unchanged.
				prop.Item2.SetValue(prop.Item1, data);
			}
			instance.PostUndo();
			return instance;
		}

		/// <summary>
		/// Mirror of Undo, writing To and using the PreRedo and PostRedo hooks.
		/// </summary>
		public object Redo()
		{
			IChangeable instance = Locator.GetObject() as IChangeable;
			instance.PreRedo();
			Tuple<object, PropertyInfo> prop = Locator.GetProperty();

			if (null != prop)
			{
				IDictionary<T, U> data = prop.Item2.GetValue(prop.Item1) as IDictionary<T, U>;
				if (null != data)
				{
					data[Key] = To;
				}				
				prop.Item2.SetValue(prop.Item1, data);
			}
			instance.PostRedo();
			return instance;
		}

		public string Description
		{
			// A null Key or To adds nothing, since concatenating a null string adds an empty one;
			// for example Key 3 and To "x" read "Modified item at Key 3 with Value x on ...".
			get { return "Modified item at Key " + (Key != null ? Key.ToString() : null) + " with Value " + (To != null ? To.ToString() : null) + " on " + Locator.GetAnchorName() + " on " + Locator.GetPropertyName(); }
		}


		public ResourceLocator PropertyLocator { get { return Locator; } }

		[DataMember]
		public string elementType
		{
			// Short type names joined by a comma, e.g. "String,Int32" for a string-to-int
			// dictionary; generic arguments of T or U themselves are not listed.
			get { return typeof(T).Name + "," + typeof(U).Name; }
		}

		[DataMember]
		public string resourceVersion
		{
			get { return this.version.ToString(); }
		}

		public SerialiseVersion loadedVersion
		{
			get;
			set;
		}

		/// <summary>
		/// Json.NET sorts members by Order, so this large negative value places the type name ahead
		/// of members with a higher Order; the empty setter makes any incoming value be ignored on
		/// read.
		/// </summary>
		[JsonProperty(Order = -10540), DataMember]
		public string resourceType          // use this instead of the object type
		{
			get { return GetType().Name; }
			set { }
		}

		public string Serialise()
		{
			// Uses the shared JSONSerialiseInfo settings, the same ones Deserialise and Populate
			// read with, so the output can be read back by this class.
			return JsonConvert.SerializeObject(this, XnaFramework.JSONSerialiseInfo.DefaultSettings);
		}

		public object Deserialise(string _object)
		{
			// Returns a new instance and leaves this one untouched, unlike Populate, which fills
			// this instance.
			return JsonConvert.DeserializeObject<DictionarySetUndoCommand<T,U>>(_object, XnaFramework.JSONSerialiseInfo.DefaultSettings);
		}

		/// <summary>
		/// Fills this instance from JSON in place. On failure the exception message is shown
		/// through MessageIO and false is returned instead of throwing.
		/// </summary>
		public bool Populate(string _object)
		{
			try
			{
				JsonConvert.PopulateObject(_object, this, XnaFramework.JSONSerialiseInfo.DefaultSettings);
				return true;
			}
			catch (Exception ex)
			{
				MessageIO.ShowError(ex.Message);
			}
			return false;
		}

		public string Upgrade(string _object)
		{
			// Parses and re-serialises without changing any member, so with only version 1.0 the
			// upgrade just re-emits the JSON under the default settings.
			JObject json = JObject.Parse(_object);

			return JsonConvert.SerializeObject(json, XnaFramework.JSONSerialiseInfo.DefaultSettings);
		}

		public bool Verify(string _object)
		{
			// Verification is an exact string match against a fresh serialisation, so any
			// difference in member order, whitespace or settings counts as a mismatch.
			string myObject = this.Serialise();
			return _object == myObject;
		}
	}

	/// <summary>
	/// Records clearing a dictionary: Datum holds the contents to restore, and Redo clears the live
	/// dictionary.
	/// </summary>
	[DataContract]
	public class DictionaryClearUndoCommand<T, U> : IUndoRedoCommand
	{
		/// <summary>
		/// Saved dictionary; Undo installs this very instance as the property value, so it can
		/// later be the same object that Redo is asked to clear.
		/// </summary>
		[DataMember]
		IDictionary<T,U> Datum = null;
		[DataMember]
		ResourceLocator Locator = null;

		public ResourceBase Context { get { return Locator.GetResource(); } }

		SerialiseVersion version = new SerialiseVersion(1, 0);

		public DictionaryClearUndoCommand()
		{ 
		}

		/// <summary>
		/// The caller passes the dictionary to keep, and it is stored as given, not copied here.
		/// </summary>
		public DictionaryClearUndoCommand(IDictionary<T, U> _datum, IChangeable _instance)
		{
			Datum = _datum;
			Locator = new ResourceLocator(_instance, "", true);
		}

		public object Undo()
		{
			IChangeable instance = Locator.GetObject() as IChangeable;
			instance.PreUndo();
			Tuple<object, PropertyInfo> prop = Locator.GetProperty();

			if (null != prop)
			{
				// Undo replaces the whole dictionary with the saved one, so that saved instance
				// becomes the live value of the property (Redo copies it before clearing it).
				prop.Item2.SetValue(prop.Item1, Datum);
			}
			instance.PostUndo();
			return instance;
		}

		public object Redo()
		{
			IChangeable instance = Locator.GetObject() as IChangeable;
			instance.PreRedo();
			Tuple<object, PropertyInfo> prop = Locator.GetProperty();

			if (null != prop)
			{
				IDictionary<T, U> data = prop.Item2.GetValue(prop.Item1) as IDictionary<T, U>;
				if (null != data)
				{
					// When the live dictionary is the saved one, it is copied before clearing.
					// Example: Undo sets the property to D; Redo finds data is D, copies D into D2
					// as the new Datum and clears D; a second Undo then installs D2 with the old
					// entries. The copy is built through Activator with the dictionary as the only
					// constructor argument, so the concrete type needs a constructor taking that
					// dictionary, as Dictionary<TKey,TValue> has.
					if (ReferenceEquals(data, Datum))
					{
						Datum = (IDictionary<T, U>)Activator.CreateInstance(Datum.GetType(), Datum);
					}
					data.Clear();
				}
				prop.Item2.SetValue(prop.Item1, data);
			}
			instance.PostRedo();
			return instance;
		}

		public string Description
		{
			get { return "Cleared " + Locator.GetAnchorName() + " on " + Locator.GetPropertyName(); }
		}


		public ResourceLocator PropertyLocator { get { return Locator; } }

		[DataMember]
		public string elementType
		{
			get { return typeof(T).Name + "," + typeof(U).Name; }
		}

		[DataMember]
		public string resourceVersion
		{
			get { return this.version.ToString(); }
		}

		public SerialiseVersion loadedVersion
		{
			get;
			set;
		}

		[JsonProperty(Order = -10540), DataMember]
		public string resourceType          // use this instead of the object type
		{
			get { return GetType().Name; }
			set { }
		}

		public string Serialise()
		{
			return JsonConvert.SerializeObject(this, XnaFramework.JSONSerialiseInfo.DefaultSettings);
		}

		public object Deserialise(string _object)
		{
			return JsonConvert.DeserializeObject<DictionaryClearUndoCommand<T, U>>(_object, XnaFramework.JSONSerialiseInfo.DefaultSettings);
		}

		public bool Populate(string _object)
		{
			try
			{
				JsonConvert.PopulateObject(_object, this, XnaFramework.JSONSerialiseInfo.DefaultSettings);
				return true;
			}
			catch (Exception ex)
			{
				MessageIO.ShowError(ex.Message);
			}
			return false;
		}

		public string Upgrade(string _object)
		{
			JObject json = JObject.Parse(_object);

			return JsonConvert.SerializeObject(json, XnaFramework.JSONSerialiseInfo.DefaultSettings);
		}

		public bool Verify(string _object)
		{
			string myObject = this.Serialise();
			return _object == myObject;
		}
	}

	/// <summary>
	/// Records removing one element: Undo inserts Datum back at Index, and Redo removes it again.
	/// </summary>
	[DataContract]
	public class ListRemoveUndoCommand<T> : IUndoRedoCommand
	{
		[DataMember]
		T Datum = default(T);
		[DataMember]
		ResourceLocator Locator = null;
		/// <summary>
		/// Position the element had when it was removed; only Undo and Description use it.
		/// </summary>
		[DataMember]
		int Index;

		public ResourceBase Context { get { return Locator.GetResource(); } }

		SerialiseVersion version = new SerialiseVersion(1, 0);

		public ListRemoveUndoCommand()
		{ 
		}

		public ListRemoveUndoCommand(T _datum, int _index, IChangeable _instance)
		{
			Datum = _datum;
			Locator = new ResourceLocator(_instance, "", true);
			Index = _index;
		}

		public object Undo()
		{
			IChangeable instance = Locator.GetObject() as IChangeable;
			instance.PreUndo();			
			Tuple<object, PropertyInfo> prop = Locator.GetProperty();
			if (null != prop)
			{
				IList<T> data = prop.Item2.GetValue(prop.Item1) as IList<T>;
				// Insert needs Index between 0 and the current Count; the null-conditional call
				// skips the step when the property value is not an IList<T>.
				data?.Insert(Index, Datum);

				IChangeable changed = prop.Item1 as IChangeable;
				if (null != changed)
				{
					// The list is changed in place, so its setter never runs; Throw_Change on the
					// object owning the property reports the change under the property's name
					// instead.
					changed.Throw_Change(Locator.GetPropertyName(), null, true);
				}

			}
			instance.PostUndo();
			return instance;
		}

		public object Redo()
		{
			IChangeable instance = Locator.GetObject() as IChangeable;
			instance.PreRedo();
			Tuple<object, PropertyInfo> prop = Locator.GetProperty();
			if (null != prop)
			{
				IList<T> data = prop.Item2.GetValue(prop.Item1) as IList<T>;
				// Removes by value through IList.Remove, so the first element equal to Datum goes,
				// which is the one at Index only when no equal element comes before it.
				data?.Remove(Datum);

				IChangeable changed = prop.Item1 as IChangeable;
				if (null != changed)
				{
					changed.Throw_Change(Locator.GetPropertyName(), null, true);
				}

			}
			instance.PostRedo();
			return instance;
		}

		public string Description
		{
			get { return "Removed item at index " + Index.ToString() + " from " + Locator.GetAnchorName() + " on " + Locator.GetPropertyName(); }
		}


		public ResourceLocator PropertyLocator { get { return Locator; } }

		[DataMember]
		public string elementType
		{
			get { return typeof(T).Name; }
		}

		[DataMember]
		public string resourceVersion
		{
			get { return this.version.ToString(); }
		}

		public SerialiseVersion loadedVersion
		{
			get;
			set;
		}

		[JsonProperty(Order = -10540), DataMember]
		public string resourceType          // use this instead of the object type
		{
			get { return GetType().Name; }
			set { }
		}

		public string Serialise()
		{
			return JsonConvert.SerializeObject(this, XnaFramework.JSONSerialiseInfo.DefaultSettings);
		}

		public object Deserialise(string _object)
		{
			return JsonConvert.DeserializeObject<ListRemoveUndoCommand<T>>(_object, XnaFramework.JSONSerialiseInfo.DefaultSettings);
		}

		public bool Populate(string _object)
		{
			try
			{
				JsonConvert.PopulateObject(_object, this, XnaFramework.JSONSerialiseInfo.DefaultSettings);
				return true;
			}
			catch (Exception ex)
			{
				MessageIO.ShowError(ex.Message);
			}
			return false;
		}

		public string Upgrade(string _object)
		{
			JObject json = JObject.Parse(_object);

			return JsonConvert.SerializeObject(json, XnaFramework.JSONSerialiseInfo.DefaultSettings);
		}

		public bool Verify(string _object)
		{
			string myObject = this.Serialise();
			return _object == myObject;
		}
	}

	/// <summary>
	/// Records adding one element; Index -1, the constructor default, means the element was
	/// appended at the end.
	/// </summary>
	[DataContract]
	public class ListAddUndoCommand<T> : IUndoRedoCommand
	{
		[DataMember]
		T Datum = default(T);
		[DataMember]
		ResourceLocator Locator = null;
		[DataMember]
		int Index;		

		public ResourceBase Context { get { return Locator.GetResource(); } }

		SerialiseVersion version = new SerialiseVersion(1, 0);

		public ListAddUndoCommand()
		{ 
		}

		public ListAddUndoCommand(T _datum, IChangeable _instance, int _index = -1)
		{
			Datum = _datum;
			Locator = new ResourceLocator(_instance, "", true);
			Index = _index;
		}

		public object Undo()
		{
			IChangeable instance = Locator.GetObject() as IChangeable;
			instance.PreUndo();
			Tuple<object, PropertyInfo> prop = Locator.GetProperty();
			if (null != prop)
			{
				IList<T> data = prop.Item2.GetValue(prop.Item1) as IList<T>;				
				// The same by-value removal as in ListRemoveUndoCommand.Redo, with the same rule
				// for duplicates.
				data?.Remove(Datum);

				IChangeable changed = prop.Item1 as IChangeable;
				if (null != changed)
				{
					changed.Throw_Change(Locator.GetPropertyName(), null, true);
				}

			}
			instance.PostUndo();
			return instance;
		}

		public object Redo()
		{
			IChangeable instance = Locator.GetObject() as IChangeable;
			instance.PreRedo();
			Tuple<object, PropertyInfo> prop = Locator.GetProperty();
			if (null != prop)
			{
                IList<T> data = prop.Item2.GetValue(prop.Item1) as IList<T>;
                // -1 appends with Add; any other value inserts there, e.g. Index 0 puts Datum at
                // the front and shifts the rest up by one.
                if (-1 == Index)
                {
                    if (null != data)
                    {
                        data.Add(Datum);
                    }
                }
                else
                {
                    if (null != data)
                    {
                        data.Insert(Index, Datum);
                    }
                }

                IChangeable changed = prop.Item1 as IChangeable;
                if (null != changed)
                {
                    changed.Throw_Change(Locator.GetPropertyName(), null, true);
                }
            }
			instance.PostRedo();
			return instance;
		}

		public string Description
		{
			// An appended element shows here as index -1.
			get { return "Added item at index " + Index.ToString() + " to "+Locator.GetAnchorName() + " on " + Locator.GetPropertyName(); }
		}


		public ResourceLocator PropertyLocator { get { return Locator; } }

		[DataMember]
		public string elementType
		{
			get { return typeof(T).Name; }
		}

		[DataMember]
		public string resourceVersion
		{
			get { return this.version.ToString(); }
		}

		public SerialiseVersion loadedVersion
		{
			get;
			set;
		}

		[JsonProperty(Order = -10540), DataMember]
		public string resourceType          // use this instead of the object type
		{
			get { return GetType().Name; }
			set { }
		}

		public string Serialise()
		{
			return JsonConvert.SerializeObject(this, XnaFramework.JSONSerialiseInfo.DefaultSettings);
		}

		public object Deserialise(string _object)
		{
			return JsonConvert.DeserializeObject<ListAddUndoCommand<T>>(_object, XnaFramework.JSONSerialiseInfo.DefaultSettings);
		}

		public bool Populate(string _object)
		{
			try
			{
				JsonConvert.PopulateObject(_object, this, XnaFramework.JSONSerialiseInfo.DefaultSettings);
				return true;
			}
			catch (Exception ex)
			{
				MessageIO.ShowError(ex.Message);
			}
			return false;
		}

		public string Upgrade(string _object)
		{
			JObject json = JObject.Parse(_object);

			return JsonConvert.SerializeObject(json, XnaFramework.JSONSerialiseInfo.DefaultSettings);
		}

		public bool Verify(string _object)
		{
			string myObject = this.Serialise();
			return _object == myObject;
		}
	}

	/// <summary>
	/// Records replacing the element at Index; Undo writes From and Redo writes To at that same
	/// position.
	/// </summary>
	[DataContract]
	public class ListSetUndoCommand<T> : IUndoRedoCommand
	{
		[DataMember]
		T From=default(T);
		[DataMember]
		T To = default(T);
		[DataMember]
		int Index;
		[DataMember]
		ResourceLocator Locator = null;

		public ResourceBase Context { get { return Locator.GetResource(); } }

		SerialiseVersion version = new SerialiseVersion(1, 0);

		public ListSetUndoCommand()
		{ 
		}

		public ListSetUndoCommand(T _from, T _to, int _index, IChangeable _instance)
		{
			From = _from;
			To = _to;
			Index = _index;
			Locator = new ResourceLocator(_instance, "", true);
		}

		public object Undo()
		{
			IChangeable instance = Locator.GetObject() as IChangeable;
			instance.PreUndo();
			Tuple<object, PropertyInfo> prop = Locator.GetProperty();

			if (null != prop)
			{
				IList<T> data = prop.Item2.GetValue(prop.Item1) as IList<T>;
				if (null != data)
				{
					// The indexer does not grow the list, so Index must be below Count when this
					// runs.
					data[Index] = From;					
				}
				IChangeable changed = prop.Item1 as IChangeable;
				if (null != changed)
				{
					changed.Throw_Change(Locator.GetPropertyName(), null, true);
				}
			}
			instance.PostUndo();
			return instance;
		}

		public object Redo()
		{
			IChangeable instance = Locator.GetObject() as IChangeable;
			instance.PreRedo();
			Tuple<object, PropertyInfo> prop = Locator.GetProperty();

			if (null != prop)
			{
				IList<T> data = prop.Item2.GetValue(prop.Item1) as IList<T>;
				if (null != data)
				{
					data[Index] = To;
				}
				IChangeable changed = prop.Item1 as IChangeable;
				if (null != changed)
				{
					changed.Throw_Change(Locator.GetPropertyName(), null, true);
				}
			}
			instance.PostRedo();
			return instance;
		}

		public string Description
		{
			get { return "Modified item at index " + Index.ToString() + " on " + Locator.GetAnchorName() + " on " + Locator.GetPropertyName(); }
		}


		public ResourceLocator PropertyLocator { get { return Locator; } }

		[DataMember]
		public string elementType
		{
			get { return typeof(T).Name; }
		}

		[DataMember]
		public string resourceVersion
		{
			get { return this.version.ToString(); }
		}

		public SerialiseVersion loadedVersion
		{
			get;
			set;
		}

		[JsonProperty(Order = -10540), DataMember]
		public string resourceType          // use this instead of the object type
		{
			get { return GetType().Name; }
			set { }
		}

		public string Serialise()
		{
			return JsonConvert.SerializeObject(this, XnaFramework.JSONSerialiseInfo.DefaultSettings);
		}

		public object Deserialise(string _object)
		{
			return JsonConvert.DeserializeObject<ListSetUndoCommand<T>>(_object, XnaFramework.JSONSerialiseInfo.DefaultSettings);
		}

		public bool Populate(string _object)
		{
			try
			{
				JsonConvert.PopulateObject(_object, this, XnaFramework.JSONSerialiseInfo.DefaultSettings);
				return true;
			}
			catch (Exception ex)
			{
				MessageIO.ShowError(ex.Message);
			}
			return false;
		}

		public string Upgrade(string _object)
		{
			JObject json = JObject.Parse(_object);

			return JsonConvert.SerializeObject(json, XnaFramework.JSONSerialiseInfo.DefaultSettings);
		}

		public bool Verify(string _object)
		{
			string myObject = this.Serialise();
			return _object == myObject;
		}
	}

	/// <summary>
	/// Records clearing a list, keeping the list given at construction as the contents to restore.
	/// </summary>
	[DataContract]
	public class ListClearUndoCommand<T> : IUndoRedoCommand
	{
		[DataMember]
		IList<T> Datum = null;
		[DataMember]
		ResourceLocator Locator = null;

		public ResourceBase Context { get { return Locator.GetResource(); } }

		SerialiseVersion version = new SerialiseVersion(1, 0);

		public ListClearUndoCommand()
		{ 
		}

		public ListClearUndoCommand(IList<T> _datum, IChangeable _instance)
		{
			Datum = _datum;
			Locator = new ResourceLocator(_instance, "", true);
		}

		public object Undo()
		{
			IChangeable instance = Locator.GetObject() as IChangeable;
			instance.PreUndo();
			Tuple<object, PropertyInfo> prop = Locator.GetProperty();

			if (null != prop)
			{
				// Installs the saved list itself as the property value, then reports the change
				// through Throw_Change like the other list commands.
				prop.Item2.SetValue(prop.Item1, Datum);

				IChangeable changed = prop.Item1 as IChangeable;
				if (null != changed)
				{
					changed.Throw_Change(Locator.GetPropertyName(), null, true);
				}

			}
			instance.PostUndo();
			return instance;
		}

		public object Redo()
		{
			IChangeable instance = Locator.GetObject() as IChangeable;
			instance.PreRedo();
			Tuple<object, PropertyInfo> prop = Locator.GetProperty();

			if (null != prop)
			{
				IList<T> data = prop.Item2.GetValue(prop.Item1) as IList<T>;
				
				if (null != data)
				{
					// The same copy-before-clear rule as in the dictionary clear: without the
					// copy, a redo after an undo would empty Datum and a later undo would restore
					// an empty list. The copy needs a constructor taking the list, such as
					// List<T>(IEnumerable<T>).
					if (ReferenceEquals(data, Datum))
					{
						Datum = (IList<T>)Activator.CreateInstance(Datum.GetType(), Datum);
					}
					data.Clear();
				}

				IChangeable changed = prop.Item1 as IChangeable;
				if (null != changed)
				{
					changed.Throw_Change(Locator.GetPropertyName(), null, true);
				}
			}
			instance.PostRedo();
			return instance;
		}

		public string Description
		{
			get { return "Cleared " + Locator.GetAnchorName() + " on " + Locator.GetPropertyName(); }
		}


		public ResourceLocator PropertyLocator { get { return Locator; } }

		[DataMember]
		public string elementType
		{
			get { return typeof(T).Name; }
		}

		[DataMember]
		public string resourceVersion
		{
			get { return this.version.ToString(); }
		}

		public SerialiseVersion loadedVersion
		{
			get;
			set;
		}

		[JsonProperty(Order = -10540), DataMember]
		public string resourceType          // use this instead of the object type
		{
			get { return GetType().Name; }
			set { }
		}

		public string Serialise()
		{
			return JsonConvert.SerializeObject(this, XnaFramework.JSONSerialiseInfo.DefaultSettings);
		}

		public object Deserialise(string _object)
		{
			return JsonConvert.DeserializeObject<ListClearUndoCommand<T>>(_object, XnaFramework.JSONSerialiseInfo.DefaultSettings);
		}

		public bool Populate(string _object)
		{
			try
			{
				JsonConvert.PopulateObject(_object, this, XnaFramework.JSONSerialiseInfo.DefaultSettings);
				return true;
			}
			catch (Exception ex)
			{
				MessageIO.ShowError(ex.Message);
			}
			return false;
		}

		public string Upgrade(string _object)
		{
			JObject json = JObject.Parse(_object);

			return JsonConvert.SerializeObject(json, XnaFramework.JSONSerialiseInfo.DefaultSettings);
		}

		public bool Verify(string _object)
		{
			string myObject = this.Serialise();
			return _object == myObject;
		}
	}


	// chains a bunch of operations as one, so they can be undone together
	// through a single entry in the undo stack
	[DataContract]
	public class MultiUndoRedoCommand : IUndoRedoCommand
	{
		/// <summary>
		/// Recorded steps in the order they were applied; Redo replays them front to back.
		/// </summary>
		[DataMember]
		public IList<IUndoRedoCommand> Commands;
		[DataMember]
		public String Desc;

		/// <summary>
		/// Context comes from the first step; an empty list gives null.
		/// </summary>
		public ResourceBase Context { get { return Commands.FirstOrDefault()?.Context; } }

		SerialiseVersion version = new SerialiseVersion(1, 0);

		public MultiUndoRedoCommand()
		{ 
		}

		public MultiUndoRedoCommand(IList<IUndoRedoCommand> _commands, string _undoDescription)
		{
			Commands = _commands;
			Desc = _undoDescription;
		}

		public object Undo()
		{
			// Steps are undone in the reverse of the order they were recorded, so each step sees
			// the state it left behind.
			for (int i = Commands.Count - 1; i >= 0; --i)
			{
				Commands[i].Undo();
			}
			// Returns null, unlike the single-step commands, which return the object they changed.
			return null;
		}

		public object Redo()
		{
			foreach (IUndoRedoCommand cmd in Commands)
			{
				cmd.Redo();
			}
			return null;
		}

		public string Description
		{
			get { return Desc; }
		}


		/// <summary>
		/// No single property backs a group, so no locator is offered.
		/// </summary>
		public ResourceLocator PropertyLocator { get { return null; } }

		[DataMember]
		public string elementType
		{
			// Empty, with a setter that ignores its value, since a group has no element type of
			// its own.
			get { return ""; }
			set { }
		}

		[DataMember]
		public string resourceVersion
		{
			get { return this.version.ToString(); }
		}

		public SerialiseVersion loadedVersion
		{
			get;
			set;
		}

		[JsonProperty(Order = -10540), DataMember]
		public string resourceType          // use this instead of the object type
		{
			get { return GetType().Name; }
			set { }
		}

		public string Serialise()
		{
			return JsonConvert.SerializeObject(this, XnaFramework.JSONSerialiseInfo.DefaultSettings);
		}

		public object Deserialise(string _object)
		{
			return JsonConvert.DeserializeObject<MultiUndoRedoCommand>(_object, XnaFramework.JSONSerialiseInfo.DefaultSettings);
		}

		public bool Populate(string _object)
		{
			try
			{
				JsonConvert.PopulateObject(_object, this, XnaFramework.JSONSerialiseInfo.DefaultSettings);
				return true;
			}
			catch (Exception ex)
			{
				MessageIO.ShowError(ex.Message);
			}
			return false;
		}

		public string Upgrade(string _object)
		{
			JObject json = JObject.Parse(_object);

			return JsonConvert.SerializeObject(json, XnaFramework.JSONSerialiseInfo.DefaultSettings);
		}

		public bool Verify(string _object)
		{
			string myObject = this.Serialise();
			return _object == myObject;
		}
	}

	/// <summary>
	/// Records a change of one named property on an object from From to To.
	/// </summary>
	[DataContract]
	public class PropertyUndoCommand<T> : IPropertyUndoCommand
	{
		[DataMember]
		T From = default(T);
		[DataMember]
		T To = default(T);
		[DataMember]
		ResourceLocator Locator = null;

		public ResourceBase Context { get { return Locator.GetResource(); } }

		SerialiseVersion version = new SerialiseVersion(1, 0);

		/// <summary>
		/// Private, so code outside the class gets instances only through Create or
		/// deserialisation.
		/// </summary>
		private PropertyUndoCommand()
		{
		}

		/// <summary>
		/// Returns null when the locator finds no property, when the property carries
		/// UndoDisableAttribute, or when it lacks a getter or a setter, so callers must check for
		/// null before pushing the command.
		/// </summary>
		public static PropertyUndoCommand<T> Create(T _from, T _to, IChangeable _changeable, string _property)
		{
			ResourceLocator resourceLocator = new ResourceLocator(_changeable, _property, true);
			Tuple<object, PropertyInfo> prop = resourceLocator.GetProperty();
			if (prop != null)
			{
				// we don't use headless undo, we'll only check if disabled on the property:
				if ((!prop.Item2.IsDefined(typeof(UndoDisableAttribute))) && (null != prop.Item2.GetMethod) && (null != prop.Item2.SetMethod))
				{
					return new PropertyUndoCommand<T>(_from, _to, resourceLocator);
				}
			}
			return null;
		}

		private PropertyUndoCommand(T _from, T _to, ResourceLocator _locator)
		{
			From = _from;
			To = _to;
			Locator = _locator;
		}

		public object Undo()
		{
			IChangeable instance = Locator.GetObject() as IChangeable;
			instance.PreUndo();
			Tuple<object, PropertyInfo> prop = Locator.GetProperty();
			if (null != prop)
			{
				// Assigns From through the setter on the located object; unlike the list commands,
				// no Throw_Change call follows.
				prop.Item2.SetValue(instance, From);
			}
			instance.PostUndo();
			return instance;
		}

		public object Redo()
		{
			IChangeable instance = Locator.GetObject() as IChangeable;
			instance.PreRedo();
			Tuple<object, PropertyInfo> prop = Locator.GetProperty();
			if (null != prop)
			{
				prop.Item2.SetValue(instance, To);
			}
			instance.PostRedo();
			return instance;
		}

		public string Description
		{
			get { return "Modified " + Locator.GetPropertyName() + " on " + Locator.GetAnchorName(); }
		}


		public ResourceLocator PropertyLocator { get { return Locator; } }

		/// <summary>
		/// Untyped access to From, and ITo below to To; the setters cast, so assigning a value that
		/// is not a T throws at the cast.
		/// </summary>
		public object IFrom
		{
			get
			{
				return From;
			}
			set
			{
				From = (T)value;
			}
		}

		public object ITo
		{
			get
			{
				return To;
			}
			set
			{
				To = (T)value;
			}
		}

		[DataMember]
		public string elementType
		{
			get
			{
				Type t = typeof(T);
				// Generic types append their argument names, e.g. List<int> gives "List`1,Int32"
				// and Dictionary<string,float> gives "Dictionary`2,String,Single"; arguments
				// nested deeper are not expanded.
				if (t.IsGenericType)
				{
					Type[] args = t.GetGenericArguments();
					string type = "";
					for (int i = 0; i < args.Length; ++i)
					{
						type += ("," + args[i].Name);
					}
					return t.Name + type;
				}
				return t.Name;
			}
		}

		[DataMember]
		public string resourceVersion
		{
			get { return this.version.ToString(); }
		}

		public SerialiseVersion loadedVersion
		{
			get;
			set;
		}

		[JsonProperty(Order = -10540), DataMember]
		public string resourceType          // use this instead of the object type
		{
			get { return this.GetType().Name; }
			set { }
		}

		public string Serialise()
		{
			return JsonConvert.SerializeObject(this, XnaFramework.JSONSerialiseInfo.DefaultSettings);
		}

		public object Deserialise(string _object)
		{
			return JsonConvert.DeserializeObject<PropertyUndoCommand<T>>(_object, XnaFramework.JSONSerialiseInfo.DefaultSettings);
		}

		public bool Populate(string _object)
		{
			try
			{
				JsonConvert.PopulateObject(_object, this, XnaFramework.JSONSerialiseInfo.DefaultSettings);
				return true;
			}
			catch(Exception ex)
			{
				MessageIO.ShowError(ex.Message);
			}
			return false;
		}

		public string Upgrade(string _object)
		{
			JObject json = JObject.Parse(_object);

			return JsonConvert.SerializeObject(json, XnaFramework.JSONSerialiseInfo.DefaultSettings);
		}

		public bool Verify(string _object)
		{
			string myObject = this.Serialise();
			return (_object == myObject);
		}
	}
}
