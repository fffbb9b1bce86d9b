/*
 * Records the property values one configuration overrides on one model, keyed by member name in an
 * ExpandoObject, and turns them to and from the project's saved text. List-valued members start as
 * full lists; GetListChanges turns each into an IListChanges<T> holding additions by index,
 * deletions by index, a checksum of the base list and, only when the order changed, the full id
 * ordering. RestoreListChanges and RestoreListOrder rebuild a full list from those changes. Merge
 * and EnumerateAllListChanges push configs onto the target model between StashConfigs and
 * RestoreConfigStash so they can read a list as it stood before this delta. Deserialization walks
 * parsed JSON by reflection over OriginalType, creating a child ConfigDelta for each model-typed
 * member and returning the pairs for SetConfigDelta.
 */
using System;

using System.Dynamic;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;

using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.FileAPI;

using SolbeTec.MVCFormat;

namespace SolbeTec.MVC
{
    /// <summary>
    /// A ConfigDelta class contains the properties that are not inherited from the default game properties.
    /// These deltas are serialized and saved out when the project is saved and processed on load.
    /// </summary>
    public class ConfigDelta
    {
        // ---Json File Format---------------------
        // [VersionMajor].[VersionMinor].[VersionRevision]
        // [ModelGUID]|{[ConfigurationDeltaData]}

        // Delta File Version
        // MAJOR - Backwards incompatible file format change
        // MINOR - Backwards compatible file format change
        // REVISION - Irrelevant
        const int VersionMajor = 1;
        /// <summary>
        /// SerializeBaseResource writes these as a dotted header such as 1.0.0; the static
        /// Deserialize only checks whether that header has more than one dot-separated part, which
        /// picks the hierarchical reader over the archaic one.
        /// </summary>
        const int VersionMinor = 0;
        const int VersionRevision = 0;

        /// <summary>
        /// Saved data is split on this character first, giving the header, the owner id and one
        /// id-to-JSON entry per model; each entry is then split on KeyValueSeparator, and any later
        /// KeyValueSeparator pieces are joined back into the JSON.
        /// </summary>
        const char MetaDataSeparator = '←';
        const char KeyValueSeparator = '|';

        /// <summary>
        /// Name of the configuration this delta belongs to; Merge and EnumerateAllListChanges look
        /// it up in the config tree, and every child delta made during deserialization inherits it.
        /// </summary>
        public string ConfigName;

        /// <summary>
        /// Always an ExpandoObject, read through IDictionary&lt;string, dynamic&gt;; holds only the
        /// members this config overrides, as plain values, full lists, IListChanges&lt;T&gt;
        /// instances, dictionaries or ModelBase references.
        /// </summary>
        public dynamic DeltaProps;

        /// <summary>
        /// The type whose public and non-public properties and fields are matched by name while
        /// deserializing; the one-argument constructor leaves it null, and RetrieveMVCModel may
        /// replace it with the concrete type named in the data.
        /// </summary>
        public Type OriginalType;

        /// <summary>
        /// When true, HasDeltaChanges reports false even though the stored properties remain; the
        /// copy constructor carries the flag over.
        /// </summary>
        public bool Disabled;

        /// <summary>
        /// Gives the identity used to compare list elements: a ModelBase yields its id and any
        /// other element is unboxed as a Guid, so the lists handled here must hold either models or
        /// Guids; any other element type throws InvalidCastException, and a null element throws at
        /// GetType.
        /// </summary>
        private Guid guid(Object _o)
        {
            if (!typeof(ModelBase).IsAssignableFrom(_o.GetType()))
            {
                return (Guid)_o;
            }
            else
            {
                return (_o as ModelBase).id;
            }
        }

        #region Constructors

        /// <summary>
        /// Used when the member types are known, which deserialization needs because every member
        /// lookup goes through OriginalType.
        /// </summary>
        internal ConfigDelta(string _configName, Type _originalType)
        {
            Disabled = false;
            ConfigName = _configName;
            DeltaProps = new System.Dynamic.ExpandoObject();
            OriginalType = _originalType;
        }

        /// <summary>
        /// Leaves OriginalType null, so this delta can store and serialize values but cannot
        /// deserialize until the type is set.
        /// </summary>
        internal ConfigDelta(string _configName)
        {
            Disabled = false;
            ConfigName = _configName;
            DeltaProps = new System.Dynamic.ExpandoObject();
        }

        /// <summary>
        /// Builds a fresh ExpandoObject and copies each entry through SetProperty, so the two
        /// deltas have separate dictionaries while reference values such as lists, IListChanges
        /// instances and models stay shared between them.
        /// </summary>
        internal ConfigDelta(ConfigDelta _copy)
        {
            Disabled = _copy.Disabled;
            ConfigName = _copy.ConfigName;
            OriginalType = _copy.OriginalType;

            DeltaProps = new System.Dynamic.ExpandoObject();

            // Copy all existing properties to the new delta

            foreach (KeyValuePair<string, dynamic> prop in _copy.AsDictionary())
            {
                SetProperty(prop.Key, prop.Value);
            }
        }

