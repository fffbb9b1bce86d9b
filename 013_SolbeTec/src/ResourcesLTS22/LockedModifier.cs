/*
 * Modifier holding no state: fixed name, description and icon strings, saved as JSON that contains
 * only its version and type name, via Newtonsoft with the shared default settings.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace SolbeTec.ResourcesLTS22
{
    [DataContract]
    public class LockedModifier : IModifier, IJSONSerialise, ISerialise
    {
        #region Resource Rep Info

        public string LocalisedName
        {
            // Fixed key strings shared by all instances; nothing here looks them up.
            get { return "Tag_Locked_Name"; }
        }
        public string LocalisedDescription
        {
            get { return "Tag_Locked_Description"; }
        }
        public string Icon
        {
            get { return "Buttons/icon_lock.png"; }
        }

        #endregion

        #region IModifier Members
        public bool Vectorized
        {
            get { return false; }
        }

        public IModifier DeepClone()
        {
            // Since no field carries state beyond the fixed version, a new instance is an exact
            // copy; loadedVersion is left unset.
            return new LockedModifier();
        }
        #endregion

        #region ISerialisable Members

        SerialiseVersion version = new SerialiseVersion(1, 0);

        [DataMember]
        public string resourceVersion
        {
            get
            {
                // Written as version 1.0 through [DataMember]; loadedVersion has none and is never
                // saved.
                return version.ToString();
            }
        }

        public SerialiseVersion loadedVersion
        {
            get;
            set;
        }

        [DataMember]
        public string resourceType
        {
            get
            {
                return this.GetType().Name;
            }
        } //For indentification purposes

        #endregion

        #region IJSONSerialise Members

        public string Serialise()
        {
            //Serialise using Newtonsoft
            var settings = JSONSerialiseInfo.DefaultSettings;
            return JsonConvert.SerializeObject(this, settings);
        }

        public object Deserialise(string _object)
        {
            var settings = JSONSerialiseInfo.DefaultSettings;
            // Generic call, so the result is a new LockedModifier; Populate is the call that
            // writes into this instance.
            return JsonConvert.DeserializeObject<LockedModifier>(_object, settings);
        }

        public bool Populate(string _object)
        {
            //Deserialise using Newtonsoft
            var settings = JSONSerialiseInfo.DefaultSettings;
            try
            {
                // Any exception is shown through MessageIO and turned into false; earlier
                // properties may remain set.
                JsonConvert.PopulateObject(_object, this, settings);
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
            //Using newtonsoft, attempt to load array into a bunch of JNodes
            JObject _jobjList = JObject.Parse(_object);
            // Only normalises the text by parsing and reserialising; fields keep their names, and
            // bad JSON throws from Parse.
            return JsonConvert.SerializeObject(_jobjList, JSONSerialiseInfo.DefaultSettings);
        }

        /// <summary>
        /// Compares the texts exactly, so the same data in another layout or property order fails.
        /// </summary>
        public bool Verify(string _object)
        {
            string copy = Serialise();                    // this object as a string

            //Compare the string version of the object with the actual, loaded string to see if we've lost or gained anything
            if (_object == copy) return true;

            return false;
        }
        #endregion
    }
}
