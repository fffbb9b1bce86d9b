/*
 * Links a property definition to an override value held by an object or a room instance. The
 * propertyId setter deletes the override when it is set to null while active, then moves the
 * change listener from the old property to the new one. ParentPropertyChanged relays the parent's
 * changes, and Delete detaches that listener before base deletion.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;
using SolbeTec.Inspector;
using System.Runtime.Serialization;

namespace SolbeTec.Resources
{
    /// <summary>
    /// Holds information about what overriden properties there are on an object
    /// </summary>
    [DataContract]
    public class GMOverriddenProperty : ResourceBase
    {
       //Pointer back to the actual Data Type of all Variables
        private GMObjectProperty mProperty;
        [DataMember, InspectableIgnore]
        [JsonConverter(typeof(ResourceLinkConverter))][GMSCLibrary23.GMSCSymbolicLink(typeof(SolbeTec.Resources.FastSerialisation.ResourceSymbolicLink))]
        public GMObjectProperty propertyId
        {
            get { return GetValue<GMObjectProperty>(mProperty, "propertyId"); }
            set {
                // This runs before the reference is updated, so assigning null to an active
                // override first removes it from its owner's list and deletes it.
                DeleteOnNullId(value);
                // The old reference is captured so the listener can be moved from it to the new
                // one.
                GMObjectProperty old = mProperty;
                UpdateResourceReference<GMObjectProperty>(value, ref mProperty, "propertyId");
                SetReferencedResourceListener(old, mProperty, ParentPropertyChanged);
            }
        }

        private void DeleteOnNullId(GMObjectProperty _property)
        {
            if (State == ResourceState.Active && _property == null)
            {
                // Only a GMObject owner, or failing that a GMRInstance owner, is handled; with any
                // other owner nothing is removed or deleted.
                GMObject go = Owner as GMObject;
                if (go != null)
                {
                    go.overriddenProperties?.Remove(this);
                    Delete();
                }
                else
                {
                    GMRInstance instance = Owner as GMRInstance;
                    if (instance != null)
                    {
                        instance.properties?.Remove(this);
                        Delete();
                    }
                }
            }
        }
        
        //Pointer back to the object we are overriding this variable in
        private GMObject mObject;
        [DataMember, InspectableIgnore]
        [JsonConverter(typeof(ResourceLinkConverter))][GMSCLibrary23.GMSCSymbolicLink(typeof(SolbeTec.Resources.FastSerialisation.ResourceSymbolicLink))]
        public GMObject objectId
        {
            get { return GetValue<GMObject>(mObject, "objectId"); }
            set { UpdateResourceReference<GMObject>(value, ref mObject, "objectId"); }
        }
        
        //The new overriden value to use
        private string m_value;
        [DataMember]
        public string value { 
            get {
                // When no override value is stored, the parent property's current value is
                // returned instead.
                return m_value != null ? GetValue<string>(m_value, "value") : propertyId.value;
            } 
            set {
                SetValueAndThrowChange<string>(value, ref m_value, "value");
            } 
        }
        
        public string varName
        {
            get { return propertyId?.varName; }
        }
        
        public string varTypeLabel
        {
            get { return propertyId?.varTypeLabel; }
        }

        private void ParentPropertyChanged(object _sender, string _property)
        {
            if (_property == "value")
            {
                Throw_Change("value", null, true);
            }

            if (_property == "varTypeLabel")
            {
                Throw_Change("varTypeLabel", null, true);
            }

            if (_property == "varName")
            {
                Throw_Change("varName", null, true);
            }
            // Every parent change is also re-raised with a 'GMObjectProperty.' prefix. For
            // example, a 'value' change produces both 'value' and 'GMObjectProperty.value'.
            Throw_Change("GMObjectProperty." + _property, null, true);
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);

            // Passing null as the old resource means the listener is only attached to the current
            // propertyId.
            SetReferencedResourceListener(null, propertyId, ParentPropertyChanged);

            RemoveBadReferences();
        }

        public override string GetPath(string _name = null)
        {
            return string.Empty;
        }

        public GMOverriddenProperty() {}

        public override void Delete()
        {
            GMObjectProperty parent = mProperty;
            if (parent != null)
            {
                parent.StopWatchingForChange(ParentPropertyChanged);        // must stop watching property otherwise parent still has a reference when they have been deleted, causing havoc when parent is finally removed
            }
            base.Delete();
        }

        /// <summary>
        /// parent and objectId are set before propertyId, whose setter can delete the override when
        /// given null.
        /// </summary>
        public GMOverriddenProperty(GMObjectProperty _parentProperty, GMObject _object, ResourceBase _parent)
        {
            parent = _parent;
            objectId = _object;
            propertyId = _parentProperty;
        }
    }
}