        /// <summary>
        /// For every property holding an IListChanges of model elements, calls Delete on each model
        /// in its Additions, the models this delta itself inserted;
        /// RestoreAdditionalMVCObjectReferences reverses this for the same models.
        /// </summary>
        internal void ReleaseAdditionalMVCObjectReferences()
        {
            foreach (KeyValuePair<string, dynamic> prop in this.AsDictionary())
            {
                var val = prop.Value;
                // The exact generic definition is compared, which matches because GetListChanges
                // and DeserializeListChanges both build their instances from IListChanges<>
                // through GetIListChangesType.
                if (null != val &&
                    val.GetType().IsGenericType &&
                    val.GetType().GetGenericTypeDefinition() == typeof(IListChanges<>))
                {
                    // Lists of non-model elements are skipped because there is nothing to delete
                    // for plain values such as Guids.
                    Type listType = val.GetType().GetGenericArguments()[0];
                    if (typeof(ModelBase).IsAssignableFrom(listType))
                    {
                        var flags = BindingFlags.Instance | BindingFlags.Public;
                        // Additions is read by reflection because the element type is only known
                        // at run time; its keys are target indices and its values the added
                        // models.
                        IDictionary additions = val.GetType().GetProperty("Additions", flags).GetValue(val) as IDictionary;
                        foreach (DictionaryEntry entry in additions)
                        {
                            (entry.Value as ModelBase).Delete();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of ReleaseAdditionalMVCObjectReferences: the same additions are found the same
        /// way and each model gets Restore(null) instead of Delete.
        /// </summary>
        internal void RestoreAdditionalMVCObjectReferences()
        {
            foreach (KeyValuePair<string, dynamic> prop in this.AsDictionary())
            {
                var val = prop.Value;
                if (null != val &&
                    val.GetType().IsGenericType &&
                    val.GetType().GetGenericTypeDefinition() == typeof(IListChanges<>))
                {
                    Type listType = val.GetType().GetGenericArguments()[0];
                    if (typeof(ModelBase).IsAssignableFrom(listType))
                    {
                        var flags = BindingFlags.Instance | BindingFlags.Public;
                        IDictionary additions = val.GetType().GetProperty("Additions", flags).GetValue(val) as IDictionary;
                        foreach (DictionaryEntry entry in additions)
                        {
                            (entry.Value as ModelBase).Restore(null);
                        }
                    }
                }
            }
        }

        #endregion

        #region Property Access

        /// <summary>
        /// Adds the key or overwrites it; a null value still creates the key, so a null override
        /// counts in HasDeltaChanges and is serialized as null.
        /// </summary>
        public void SetProperty<T>(string _propertyName, T _value)
        {
            IDictionary<string, dynamic> props = DeltaProps as IDictionary<string, dynamic>;
            if (props.ContainsKey(_propertyName))
            {
                props[_propertyName] = _value;
            }
            else
            {
                props.Add(_propertyName, _value);
            }
        }

        /// <summary>
        /// A missing key gives default(T), so for reference types a missing property and a stored
        /// null look the same; a stored value of another type makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public T GetProperty<T>(string _propertyName)
        {
            IDictionary<string, dynamic> props = DeltaProps as IDictionary<string, dynamic>;
            if (props.ContainsKey(_propertyName))
            {
                return (T)props[_propertyName];
            }

            return default(T);
        }

        /// <summary>
        /// Counts keys, not meaningful values, so a delta holding only null overrides still reports
        /// changes unless Disabled is set.
        /// </summary>
        public bool HasDeltaChanges()
        {
            if ( Disabled )
            {
                return false;
            }

            return (DeltaProps as IDictionary<string, dynamic>).Count > 0;
        }

        /// <summary>
        /// Returns a new list, so callers such as Merge can hold it while this delta's dictionary
        /// is changed.
        /// </summary>
        public List<string> GetPropertiesChanged()
        {
            List<string> changedProperties = new List<string>();
            foreach (KeyValuePair<string, dynamic> prop in DeltaProps as IDictionary<string, dynamic>)
            {
                changedProperties.Add(prop.Key);
            }

            return changedProperties;
        }

        public IReadOnlyList<string> ActiveProperties()
        {
            // Returns a copy of the keys, so it does not follow later SetProperty or ClearDelta
            // calls.
            return new List<string>((DeltaProps as IDictionary<string, dynamic>).Keys);
        }

        public IReadOnlyDictionary<string,dynamic> AsDictionary()
        {
            // A shallow snapshot: EnumerateAllListChanges loops over it while EnumerateListChanges
            // replaces values through SetProperty, which on the live ExpandoObject would make the
            // enumeration throw InvalidOperationException.
            return new Dictionary<string, dynamic>(DeltaProps as IDictionary<string, dynamic>);
        }

        #endregion

        #region Merging

        /// <summary>
        /// Takes every property only the source has, by reference; for a property both have, only
        /// an IListChanges value of ours is recomputed, against the list as it stood before the
        /// source config, and any other value of ours is kept. _targetModel supplies the lists, and
        /// its config stack is stashed and restored around the reads.
        /// </summary>
        public bool Merge(ConfigDelta _mergeSource, ModelBase _targetModel)
        {
            bool valuesMerged = false;

            // Get this delta's changed properties
            List<string> propertiesChanged = this.GetPropertiesChanged();

            // Check which properties of the source delta we have changed 
            foreach (string propName in _mergeSource.GetPropertiesChanged())
            {
                // We don't have this property set on our delta so bring it in
                if (!propertiesChanged.Contains(propName))
                {
                    // Get the value from the source delta
                    dynamic mergeValue;
                    // TryGetValue guards against a key reported by GetPropertiesChanged but no
                    // longer present in the source.
                    if (((IDictionary<string, dynamic>)_mergeSource.DeltaProps).TryGetValue(propName, out mergeValue))
                    {
                        // Apply the properties value to our delta
                        ((IDictionary<string, dynamic>)DeltaProps).Add(propName, mergeValue);
                    }

                    valuesMerged = true;
                }
                // We have this property set on both, need to work out what to do
                else
                {
                    // Current value in our delta
                    dynamic ourValue = AsDictionary()[propName];

                    if (ourValue.GetType().IsGenericType)
                    {
                        // IListChanges<T>
                        if (ourValue.GetType().GetGenericTypeDefinition().Equals(typeof(IListChanges<>)))
                        {
                            // Get the original full list
                            PropertyInfo propInfo = _targetModel.GetType().GetProperty(propName);

                            IList originalList = null;

                            IList configList = null;

                            // The pushes below change what the model's properties return, so the
                            // current stack is stashed here and RestoreConfigStash at the end puts
                            // it back before the list changes are computed.
                            _targetModel.StashConfigs();

                            // Reversed, then read from index 1 up to Count-2: for a reversed
                            // hierarchy [A, B, C, D] the loop pushes B and then C, reading the
                            // list after each, so originalList is the list with C applied; with
                            // two or fewer entries nothing is pushed and the stashed base list is
                            // used.
                            List<string> configHierarchy = ConfigTree.GetConfigStack(_mergeSource.ConfigName).Reverse().ToList();

                            // Evaluate the ascendancy of this configs delta over the base resource
                            originalList = propInfo.GetValue(_targetModel) as IList;
                            for (int i = 1; i < (configHierarchy.Count - 1); ++i)
                            {
                                _targetModel.PushConfig(configHierarchy[i], false);
                                originalList = propInfo.GetValue(_targetModel) as IList;
                            }

                            // We now have the list for the config stored in the delta we are merging

                            // Push config that contains entry we are merging from

                            _targetModel.PushConfig(_mergeSource.ConfigName, true);
                            // Pushing the source config and then ours with the true flag gives
                            // configList, the list with both deltas applied, which is diffed
                            // against originalList below.
                            _targetModel.PushConfig(ConfigName, true);

                            // Get the version of the list with all deltas
                            configList = propInfo.GetValue(_targetModel) as IList;

                            _targetModel.RestoreConfigStash(false);

                            // The new changes record every addition, deletion and reorder of both
                            // deltas relative to originalList, replacing the IListChanges this
                            // delta held.
                            dynamic mergedChanges = GetListChanges(originalList, configList);

                            // Set the merged changes
                            this.SetProperty(propName, mergedChanges);
                        }

                        // Reached for any generic value of ours, whether or not the IListChanges
                        // branch ran.
                        valuesMerged = true;
                    }
                }
            }

            return valuesMerged;
        }

        // For each of our change entries, get the list at the stage the delta was applied and store the updated changes
        // This is used to store changes in delta entries added downstream to resources.
        internal void EnumerateAllListChanges(Guid _model)
        {
            // Find the model
            ModelBase targetModel = IDE.ms_ModelManager.FindObject<ModelBase>(_model);
            // With no model found nothing is enumerated and every list property keeps its plain
            // list form.
            if ( targetModel == null )
            {
                return;
            }

            // Loop from top of stack to our config
            // push any other wrapper configs we find
            List<string> inheritedWrapperNames = new List<string>();
            {
                // Walks the model's ConfigStack from its end towards our config, collecting
                // inherited wrapper names on the way and stopping at our own entry, which is
                // itself collected if it is a wrapper; for reversed entries [W1, X, W2, Ours] the
                // names are [W1, W2].
                foreach (var delta in targetModel.ConfigStack.Reverse())
                {
                    if (ConfigTree.IsInheritedWrapper(delta.ConfigName))
                    {
                        inheritedWrapperNames.Add(delta.ConfigName);
                    }
                    if (delta.ConfigName.Equals(ConfigName))
                    {
                        break;
                    }
                }
            }

            // Set the model in the state before this delta is applied
            targetModel.StashConfigs();

            // Push the configurations in the current configuration stack and any that were already on the model
            {
                // After reversal index 0 is the base config, which is dropped because the stash
                // already leaves the model at its base state.
                List<String> configHierarchy = ConfigTree.GetConfigStack(ConfigName).Reverse().ToList();
                // Remove the base config
                configHierarchy.RemoveAt(0);
                // Any inherited wrappers that had already been added need to come first
                inheritedWrapperNames.Reverse();
                // The names are reversed and each inserted at index 0, which keeps their collected
                // order: [W1, W2] becomes [W2, W1], inserting W2 gives [W2, ...], then W1 gives
                // [W1, W2, ...].
                foreach (string name in inheritedWrapperNames)
                {
                    configHierarchy.Insert(0, name);
                }

                // -1 since we don't want to enquire the list for our config
                for (int i = 0; i < configHierarchy.Count() - 1; ++i)
                {
                    // The final entry is left out, so the lists read below show every config
                    // beneath this one but not this delta.
                    targetModel.PushConfig(configHierarchy[i], false);
                }

                // Loop through properties and get list changes
                IReadOnlyDictionary<string, dynamic> changedProperties = this.AsDictionary();
                foreach (KeyValuePair<string, dynamic> prop in changedProperties)
                {
                    // Only values still stored as a plain IList are diffed; the list read from the
                    // model here is the baseline before this delta.
                    if (prop.Value is IList)
                    {
                        PropertyInfo propInfo = targetModel.GetType().GetProperty(prop.Key);
                        EnumerateListChanges(propInfo.GetValue(targetModel) as IList, prop.Key);
                    }
                }

                // Set model back to the correct array states for the config
                targetModel.RestoreConfigStash(false);
            }
        }

        /// <summary>
        /// Closes IListChanges&lt;&gt; over the element type, for example Guid gives
        /// IListChanges&lt;Guid&gt;; both GetListChanges and DeserializeListChanges create their
        /// instances from this type.
        /// </summary>
        internal static Type GetIListChangesType(Type _listElementType)
        {
            Type listChangeDefType = typeof(IListChanges<>);
            Type listChangedType = listChangeDefType.MakeGenericType(new Type[] { _listElementType });

            return listChangedType;
        }

        /// <summary>
        /// Converts a stored plain list into an IListChanges against _originalList; a missing or
        /// null value, or one that is not an IList, is left as it is, so once converted the
        /// property is not diffed again until RestoreListChanges turns it back into a list.
        /// </summary>
        internal void EnumerateListChanges(IList _originalList, string _propertyName)
        {
            dynamic value = GetProperty<dynamic>(_propertyName);
            if (null == value)
            {
                return;
            }

            // If its still a plain list no changes have been enumerated yet, so enumerate them now
            if(value is IList)
            {
                var changes = GetListChanges(_originalList, value as IList);
                SetProperty(_propertyName, changes);
            }
        }

        // Called to enumerate all list differences which occurred while this delta was applied to the model
        // _originalList is the list before this delta is applied
        // _listProperty is the list in its current state when this delta is applied
        private object GetListChanges(IList _originalList, IList _listProperty)
        {
            // The element type comes from the first generic argument of the original list's
            // run-time type, so _originalList must be a closed generic collection such as List<T>.
            var listChanges = Activator.CreateInstance(GetIListChangesType(_originalList.GetType().GetGenericArguments()[0]));

            var flags = BindingFlags.Instance | BindingFlags.Public;

            // Restoring order to this list when doing a list deserialize requires a full ordered list generated and
            // the delta deletions list has all the deletions.

            var ordering = new List<Guid>();

            // Additions, Deletions, Checksum and Ordering are all reached by reflection because
            // the element type is only known at run time.
            IDictionary additions = listChanges.GetType().GetProperty("Additions", flags).GetValue(listChanges) as IDictionary;
            // Copy all added elements to the collection of changes to be serialized
            // Add them to the collection using the index they have
            additions.Clear();

            var addedIndices = new List<Guid>();
            // Every current id goes into ordering, and each element the original list does not
            // contain is recorded under its current index; for original [A, B, C] and current [A,
            // X, C] this gives ordering [A, X, C], additions {1: X} and addedIndices [X].
            for (int i = 0; i < _listProperty.Count; ++i)
            {
                object obj = _listProperty[i];

                Guid objID = guid(obj);

                ordering.Add(objID);

                // Contains compares elements with Equals, while the order check below compares ids
                // from guid.
                if (!_originalList.Contains(obj))
                {
                    additions.Add(i, obj);

                    addedIndices.Add(objID);
                }
            }

            IDictionary deletions = listChanges.GetType().GetProperty("Deletions", flags).GetValue(listChanges) as IDictionary;
            // Copy all deleted elements to the collection of changes to be serialized
            // Add them to the collection using the index they have
            deletions.Clear();
            // Set only when a surviving element moves relative to the others; inserts and deletes
            // alone keep it false, so Ordering stays empty and the indices are enough to restore
            // the list.
            bool maintainOrder = false;

            var deletedElements = new List<Guid>();
            for ( int i = 0; i < _originalList.Count; ++i )
            {
                Guid id = guid(_originalList[i]);

                // The expected new position of original element i is i minus the deletions found
                // so far plus the additions that appear before it in the new list; a mismatch
                // means a real reorder.
                int indexAdjust = -deletions.Count;
                int ourCount = -1;

                // Can't just use IndexOf 
                // need to count the num additions in front of this element when added, to determine if the orders the same
                for (int j = 0; j < _listProperty.Count; ++j )
                {
                    Guid nextId = guid(_listProperty[j]);
                    if (id.Equals(nextId))
                    {
                        ourCount = j;
                        break;
                    }
                    else if (addedIndices.Contains(nextId))
                    {
                        indexAdjust++;
                    }
                }

                // Trace for original [A, B, C], current [A, X, C]: B is never found, so deletions
                // gets {1: B}; for C the adjust starts at -1, X before it brings it to 0, and 2 +
                // 0 equals C's index 2, so no reorder. For original [A, B], current [B, A], A is
                // found at 1 while 0 is expected, so maintainOrder becomes true.
                if (-1 == ourCount)
                {
                    deletions.Add(i, id);

                    deletedElements.Add(id);
                }
                else if (i + indexAdjust != ourCount)
                {
                    maintainOrder = true;
                }
            }

            // Store the checksum of the original list and the full ordering if the order changed
            PropertyInfo checksum = listChanges.GetType().GetProperty("Checksum", flags);
            // The checksum of the base list is what RestoreListOrder compares against the base
            // list at load time to decide whether the stored indices still apply.
            string listChecksum = GetListChecksum(_originalList);
            checksum.SetValue(listChanges, listChecksum);

            // Ordering is cleared and then filled only when the order changed; an empty Ordering
            // tells RestoreListOrder to rely on the indices alone.
            var orderedList = listChanges.GetType().GetProperty("Ordering", flags).GetValue(listChanges) as List<Guid>;
            orderedList.Clear();
            if (maintainOrder)
            {
                orderedList.AddRange(ordering);
            }

            return listChanges;
        }

        

        /// <summary>
        /// Rebuilds the full list from stored changes: a value that is still an IList is left
        /// alone; an IListChanges of _originalList's element type becomes the original list minus
        /// deletions, with additions inserted and order restored, and replaces the stored value;
        /// any other value throws NotSupportedException.
        /// </summary>
        internal void RestoreListChanges(IList _originalList, string _propertyName)
        {
            // This delta previously had changes to its listProperty
            dynamic value = GetProperty<dynamic>(_propertyName);
            if ( null == value )
            {
                return;
            }

            // If its still a plain list no additions or removals were made
            // else if its IListChanges we need to rebuild the list
            if (value is IList)
            {
                // Not modified so do nothing
            }
            else
            {
                Type type = typeof(IListChanges<>);
                Type[] typeArgs = { _originalList.GetType().GetGenericArguments()[0] };
                var generic = type.MakeGenericType(typeArgs);
                // IsAssignableFrom with the element type of _originalList rejects changes recorded
                // for another element type, which then falls through to the exception.
                if (generic.IsAssignableFrom(value.GetType()))
                {
                    // Start the list we are putting the result of this delta changes into
                    IList newList = Activator.CreateInstance(_originalList.GetType()) as IList;

                    // Deletion values are ids, so an element is dropped by identity whatever its
                    // index has become; the index keys are not used here.
                    var deletions = value.GetType().GetProperty("Deletions", BindingFlags.Instance | BindingFlags.Public).GetValue(value) as IDictionary;

                    // try and recreate the instance list in its original order but include deletions
                    // additions will be handled when the order is restored below
                    foreach (var obj in _originalList)
                    {
                        bool isDeleted = false;

                        Guid objID = guid(obj);

                        // Each original element scans every deletion, so the cost grows with list
                        // length times deletion count.
                        foreach (DictionaryEntry entry in deletions)
                        {
                            if (entry.Value.Equals(objID))
                            {
                                isDeleted = true;
                                break;
                            }
                        }

                        if (!isDeleted)
                        {
                            newList.Add(obj);
                        }
                    }

                    // The rebuilt list must already hold the surviving elements in base order,
                    // because the addition indices and Ordering are applied on top of it.
                    RestoreListOrder(_originalList, newList, value);

                    // Storing a plain list again lets EnumerateListChanges diff this property
                    // later.
                    SetProperty<IList>(_propertyName, newList);
                    return;
                }

                throw new NotSupportedException("Changes to List property '" + _propertyName + "' were not stored correctly");
            }
        }

        /// <summary>
        /// Inserts the recorded additions into _targetList and reapplies a recorded ordering, but
        /// only when the base list still has the checksum saved with the changes; otherwise the
        /// additions are simply appended.
        /// </summary>
        private void RestoreListOrder(IList _originalList, IList _targetList, dynamic _changes)
        {
            var flags = BindingFlags.Instance | BindingFlags.Public;

            IDictionary additions = _changes.GetType().GetProperty("Additions", flags).GetValue(_changes) as IDictionary;

            string checksum = _changes.GetType().GetProperty("Checksum", flags).GetValue(_changes) as string;

            // if the checksum is the same as the current list we can do a safe merge
            // if not we need to just append the new entries
            if (GetListChecksum(_originalList).Equals(checksum))
            {
                // order by the key for the element
                // The dictionary should be sorted by key already, this is a sanity check
                var additionKeys = (additions.Keys as ICollection<int>).OrderBy(n => n);
                foreach (int key in additionKeys)
                {
                    _targetList.Insert(key, additions[key]);
                }

                // An absent or empty Ordering means the order after inserting additions is already
                // right.
                var ordering = _changes.GetType().GetProperty("Ordering", flags).GetValue(_changes) as List<Guid>;
                if (ordering != null && ordering.Count > 0)
                {
                    // A snapshot of the elements, because _targetList is overwritten in place
                    // while the elements are looked up.
                    List<dynamic> newList = new List<dynamic>();
                    foreach (var current in _targetList)
                    {
                        newList.Add(current);
                    }

                    // Each position i takes the element whose id is Ordering[i]; snapshot [A, B]
                    // with Ordering [B, A] gives [B, A], and an id with no match writes null.
                    for (int i = 0; i < ordering.Count; )
                    {
                        dynamic nextTarget = newList.FirstOrDefault(l => guid(l).Equals(ordering[i]));

                        _targetList[i] = nextTarget;

                        ++i;
                    }
                }
            }
            else
            {
                // Without a matching checksum the indices cannot be trusted, so additions go to
                // the end in the dictionary's enumeration order and any Ordering is ignored.
                foreach (DictionaryEntry entry in additions)
                {
                    _targetList.Add(entry.Value);
                }
            }

            return;
        }

        #endregion

        #region Delta Resetting

        /// <summary>
        /// Removes every override; Disabled, ConfigName and OriginalType keep their values.
        /// </summary>
        public void ClearDelta()
        {
            (DeltaProps as IDictionary<string, dynamic>).Clear();
        }

        /// <summary>
        /// Clears the named config's delta on the model that has the controller's id; when no such
        /// model exists nothing happens.
        /// </summary>
        public static void ClearDelta(string _configName, ControllerBase _targetResource)
        {
            ModelBase targetModel = IDE.ms_ModelManager.FindObject<ModelBase>(_targetResource.id);
            if (null != targetModel)
            {
                targetModel.ClearConfigDelta(_configName);
            }
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Produces the pretty-printed JSON object of this delta's properties used as the value
        /// part of each saved entry.
        /// </summary>
        internal string Serialize()
        {
            return JsonHelper.FormatJson(SerializeDelta(this), true);
        }

        /// <summary>
        /// Builds one string per config name that has at least one delta: the version header,
        /// MetaDataSeparator, the owner id, MetaDataSeparator, then id KeyValueSeparator JSON
        /// entries joined by MetaDataSeparator with none trailing; two deltas give header, owner,
        /// id1 with its JSON, id2 with its JSON.
        /// </summary>
        public static Dictionary<string,string> SerializeBaseResource(Guid _id)
        {
            // format the version numbers as a string
            string formatVersion = string.Format("{0}.{1}.{2}", VersionMajor, VersionMinor, VersionRevision);

            Dictionary<string, string> result = new Dictionary<string, string>();

            // The owner model must exist, since its delta collection is used straight away.
            Dictionary<string, Dictionary<Guid, ConfigDelta>> configData = IDE.ms_ModelManager.FindObject<ModelBase>(_id).GetConfigDeltasForSave();

            {
                foreach ( var configDeltaPair in configData )
                {
                    var configName = configDeltaPair.Key;
                    var configDeltas = configDeltaPair.Value;
                    // Configs with no deltas produce no entry at all rather than a header-only
                    // string.
                    if ( configDeltas.Count > 0 )
                    {
                        // Placing the owner id second is what DeserializeHierarchicalData reads
                        // back as the parent id from index 1.
                        string data = string.Format("{0}{1}{2}{3}", formatVersion, MetaDataSeparator, _id, MetaDataSeparator);
                        for (int i = 0; i < configDeltas.Count; ++i)
                        {
                            // ElementAt walks the dictionary from the start each time, so entries
                            // come out in the dictionary's enumeration order.
                            var curDelta = configDeltas.ElementAt(i);
                            string idStr = curDelta.Key.ToString();
                            string deltaStr = curDelta.Value.Serialize();
                            data += string.Format("{0}{1}{2}", idStr, KeyValueSeparator, deltaStr);

                            if (i < (configDeltas.Count - 1))
                            {
                                data += MetaDataSeparator;
                            }
                        }

                        result.Add(configName, data);
                    }
                }
            }

            return result;
        }

        private static string SerializeDelta(ConfigDelta _delta)
        {
            return SerializeDictionary(_delta.AsDictionary() as IDictionary);
        }

        /// <summary>
        /// Writes a JSON object by hand: each key's ToString goes between quotes as it is, so keys
        /// are expected to need no escaping, and every value goes through SerializeValue, with
        /// commas between entries only.
        /// </summary>
        private static string SerializeDictionary(IDictionary _dictionary)
        {
            string jsonString = "{";
            int index = 0;
            foreach (DictionaryEntry entry in _dictionary)
            {
                string jsonValue = SerializeValue(entry.Value);
                jsonString += string.Format("\"{0}\":{1}", entry.Key, jsonValue);
                if ( index++ < (_dictionary.Count - 1) )
                {
                    jsonString += ",";
                }
            }
            jsonString += "}";

            return jsonString;
        }

        /// <summary>
        /// The order of checks matters: any IList is written element by element even if its type
        /// has a DataContract, DataContract types go to DataContractJsonSerializer, nested
        /// ConfigDeltas and dictionaries become JSON objects, and all else goes to SerializeObject.
        /// </summary>
        private static string SerializeValue( object _val)
        {
            string result = String.Empty;

            if ( null == _val )
            {
                result = "null";
            }
            else if ( _val is IList )
            {
                result = SerializeList((dynamic)_val);
            }
            else if (_val.GetType().GetCustomAttribute<DataContractAttribute>(true) != null)
            {
                using (var ms = new MemoryStream())
                {
                    // EmitTypeInformation.Never keeps type hints out of the output, so the JSON
                    // holds only data members.
                    DataContractJsonSerializerSettings settings = new DataContractJsonSerializerSettings()
                    {
                        EmitTypeInformation = EmitTypeInformation.Never
                    };

                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(_val.GetType(), settings);
                    serializer.WriteObject(ms, _val);

                    ms.Seek(0, SeekOrigin.Begin);
                    // The serializer writes UTF-8, so the stream bytes are decoded as UTF-8 to get
                    // the JSON text.
                    result = Encoding.UTF8.GetString(ms.ToArray());
                }
            }
            else if (_val is ConfigDelta)
            {
                result = SerializeDelta(_val as ConfigDelta);
            }
            else if (_val is IDictionary)
            {
                result = SerializeDictionary(_val as IDictionary);
            }
            else
            {
                result = SerializeObject(_val);
            }

            return result;
        }

        private static string SerializeList(dynamic _val)
        {
            // Each element goes back through SerializeValue, so nested lists, models with
            // DataContracts and plain values mix freely; an empty list gives [].
            string result = "[";

            IList list = (_val as IList);

            for (int i = 0; i < list.Count; i++)
            {
                result += SerializeValue(list[i]);
                if (i < (list.Count - 1))
                {
                    result += ",";
                }
            }

            result += "]";

            return result;
        }

        /// <summary>
        /// Writes primitive JSON values: strings quoted and escaped, bools as lowercase literals,
        /// floats and doubles with the invariant culture so 1.5 always uses a dot, DateTime and
        /// Guid as quoted text, enums as their underlying number, and anything else through
        /// ToString, so an int 5 becomes 5.
        /// </summary>
        private static string SerializeObject(dynamic _val)
        {
            string result;

            if (_val is string)
            {
                // Written as a quoted JSON string literal with all required characters escaped.
                result = Newtonsoft.Json.JsonConvert.ToString(_val as string);
            }
            else if (_val is bool)
            {
                result = string.Format("{0}", ((bool)_val) ? "true" : "false");
            }
            else if (_val is float)
            {
                result = ((float)_val).ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (_val is double)
            {
                result = ((double)_val).ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (_val is DateTime)
            {
                result = string.Format("\"{0}\"", ((DateTime)_val).ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            else if (_val is Guid)
            {
                result = string.Format("\"{0}\"", _val.ToString());
            }
            else if (_val.GetType().IsEnum)
            {
                // Writing the enum as a number still reads back, since GetObjectValue uses
                // Enum.Parse, which accepts numeric strings.
                long intVal = (long)_val;
                result = intVal.ToString();
            }
            else
            {
                result = _val.ToString();
            }

            return result;
        }

        // Load delta config data from project
        // each of the lines of subtree can contain a guid and data pair. Loop over all data
        // and set delta
        internal void Deserialize(string _deltaString, ModelBase _originalModel)
        {
            // The model acts as both target and base for new nested models; the returned nested
            // deltas are not applied here.
            this.DeserializeWithResource(_deltaString, _originalModel, _originalModel);
        }

        /// <summary>
        /// Parses saved config data into one property dictionary per model id without touching any
        /// model; index 0, the version header, is skipped, and the owner id entry has no
        /// KeyValueSeparator, so it fails the two-part check below and is skipped too.
        /// </summary>
        internal static Dictionary<Guid, Dictionary<string, dynamic>> DeserializeToDictionaries(string _configData)
        {
            Dictionary<Guid, Dictionary<string, dynamic>> results = new Dictionary<Guid, Dictionary<string, dynamic>>();

            string[] dataPairs = _configData.Split(MetaDataSeparator);

            for (int i = 1; i < dataPairs.Length; ++i)
            {
                var idValuePair = dataPairs[i].Split(KeyValueSeparator);

                // Have to handle separator being used in the actual json itself
                // if the separator exists then concat the strings back together
                if ( idValuePair.Count() > 2 )
                {
                    // have to handle multiple separators, since we do a split on them first
                    // should be N key Value pairs, all need to be readded

                    StringBuilder jsonSplit = new StringBuilder();

                    for ( int j = 1; j < idValuePair.Count() - 1; ++j )
                    {
                        jsonSplit.Append(idValuePair[j] + KeyValueSeparator);
                    }
                    jsonSplit.Append(idValuePair[idValuePair.Count()-1]);

                    idValuePair = new string[] { idValuePair[0], jsonSplit.ToString() };
                }

                if ( idValuePair.Count() == 2 )
                {
                    // A malformed id makes Guid.Parse throw, and a repeated id makes Add throw
                    // ArgumentException, both of which reach the caller.
                    Guid modelID = Guid.Parse(idValuePair[0]);
                    Dictionary<string, dynamic> configData = JsonHelper.DeserializeObject(idValuePair[1]);
                    results.Add(modelID, configData);
                }
            }

            return results;
        }

        /// <summary>
        /// Chooses the reader from the header: a dotted version such as 1.0.0 splits into several
        /// parts and selects the hierarchical format, while a header without dots selects the
        /// archaic single-JSON format at index 1. Any exception is caught and logged with the id,
        /// config name and raw data, and is not rethrown.
        /// </summary>
        public static void Deserialize(string _configName, string _configData, ControllerBase _targetResource)
        {
            try
            {
                string[] dataPairs = _configData.Split(MetaDataSeparator);
                string[] metaData = dataPairs[0].Split('.');

                if ((metaData as ICollection<string>).Count > 1)
                {
                    DeserializeHierarchicalData(_configName, dataPairs);
                }
                else
                {
                    DeserializeArchaic(_configName, dataPairs[1], _targetResource);
                }
            }
            catch (Exception e)
            {
                // The controller may be null here, so the log writes a placeholder instead of
                // dereferencing it.
                string targetResourceId = (null != _targetResource) ? _targetResource.id.ToString() : "(null)";
                Log.WriteLine(eLog.Critical, "Config delta failed to Deserialize '" + e.Message + "'");
                Log.WriteLine(eLog.Critical, "    id:" + targetResourceId + ", config: " + _configName);
                Log.WriteLine(eLog.Critical, "    config data:" + _configData);
            }
            return;
        }

        /// <summary>
        /// In the archaic format the whole JSON belongs to the given controller's model; child
        /// deltas are given to their models before the parent delta is set on the top model.
        /// </summary>
        private static void DeserializeArchaic(string _configName, string _jsonData, ControllerBase _targetResource)
        {
            ModelBase targetModel = IDE.ms_ModelManager.FindObject<ModelBase>(_targetResource.id);

            var parentDelta = new ConfigDelta(_configName, targetModel.GetType());
            var deltasToSet = parentDelta.DeserializeWithResource(_jsonData, targetModel, targetModel);

            foreach (KeyValuePair<ModelBase, ConfigDelta> dm in deltasToSet)
            {
                dm.Key.SetConfigDelta(dm.Value);
            }

            targetModel.SetConfigDelta(parentDelta);
        }

        /// <summary>
        /// Reads the owner id from index 1 as the parent model, then handles every entry that
        /// splits into an id and JSON; the header and owner pieces lack a KeyValueSeparator and
        /// drop out at the two-part check.
        /// </summary>
        private static void DeserializeHierarchicalData(string _configName, string[] _dataPairs)
        {
            Guid parentId = Guid.Parse(_dataPairs[1]);
            ModelBase parentModel = IDE.ms_ModelManager.FindObject<ModelBase>(parentId);

            foreach (string subtree in _dataPairs)
            {
                var idValuePair = subtree.Split(KeyValueSeparator);

                // Have to handle separator being used in the actual json itself
                // if the separator exists then concat the strings back together
                if (idValuePair.Count() > 2)
                {
                    // have to handle multiple separators, since we do a split on them first
                    // should be N key Value pairs, all need to be readded

                    StringBuilder jsonSplit = new StringBuilder();

                    for (int j = 1; j < idValuePair.Count() - 1; ++j)
                    {
                        jsonSplit.Append(idValuePair[j] + KeyValueSeparator);
                    }
                    jsonSplit.Append(idValuePair[idValuePair.Count() - 1]);

                    idValuePair = new string[] { idValuePair[0], jsonSplit.ToString() };
                }

                if ((idValuePair as ICollection<string>).Count == 2)
                {
                    // Entries whose model cannot be found are skipped, leaving the other models'
                    // deltas to load.
                    ModelBase targetModel = IDE.ms_ModelManager.FindObject<ModelBase>(Guid.Parse(idValuePair[0]));

                    // Missing resources check
                    if (targetModel != null)
                    {
                        var parentDelta = new ConfigDelta(_configName, targetModel.GetType());
                        // The parent model, not the entry's own model, is the base for creating
                        // missing nested models, so they take the parent's view.
                        var deltasToSet = parentDelta.DeserializeWithResource(idValuePair[1], targetModel, parentModel); 

                        // Null means the JSON failed to parse or walk; the error was already
                        // printed, and this model gets no delta.
                        if (null == deltasToSet)
                        {
                            continue;
                        }

                        foreach (KeyValuePair<ModelBase, ConfigDelta> dm in deltasToSet)
                        {
                            dm.Key.SetConfigDelta(dm.Value);
                        }

                        targetModel.SetConfigDelta(parentDelta);
                    }
                }
            }
        }

        /// <summary>
        /// Parses the JSON and walks it into this delta, collecting each nested model with its
        /// child delta; on any exception the error is printed and null is returned, though
        /// properties set on this delta before the failure stay set.
        /// </summary>
        private Dictionary<ModelBase, ConfigDelta> DeserializeWithResource(string _deltaString, ModelBase _targetResource, ModelBase _baseModel)
        {
            var modelsPopulated = new Dictionary<ModelBase, ConfigDelta>();

            try
            {
                var deltaData = JsonHelper.DeserializeObject(_deltaString);

                // The top-level target is non-null, so the walk uses it and leaves the reference
                // unchanged.
                DeserializeDeltaDictionary(deltaData, ref _targetResource, _baseModel, modelsPopulated);
            }
            catch (Exception e)
            {
                NorraVio.PrintException("Config delta error", e);
                return null;
            }

            return modelsPopulated;
        }

        /// <summary>
        /// Fills this delta from one JSON object. A null _targetResource marks a nested model,
        /// which RetrieveMVCModel finds or creates from the id and modelName entries; each key is
        /// matched against a property and then a field of OriginalType, unknown keys are ignored,
        /// and for a nested model the values are also written onto it and returned through the ref.
        /// </summary>
        private void DeserializeDeltaDictionary(Dictionary<string, dynamic> _data, ref ModelBase _targetResource, ModelBase _baseModel, Dictionary<ModelBase, ConfigDelta> _deltaModelDictionary)
        {
            // The targetResource is null if its representing a nested config delta
            // we have to get the resource from our parent.

            ModelBase resource = _targetResource;
            if (resource == null)
            {
                resource = RetrieveMVCModel(_data, _baseModel);
            }

            // NonPublic lets non-public members of the model type be matched as well as public
            // ones.
            var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

            foreach (KeyValuePair<string, dynamic> data in _data)
            {
                // OriginalType may have just been replaced by RetrieveMVCModel, so members are
                // looked up on the concrete type named in the data.
                var propInfo = OriginalType.GetProperty(data.Key, flags);
                if (null != propInfo)
                {
                    DeserializeProperty(propInfo, data.Value, resource, _baseModel, _deltaModelDictionary);
                }
                else
                {
                    // Have to check for fields too, some properties are exposed as vars sometimes.
                    var fieldInfo = OriginalType.GetField(data.Key, flags);
                    if (null != fieldInfo)
                    {
                        DeserializeField(fieldInfo, data.Value, resource, _baseModel, _deltaModelDictionary);
                    }
                }
            }

            // Set all array properties for the model containing config delta deserialize directly so they don't need
            // to be set when the code which assigns the delta values to a model is run.
            // This is because we use the original types dictionary to decode the delta, and so the property type
            // isn't associated with a delta inext getter/setter property.
            if (_targetResource == null)
            {
                // GetProperty and GetField with no flags find only public members, so non-public
                // members matched above stay in the delta but are not written onto the new model
                // here.
                foreach (KeyValuePair<string, dynamic> data in AsDictionary())
                {
                    var propInfo = OriginalType.GetProperty(data.Key);
                    // Each member has its own try, so one failed assignment is logged and the rest
                    // are still written.
                    try
                    {
                        if (null != propInfo)
                        {
                            propInfo.SetValue((object)resource, data.Value);
                        }
                        else
                        {
                            // Have to check for fields too, some properties are exposed as vars sometimes.
                            var fieldInfo = OriginalType.GetField(data.Key);
                            if (null != fieldInfo)
                            {
                                fieldInfo.SetValue((object)resource, data.Value);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        NorraVio.PrintException("Config delta error", e);
                        Log.WriteLine(eLog.Critical, e.Message);
                    }
                }
                // Handing the model back through the ref is how DeserializeProperty,
                // DeserializeList and DeserializeListChanges get the model they register.
                _targetResource = resource;
            }
        }

        /// <summary>
        /// Reuses an existing model with the data's id, restoring it if it was marked deleted;
        /// otherwise creates one of the type named by modelName plus the _Model suffix in
        /// SolbeTec.MVCFormat, passing the base model's view for the listed room types. Creation
        /// failures are logged and null is returned.
        /// </summary>
        private ModelBase RetrieveMVCModel(Dictionary<string, dynamic> _data, ModelBase _baseModel)
        {
            // The id entry is required; a missing key or a non-string value throws, and the
            // exception reaches DeserializeWithResource.
            Guid ID = Guid.Parse(_data["id"] as string);
            ModelBase model = ModelBase.FindModel(ID);
            if (null != model)
            {
                if (model.deleted)
                    model.Restore(null);
            }
            else
            {
                // Since serialization would have serialized the full class name off,
                // we need to prune that down to the actual identifier used by the
                // project format, then do a lookup to retrieve the correct type.
                string modelName = _data["modelName"] as string;
                string typename = modelName + "_Model";

                // For modelName GMRLayer the type name is GMRLayer_Model, and when that differs
                // from OriginalType the lookup uses SolbeTec.MVCFormat.GMRLayer_Model;
                // Type.GetType with a name lacking an assembly searches only the calling assembly
                // and the core library.
                if (typename != OriginalType.Name)
                {
                    string rootClassName = "SolbeTec.MVCFormat";
                    string className = $"{rootClassName}.{typename}";
                    OriginalType = Type.GetType(className);
                    if (null == OriginalType)
                    {
                        // An unknown model name stops this nested model and everything after it in
                        // the current JSON object.
                        throw new ArgumentNullException("modelName is invalid, no Type found");
                    }
                }

                try
                {
                    // These eight types are created with the base model's view; every other type
                    // is created without one.
                    if (OriginalType == typeof(GMRInstance_Model)) { model = IDE.ms_ModelManager.CreateObject(ID, modelName, OriginalType, _baseModel.view) as ModelBase; }
                    else if (OriginalType == typeof(GMRGraphic_Model)) { model = IDE.ms_ModelManager.CreateObject(ID, modelName, OriginalType, _baseModel.view) as ModelBase; }
                    else if (OriginalType == typeof(GMRView_Model)) { model = IDE.ms_ModelManager.CreateObject(ID, modelName, OriginalType, _baseModel.view) as ModelBase; }
                    else if (OriginalType == typeof(GMRLayer_Model)) { model = IDE.ms_ModelManager.CreateObject(ID, modelName, OriginalType, _baseModel.view) as ModelBase; }
                    else if (OriginalType == typeof(GMRBackgroundLayer_Model)) { model = IDE.ms_ModelManager.CreateObject(ID, modelName, OriginalType, _baseModel.view) as ModelBase; }
                    else if (OriginalType == typeof(GMRAssetLayer_Model)) { model = IDE.ms_ModelManager.CreateObject(ID, modelName, OriginalType, _baseModel.view) as ModelBase; }
                    else if (OriginalType == typeof(GMRInstanceLayer_Model)) { model = IDE.ms_ModelManager.CreateObject(ID, modelName, OriginalType, _baseModel.view) as ModelBase; }
                    else if (OriginalType == typeof(GMRPathLayer_Model)) { model = IDE.ms_ModelManager.CreateObject(ID, modelName, OriginalType, _baseModel.view) as ModelBase; }
                    else { model = IDE.ms_ModelManager.CreateObject(ID, modelName, OriginalType) as ModelBase; }
                }
                catch (Exception e)
                {
                    string errorMessage = "ConfigDelta: Failed to generate model '" + modelName + "' with id '" + ID.ToString() + "', " + e.Message;
                    Log.WriteLine(eLog.Critical, errorMessage);
                }
            }

            return model;
        }

        /// <summary>
        /// Routes a matched property by declared type: a model-typed property gets a child
        /// ConfigDelta with the same config name, walked against the model currently in that
        /// property, and both the child delta and the model are recorded; lists, dictionaries and
        /// plain values are converted and stored under the property name.
        /// </summary>
        private void DeserializeProperty(PropertyInfo _propInfo, dynamic _value, ModelBase targetResource, ModelBase _baseModel, Dictionary<ModelBase, ConfigDelta> _deltaModelDictionary )
        {
            if (typeof(ModelBase).IsAssignableFrom(_propInfo.PropertyType))
            {
                // If the property is currently null, the child walk finds or creates the model
                // from the data and returns it through the ref.
                ModelBase targetModel = _propInfo.GetValue(targetResource) as ModelBase;
                var childDelta = new ConfigDelta(ConfigName, _propInfo.PropertyType);
                childDelta.DeserializeDeltaDictionary(_value as Dictionary<string, dynamic>, ref targetModel, _baseModel, _deltaModelDictionary);
                // Add throws if the same model is already registered, which aborts the whole
                // deserialize of this entry.
                _deltaModelDictionary.Add(targetModel, childDelta);

                SetProperty(_propInfo.Name, targetModel);
            }
            else if (typeof(IList).IsAssignableFrom(_propInfo.PropertyType))
            {
                DeserializeListProperty(_propInfo.Name, _propInfo.PropertyType, _value, _baseModel, _deltaModelDictionary);
            }
            else if (typeof(IDictionary).IsAssignableFrom(_propInfo.PropertyType))
            {
                DeserializeDictionaryProperty(_propInfo.Name, _propInfo.PropertyType, _value, _baseModel);
            }
            else
            {
                DeserializeValueProperty(_propInfo.Name, _propInfo.PropertyType, _value);
            }
        }

        /// <summary>
        /// Mirrors DeserializeProperty for public or non-public fields matched by name, using the
        /// field's declared type for the dispatch.
        /// </summary>
        private void DeserializeField(FieldInfo _fieldInfo, dynamic _value, ModelBase targetResource, ModelBase _baseModel, Dictionary<ModelBase, ConfigDelta> _deltaModelDictionary)
        {
            if (typeof(ModelBase).IsAssignableFrom(_fieldInfo.FieldType))
            {
                ModelBase targetModel = _fieldInfo.GetValue(targetResource) as ModelBase;
                var childDelta = new ConfigDelta(ConfigName, _fieldInfo.FieldType);
                childDelta.DeserializeDeltaDictionary(_value as Dictionary<string, dynamic>, ref targetModel, _baseModel, _deltaModelDictionary);
                _deltaModelDictionary.Add(targetModel, childDelta);
            }
            else if (typeof(IList).IsAssignableFrom(_fieldInfo.FieldType))
            {
                DeserializeListProperty(_fieldInfo.Name,  _fieldInfo.FieldType, _value, _baseModel, _deltaModelDictionary);
            }
            else if (typeof(IDictionary).IsAssignableFrom(_fieldInfo.FieldType))
            {
                DeserializeDictionaryProperty(_fieldInfo.Name, _fieldInfo.FieldType, _value, _baseModel);
            }
            else
            {
                DeserializeValueProperty(_fieldInfo.Name, _fieldInfo.FieldType, _value);
            }
        }

        /// <summary>
        /// Each object in the list will have a Dictionary of properties associated with it
        /// </summary>
        private void DeserializeListProperty(string _name, Type _type, dynamic _value, ModelBase _baseModel, Dictionary<ModelBase, ConfigDelta> _deltaModelDictionary)
        {
            // A JSON null is stored as an explicit null override rather than being skipped.
            if ( _value == null )
            {
                object nullInstance = null;
                SetProperty(_name, nullInstance);
                return;
            }

            // The element type is the first generic argument; a JSON object holds recorded list
            // changes, a JSON array holds a full list, and any other value is stored as null.
            Type listType = _type.GetGenericArguments()[0];
            if (_value is IDictionary)
            {
                var changes = DeserializeListChanges(_value, listType, _baseModel, _deltaModelDictionary);

                SetProperty(_name, changes);
            }
            else
            {
                // Create the list, array or other list type and populate
                dynamic instanceList = null;

                if (_value is IList)
                {
                    instanceList = DeserializeList(_value as IList, _type, listType, _baseModel, _deltaModelDictionary);
                }

                SetProperty(_name, instanceList);
            }
        }

        /// <summary>
        /// Rebuilds an IListChanges from parsed JSON: Additions and Deletions must be present as
        /// arrays of Key and Value entries, while Ordering and Checksum are optional. Model
        /// additions become models found or created through child deltas, other additions go
        /// through GetObjectValue, and deletion values are parsed as Guids.
        /// </summary>
        private dynamic DeserializeListChanges(dynamic _value, Type _listElementType, ModelBase _baseModel, Dictionary<ModelBase, ConfigDelta> _deltaModelDictionary)
        {
            Func<dynamic, int> toIndex = (keyValuePair) =>
            {
                // A dynamic explicit conversion, so a numeric key parsed as a wider integer type
                // still becomes an int index.
                return (int)keyValuePair;
            };

            Dictionary<string, dynamic> changeData = (Dictionary<string, dynamic>)_value;

            var changes = Activator.CreateInstance(GetIListChangesType(_listElementType));
            var flags = BindingFlags.Instance | BindingFlags.Public;

            IDictionary additions = changes.GetType().GetProperty("Additions", flags).GetValue(changes) as IDictionary;

            if (typeof(ModelBase).IsAssignableFrom(_listElementType))
            {
                foreach (Dictionary<string, dynamic> addition in changeData["Additions"])
                {
                    ModelBase newModel = null;

                    var itemDelta = new ConfigDelta(ConfigName, _listElementType);
                    itemDelta.DeserializeDeltaDictionary(addition["Value"] as Dictionary<string, dynamic>, ref newModel, _baseModel, _deltaModelDictionary);

                    // newModel starts null so the child walk finds or creates the model from its
                    // id and returns it through the ref.
                    additions.Add(toIndex(addition["Key"]), newModel);
                }
            }
            else
            {
                foreach (Dictionary<string, dynamic> addition in changeData["Additions"])
                {
                    additions.Add(toIndex(addition["Key"]), GetObjectValue(_listElementType, addition["Value"]));
                }
            }

            IDictionary deletions = changes.GetType().GetProperty("Deletions", flags).GetValue(changes) as IDictionary;

            foreach (Dictionary<string, dynamic> deletion in changeData["Deletions"])
            {
                deletions.Add(toIndex(deletion["Key"]), new Guid(deletion["Value"] as string));
            }

            var orderedList = changes.GetType().GetProperty("Ordering", BindingFlags.Instance | BindingFlags.Public).GetValue(changes) as List<Guid>;
            // Without Ordering the list stays empty, which RestoreListOrder treats as no reorder.
            if (changeData.ContainsKey("Ordering"))
            {
                foreach (string order in changeData["Ordering"])
                {
                    orderedList.Add(Guid.Parse(order));
                }
            }

            if (changeData.ContainsKey("Checksum"))
            {
                // The value must be a string, because RestoreListOrder reads Checksum with an
                // as-string cast and compares it for equality.
                changes.GetType().GetProperty("Checksum", flags).SetValue(changes, changeData["Checksum"]);
            }

            return changes;
        }

        /// <summary>
        /// Concatenates each element's id text, takes the UTF-16 code units as bytes, two per
        /// character, hashes them with MD5 into 16 bytes and packs those into an 8-character
        /// string; it is only compared for equality and changes with element order.
        /// </summary>
        private string GetListChecksum(IList _list)
        {
            string modelIDsAsString = string.Empty;
            foreach (var obj in _list)
            {
                modelIDsAsString += guid(obj).ToString();
            }

            byte[] resultBytes = new byte[modelIDsAsString.Length * sizeof(char)];
            Buffer.BlockCopy(modelIDsAsString.ToCharArray(), 0, resultBytes, 0, resultBytes.Length);

            MD5CryptoServiceProvider provider = new MD5CryptoServiceProvider();
            byte[] sumBytes = provider.ComputeHash(resultBytes);
            // 16 hash bytes divided by sizeof(char), which is 2, gives 8 characters.
            char[] sum = new char[sumBytes.Length / sizeof(char)];
            Buffer.BlockCopy(sumBytes, 0, sum, 0, sumBytes.Length);

            return new string(sum);
        }

        /// <summary>
        /// Creates an empty instance of the declared list type, which therefore needs a
        /// parameterless constructor, and adds each element: model elements through child deltas
        /// that find or create the model by id, other elements through GetObjectValue.
        /// </summary>
        private dynamic DeserializeList(IList _list, Type _type, Type _listElementType, ModelBase _baseModel, Dictionary<ModelBase, ConfigDelta> _deltaModelDictionary)
        {
            IList instanceList = Activator.CreateInstance(_type) as IList;
            if (typeof(ModelBase).IsAssignableFrom(_listElementType))
            {
                foreach (var element in _list)
                {
                    ModelBase newModel = null;

                    var itemDelta = new ConfigDelta(ConfigName, _listElementType);
                    itemDelta.DeserializeDeltaDictionary(element as Dictionary<string, dynamic>, ref newModel, _baseModel, _deltaModelDictionary);

                    instanceList.Add(newModel);
                }
            }
            else
            {
                foreach (var element in _list)
                {
                    instanceList.Add(GetObjectValue(_listElementType, element));
                }
            }

            return instanceList;
        }

        /// <summary>
        /// Generic argument 0 is the key type and 1 the value type; a JSON object goes to
        /// DeserializeDictionary, an array of Key and Value entries to DeserializeDictionaryList,
        /// and anything else stores null.
        /// </summary>
        private void DeserializeDictionaryProperty(string _name, Type _type, dynamic _value, ModelBase _baseModel)
        {
            if (_value == null)
            {
                object nullInstance = null;
                SetProperty(_name, nullInstance);
                return;
            }

            Type listType = _type.GetGenericArguments()[0];
            Type mapType = _type.GetGenericArguments()[1];

            // Create the list, array or other list type and populate
            dynamic instanceList = null;

            if (_value is IDictionary)
            {
                instanceList = DeserializeDictionary(_value as IDictionary, _type, listType, mapType);
            }
            else if (_value is IList)
            {
                instanceList = DeserializeDictionaryList(_value as IList, _type, listType, mapType);
            }

            SetProperty(_name, instanceList);
        }

        /// <summary>
        /// JSON object keys arrive as strings and are converted with GetObjectValue, so key 3 in
        /// text becomes 3 for an int key type; on any failure the error is logged and an empty
        /// dictionary of the declared type is returned, dropping the entries already read.
        /// </summary>
        private dynamic DeserializeDictionary(IDictionary _dictionary, Type _type, Type _keyType, Type _valueType)
        {
            try
            {
                IDictionary instanceList = Activator.CreateInstance(_type) as IDictionary;

                foreach (DictionaryEntry element in _dictionary)
                {
                    dynamic keyObj = GetObjectValue(_keyType, element.Key);
                    dynamic valueObj = GetObjectValue(_valueType, element.Value);
                    instanceList.Add(keyObj, valueObj);
                }

                return instanceList;
            }
            catch (Exception e)
            {
                NorraVio.PrintException("Config delta error", e);
                Log.WriteLine(eLog.Developer, "Failed to deserialize dictionary, " + e.Message);
                return Activator.CreateInstance(_type);
            }
        }

        /// <summary>
        /// Same as DeserializeDictionary for the array form, where each element holds Key and Value
        /// entries; a duplicate key makes Add throw and the result falls back to an empty
        /// dictionary.
        /// </summary>
        private dynamic DeserializeDictionaryList(IList _dictionaryElements, Type _type, Type _keyType, Type _valueType)
        {
            try
            {
                IDictionary instanceList = Activator.CreateInstance(_type) as IDictionary;

                foreach (IDictionary element in _dictionaryElements)
                {
                    dynamic keyObj = GetObjectValue(_keyType, element["Key"]);
                    dynamic valueObj = GetObjectValue(_valueType, element["Value"]);
                    instanceList.Add(keyObj, valueObj);
                }

                return instanceList;
            }
            catch (Exception e)
            {
                NorraVio.PrintException("Config delta error", e);
                Log.WriteLine(eLog.Developer, "Failed to deserialize dictionary, " + e.Message);
                return Activator.CreateInstance(_type);
            }
        }

        private void DeserializeValueProperty(string _name, Type _type, dynamic _value )
        {
            SetProperty(_name, GetObjectValue(_type, _value));
        }

        /// <summary>
        /// Turns a parsed JSON value into the requested type: DataContract types are written back
        /// to JSON and read again with DataContractJsonSerializer, Guid, enum, numeric, bool and
        /// string types are parsed from the value's text, a Newtonsoft JValue is unwrapped, and
        /// anything else is returned unchanged.
        /// </summary>
        private object GetObjectValue( Type _type, dynamic _value)
        {
            if (_type.GetCustomAttribute<DataContractAttribute>(true) != null)
            {
                string json = JsonHelper.SerializeObject(_value, true, true);
                using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                {
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(_type);
                    return serializer.ReadObject(ms);
                }
            }
            else
            {
                if (_type == typeof(Guid))
                {
                    return Guid.Parse(_value as string);
                }
                else if (_type.IsEnum)
                {
                    // Enum.Parse accepts a member name or a numeric string, so the numbers
                    // SerializeObject writes for enums read back.
                    return Enum.Parse(_type, _value.ToString());
                }
                else if (_type == typeof(float))
                {
                    return float.Parse(_value.ToString());
                }
                else if (_type == typeof(double))
                {
                    return double.Parse(_value.ToString());
                }
                else if (_type == typeof(int))
                {
                    return int.Parse(_value.ToString());
                }
                else if (_type == typeof(uint))
                {
                    return uint.Parse(_value.ToString());
                }
                else if (_type == typeof(bool))
                {
                    return bool.Parse(_value.ToString());
                }
                else if (_type == typeof(string))
                {
                    return _value.ToString();
                }
                else if (null != _value && _value.GetType() == typeof(Newtonsoft.Json.Linq.JValue))
                {
                    // Only reached for types not handled above, giving the raw CLR value inside
                    // the JSON token.
                    return (_value as Newtonsoft.Json.Linq.JValue).Value;
                }
                return _value;
            }
        }

        #endregion
    }
}
