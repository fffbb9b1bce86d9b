using System;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace SolbeTec.Resources
{
	/// <summary>
	/// The IUndoCommand class used by IUndoRedo
	/// </summary>
	[DataContract]
	public class DictionaryAddUndoCommand<T,U> : IUndoRedoCommand, IJSONSerialiseGeneric
	{
		public ResourceBase Context
		{
			get { return Locator.GetResource(); }
	    }

        /// <summary>
        /// Default constructor, used when deserialising
        /// </summary>
        public DictionaryAddUndoCommand()
		{
		}

		/// <summary>
		/// Overridden constructor, used when serialising
		/// </summary>
		public DictionaryAddUndoCommand(T _key, U _value, IChangeable _instance)
		{
			Key = _key;
			Value = _value;
			// An empty property name is passed to the locator; the dictionary property is found
			// later through Locator.GetProperty.
			Locator = new ResourceLocator(_instance, "", true);
		}

		#region ** Overloaded
		/// <summary>
		/// Return the undo information 
		/// </summary>
		/// <returns></returns>
		public object Undo()
		{
			// allow setting code to be run before and after
			var redo = Locator.GetObject() as IChangeable;
			// PreUndo runs before the edit and PostUndo after, so owners can suspend and resume
			// their change handling around it.
			redo.PreUndo();

			// pull out the final information
			var info = Locator.GetProperty();

			// apply it
			if (info != null)
			{
				// The dictionary is edited in place and then written back through the property
				// setter, so setter side effects run on undo as well.
				var dict = info.Item2.GetValue(info.Item1) as IDictionary<T, U>;
				if (dict != null)
					dict.Remove(Key);
				info.Item2.SetValue(info.Item1, dict);
			}
            
			// allow setting code to be run before and after
			redo.PostUndo();

			// Inform the calling code that this is an IChangeable to update
			return redo;
		}

		/// <summary>
		/// Return the undo information 
		/// </summary>
		/// <returns></returns>
		public object Redo()
		{
			// allow setting code to be run before and after
			var redo = Locator.GetObject() as IChangeable;
			redo.PreRedo();

			// pull out the final information
			var info = Locator.GetProperty();

			// apply it
			if (info != null)
			{
				// Redo reads the property from the located object rather than info.Item1, unlike
				// Undo.
				var dict = info.Item2.GetValue(redo) as IDictionary<T, U>;
				if (dict != null)
					dict[Key] = Value;
				info.Item2.SetValue(info.Item1, dict);
			}

			// allow setting code to be run before and after
			redo.PostRedo();

			// Inform the calling code what to update
			return redo;
		}
		#endregion

		#region Info
		/// <summary>
		/// Accessor for the name of the property last modified
		/// </summary>
		public String Description
		{
			get { return "Added Key " + Key + " with Value " + Value + " to " + Locator.GetAnchorName() + " on " + Locator.GetPropertyName(); }
		}

		/// <summary>
		/// Locate the property that was modified
		/// </summary>
		public ResourceLocator PropertyLocator
		{
			get { return Locator; }
		}

		#endregion
		#region ** JSON Serialisation

		/// <summary>
		/// serialisation data
		/// </summary>
		[DataMember]
		public string resourceType
        {
			get{ return this.GetType().Name;}
            set { }
		}

        /// <summary>
        /// Serialise Empty string
        /// </summary>
        [DataMember]
        public string TypeTag
        {
            get { return ""; }
        }

        [DataMember]
        public string elementType
        {
            get { return typeof(T).Name + "," + typeof(U).Name; }
        }

        public bool ShouldSerializeTypeTag()
        {
            return !JSONSerialiseInfo.Downgrade;
        }

        [DataMember]
        public string resourceVersion
        {
            // Writes "2.0" normally; in downgrade mode it writes the stored version, 1.0.
            get { return JSONSerialiseInfo.Downgrade ? version.ToString() : "2.0"; }
            set { }
        }

        private SerialiseVersion version = new SerialiseVersion(1, 0);
        public SerialiseVersion loadedVersion { get; set; }

        public string Serialise()
        {
            return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
        }

        public object Deserialise(string _object)
        {
            // Deserialise returns a DisableModifier, not this command type; Populate is the path
            // that fills this instance.
            return JsonConvert.DeserializeObject<DictionaryAddUndoCommand<T, U>>(_object, JSONSerialiseInfo.DefaultSettings);
        }

        public bool Populate(string _object)
        {
            try
            {
                // A parse failure is shown to the user and reported as false rather than thrown.
                JsonConvert.PopulateObject(_object, this, JSONSerialiseInfo.DefaultSettings);
                return true;

            }
            catch (Exception e)
            {
                MessageIO.ShowError(e.Message);
                return false;
            }
        }

        public string Upgrade(string _object)
        {
            // Re-serialises the parsed JSON with the current settings, making no structural
            // change.
            return JsonConvert.SerializeObject(JObject.Parse(_object), JSONSerialiseInfo.DefaultSettings);
        }

        public bool Verify(string _object)
        {
            // Verification is an exact string comparison, so differences in formatting or member
            // order count as a mismatch.
            var ser = this.Serialise();
            return _object == ser;
        }
        #endregion

        #region Internals
		[DataMember] private T Key;
		[DataMember] private U Value;
		[DataMember] private ResourceLocator Locator;
		#endregion
	}

	/// <summary>
	/// The IUndoCommand class used by IUndoRedo
	/// </summary>
	[DataContract]
	public class DictionaryRemoveUndoCommand<T, U> : IUndoRedoCommand, IJSONSerialiseGeneric
	{
		public ResourceBase Context
		{
			get { return Locator.GetResource(); }
	    }

        /// <summary>
        /// Default constructor, used when deserialising
        /// </summary>
        public DictionaryRemoveUndoCommand()
		{
		}

		/// <summary>
		/// Overridden constructor, used when serialising
		/// </summary>
		public DictionaryRemoveUndoCommand(T _key, U _value, IChangeable _instance)
		{
			Key = _key;
			Value = _value;
			Locator = new ResourceLocator(_instance, "", true);
		}

		#region ** Overloaded
		/// <summary>
		/// Return the undo information 
		/// </summary>
		/// <returns></returns>
		public object Undo()
		{
			// allow setting code to be run before and after
			var redo = Locator.GetObject() as IChangeable;
			// Undoing a removal puts back the removed value under its key, replacing any value
			// added since then.
			redo.PreUndo();

			// pull out the final information
			var info = Locator.GetProperty();

			// apply it
			if (info != null)
			{
				var dict = info.Item2.GetValue(info.Item1) as IDictionary<T, U>;
				if (dict != null)
					dict[Key] = Value;
				info.Item2.SetValue(info.Item1, dict);
			}

			// allow setting code to be run before and after
			redo.PostUndo();

			// Inform the calling code that this is an IChangeable to update
			return redo;
		}

		/// <summary>
		/// Return the undo information 
		/// </summary>
		/// <returns></returns>
		public object Redo()
		{
			// allow setting code to be run before and after
			var redo = Locator.GetObject() as IChangeable;
			redo.PreRedo();

			// pull out the final information
			var info = Locator.GetProperty();

			// apply it
			if (info != null)
			{
				var dict = info.Item2.GetValue(info.Item1) as IDictionary<T, U>;
				if (dict != null)
					dict.Remove(Key);
				info.Item2.SetValue(info.Item1, dict);
			}

			// allow setting code to be run before and after
			redo.PostRedo();

			// Inform the calling code what to update
			return redo;
		}
		#endregion

		#region Info
		/// <summary>
		/// Accessor for the name of the property last modified
		/// </summary>
		public String Description
		{
			get { return "Removed Key " + Key + " with Value " + Value + " from " + Locator.GetAnchorName() + " on " + Locator.GetPropertyName(); }
		}

		/// <summary>
		/// Locate the property that was modified
		/// </summary>
		public ResourceLocator PropertyLocator
		{
			get { return Locator; }
		}

		#endregion
		#region ** JSON Serialisation

        /// <summary>
        /// Serialisation
        /// </summary>
        [DataMember]
		public string elementType
		{
			get { return typeof(T).Name + "," + typeof(U).Name; }
		}

		/// <summary>
		/// serialisation data
		/// </summary>
		[DataMember]
		public string resourceVersion
		{
			get { return JSONSerialiseInfo.Downgrade ? version.ToString() : "2.0"; }
			set { }
		}

		private SerialiseVersion version = new SerialiseVersion(1, 0);
        public SerialiseVersion loadedVersion { get; set; }

        /// <summary>
        /// serialisation data
        /// </summary>
        [DataMember]
		public string resourceType
		{
			get { return this.GetType().Name; }
			set { }
		}

        /// <summary>
        /// Serialise Empty string
        /// </summary>
        [DataMember]
        public string TypeTag
        {
            get { return ""; }
        }


        public bool ShouldSerializeTypeTag()
        {
            return !JSONSerialiseInfo.Downgrade;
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
                JsonConvert.PopulateObject(_object, this, JSONSerialiseInfo.DefaultSettings);
                return true;

            }
            catch (Exception e)
            {
                MessageIO.ShowError(e.Message);
                return false;
            }
        }

        public string Upgrade(string _object)
        {
            return JsonConvert.SerializeObject(JObject.Parse(_object), JSONSerialiseInfo.DefaultSettings);
        }

        public bool Verify(string _object)
        {
            var ser = this.Serialise();
            return _object == ser;
        }
        #endregion

        #region Internals
		[DataMember] private T Key;
		[DataMember] private U Value;
		[DataMember] private ResourceLocator Locator;
		#endregion
	}
}
