using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using SolbeTec.Inspector;
using SolbeTec.MVCFormat;

namespace SolbeTec.Resources
{
    /// <summary>
    /// Holds information about a property defined on an object
    /// </summary>
    [DataContract]
    public class GMObjectProperty : ResourceBase
    {
        /// <summary>
        /// varName reads and writes the inherited name directly, so a rename made here bypasses
        /// Rename's checks and only raises a "varName" change for listeners.
        /// </summary>
        public string varName
        {
            get { return name; }
            set
            {
                name = value;
                Throw_Change("varName", null, true);
            }
        }

        //These are saved in the .yyp
        private eObjectPropertyType mVarType;
        /// <summary>
        /// Setting the type also raises "varTypeLabel", because that label is computed from varType
        /// and has no change of its own.
        /// </summary>
        [DataMember] public eObjectPropertyType varType
        {
            get { return GetValue<eObjectPropertyType>(mVarType, "varType"); }
            set
            {
                SetValueAndThrowChange<eObjectPropertyType>(value, ref mVarType, "varType");
                Throw_Change("varTypeLabel", null, true);
            }
        }

        /// <summary>
        /// Returning true lets the rename go ahead; inactive resources and read-only projects skip
        /// the dirty pass but still return true, and an unchanged name returns false.
        /// </summary>
        protected override bool Rename(string _newName)
        {
            if (!IsActive || project?.isReadOnly == true)
            {
                return true;
            }

            // Did we actually change the name
            if (_newName == name)
            {
                return false;
            }

            // Make the references dirty
            foreach (ResourceBase reference in references)
            {
                reference.SetDirty();
            }

            return true;
        }

        //These aren't saved (just pass on the info)
        [InspectableIgnore]
        [UndoDisable]
        public string varTypeLabel
        {
            // The label is a lookup key built from the enum name, so renaming an enum member
            // changes the key the UI looks up.
            get { return "ListBoxEnum_eObjectPropertyType_" + varType.ToString(); }
        }

        //string default
        private string mValue = "0";
        [DataMember]
        public string value
        {
            get { return GetValue<string>(mValue, "value"); }
            set
            {
                SetValueAndThrowChange<string>(value, ref mValue, "value");
            }
        }

        //bool default
        private bool mRangeEnabled;
        [DataMember] public bool rangeEnabled
        {
            get { return GetValue<bool>(mRangeEnabled, "rangeEnabled"); }
            set { SetValueAndThrowChange<bool>(value, ref mRangeEnabled, "rangeEnabled"); }
        }

        //float default
        private float mRangeMin;
        [DataMember] public float rangeMin
        {
            get { return GetValue<float>(mRangeMin, "rangeMin"); }
            set { SetValueAndThrowChange<float>(value, ref mRangeMin, "rangeMin"); }
        }

        //float default
        private float mRangeMax = 10;
        [DataMember] public float rangeMax
        {
            get { return GetValue<float>(mRangeMax, "rangeMax"); }
            set { SetValueAndThrowChange<float>(value, ref mRangeMax, "rangeMax"); }
        }

        //List<string> default (all dropdown items)
        private ResourceList<string> mListItems = new ResourceList<string>();
        [DataMember] public ResourceList<string> listItems
        {
            get { return GetValue<ResourceList<string>>(mListItems, "listItems"); }
            // List setters always raise a change, even when the same list instance is assigned
            // again.
            set { SetValueAndAlwaysThrowChange<ResourceList<string>>(value, ref mListItems, "listItems"); }
        }

        //bool (whether dropdown is multiple select capable)
        private bool mMultiselect;
        [DataMember] public bool multiselect
        {
            get { return GetValue<bool>(mMultiselect, "multiselect"); }
            set { SetValueAndThrowChange<bool>(value, ref mMultiselect, "multiselect"); }
        }

        //List<string> default (filter parameters for choosing assets)
        private ResourceList<string> mFilters = new ResourceList<string>();
        [DataMember]
        public ResourceList<string> filters
        {
            get { return GetValue<ResourceList<string>>(mFilters, "filters"); }
            set { SetValueAndAlwaysThrowChange<ResourceList<string>>(value, ref mFilters, "filters"); }
        }

        public override string GetPath(string _name = null)
        {
            return string.Empty;
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);
        }
        /// <summary>
        /// The lists report edits through their Owner, so it must point at this property after
        /// construction or loading.
        /// </summary>
        protected override void SetIChangeableOwners()
        {
            if (listItems != null)
            {
                this.listItems.Owner = this;
            }
            if (filters != null)
            {
                this.filters.Owner = this;
            }
        }

        /// <summary>
        /// Copies every public [DataMember] property that has a setter from _from, so a new data
        /// member is copied only if it is public and settable.
        /// </summary>
        internal void AssignDataMembersFrom(GMObjectProperty _from)
        {
            foreach (System.Reflection.PropertyInfo prop in GetType().GetProperties())  // only public properties can be called using PropertyInfo - fortunately all our data members are public
            {
                if (!prop.IsDefined(typeof(DataMemberAttribute), false))                // only bother with properties which are part of the YYP
                {
                    continue;
                }

                try
                {
                    string dataMemberName = prop.Name;

                    // The list properties both have setters, so each is given a new list holding
                    // the source's items, owned by this property.
                    if (prop.GetSetMethod() != null)                                    // for collections there likely won't be a setter but that's OK - the elements will be copied across in the for loop
                    {
                        // A failing getter or setter is swallowed, so one bad member does not stop
                        // the rest from being copied.
                        object copied = prop.GetValue(_from);
                        if (copied is ResourceList<string> sourceList)
                            copied = new ResourceList<string>(sourceList) { Owner = this };
                        prop.SetValue(this, copied);
                    }
                }
                catch (Exception e)
                {
                }
            }
        }
    }
}
