/*
 * Defines group resources that keep a set of target platforms per config, the audio group type
 * with its JSON upgrade step, and the event resource that ties code to an object or moment. Groups
 * store targets through the config-value helpers and register a name lookup while the project
 * loads. GMEvent builds its code file name from its parent's type and its event numbers. After
 * deserialisation it rebinds its collision object to a real GMObject found by name, and during
 * import loads it creates that object when none exists.
 */
using GMSCLibrary23;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;
using SolbeTec.ResourcesAUG23;
using Newtonsoft.Json;
using GMSCJsonLibrary23;
using Newtonsoft.Json.Linq;
using GMSCJsonLibrary23.Converters;
using GMSCJsonLibrary23.Models;
using System.Numerics;
using static SolbeTec.ResourcesAUG23.SERVICES.ResourceServices;

namespace SolbeTec.ResourcesAUG23
{
    #region GMAudioGroup
    [DataContract]
    public class GMAudioGroup : GMBaseGroup
    {
        public static string DefaultGroupName = "audiogroup_default";

        /// <summary>
        /// New groups are stamped 1.3, the version Upgrade checks against and writes.
        /// </summary>
        public GMAudioGroup()
        {
            version = new SerialiseVersion(1, 3);
        }

        /// <summary>
        /// Returns _name when given, otherwise the group's own name; GetDirectory puts every audio
        /// group under a fixed audiogroups folder.
        /// </summary>
        public override string GetPath(string? _name = null)
        {
            return _name is null ? name : _name;
        }
        public override string GetDirectory(string? _name = null)
        {
            return "audiogroups";
        }
        /// <summary>
        /// Upgrades raw JSON. For data saved before 1.3 it ORs a fixed mask into targets, keeping
        /// every bit already set, and writes targets back as a decimal string. It then stamps
        /// version 1.3 and resourceVersion and re-serialises with the default settings, so newer
        /// data passes through with only the version fields rewritten.
        /// </summary>
        public override string Upgrade(string? _object)
        {
            JObject obj = JObject.Parse(_object);

            if (loadedVersion < "1.3")
            {
                // targets is read as a long token and cast to the flags enum so the bitwise OR can
                // be applied.
                eTargetPlatforms targets = (eTargetPlatforms)(long)obj["targets"];

                targets |= (eTargetPlatforms)(-461502627246625007L);

                obj["targets"] = ((long)targets).ToString();
            }

            version = new SerialiseVersion(1, 3);

            obj["resourceVersion"] = resourceVersion;

            return JsonConvert.SerializeObject(obj, JSONSerialiseInfo.DefaultSettings);
        }
    }
    #endregion
    #region GMBaseGroup
    /// <summary>
    /// Base for groups: names must be unique, and loading registers each group for name lookup.
    /// </summary>
    [DataContract]
    public class GMBaseGroup : ResourceBase
    {
        private eTargetPlatforms mTargets = eTargetPlatforms.AllPlatforms;

        #region Properties
        [DataMember]
        public eTargetPlatforms targets
        {
            // Stored per config as a long, so the enum is cast to long for the lookup and cast
            // back on return.
            get => (eTargetPlatforms)GetConfigValue((long)mTargets);
            set => SetConfigValueAndThrowChange(value, ref mTargets);
        }
        #endregion

        public override bool NameMustBeUnique()
        {
            return true;
        }
   
        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);
            // The lookup is added only while the project is loading.
            if (ProjectInfo.IsLoading) _project?.AddResourceNameLookup(this);
        }
    }
    #endregion
    #region GMEvent
    [DataContract]
    public class GMEvent : ResourceBase, IProvideText
    {
        private bool mIsDnD = false;
        private int mEventNum = 0;
        private int mEventType = 0;
        private GMObject mCollisionObject;

        #region Properties

        [DataMember, InspectableIgnore]
        public bool isDnD
        {
            get => GetValue(mIsDnD);
            set => SetValueAndThrowChange(value, ref mIsDnD);
        }

        [DataMember, InspectableIgnore]
        public int eventNum
        {
            get => GetValue(mEventNum);
            set => SetValueAndThrowChange(value, ref mEventNum);
        }

        [DataMember, InspectableIgnore]
        public int eventType
        {
            get => GetValue(mEventType);
            set => SetValueAndThrowChange(value, ref mEventType);
        }

        [DataMember, JsonConverter(typeof(ResourceLinkConverter))]
        [GMSCSymbolicLink(typeof(SolbeTec.ResourcesAUG23.FastSerialisation.ResourceSymbolicLink))]
        [InspectableReadOnly]
        public GMObject collisionObjectId
        {
            get => GetValue(mCollisionObject);
            set => UpdateResourceReference(value, ref mCollisionObject);
        }

        #endregion

        #region IProvideText Interface

        public IReadOnlyList<string> DocumentPaths => new[] { GetCodePath() };
        public bool IsDocumentVisualized => isDnD;

        #endregion

        /// <summary>
        /// Follows Newtonsoft's ShouldSerialize convention: collisionObjectId is left out of the
        /// output when it points to the event's own parent, which PostDeserialise restores for
        /// eventType 4.
        /// </summary>
        public bool ShouldSerializecollisionObjectId() => mCollisionObject != parent;

        public override string GetPath(string? _name = null)
        {
            return string.Empty;
        }

        public override string GetDirectory(string? _name = null)
        {
            return parent?.GetDirectory(_name);
        }

        /// <summary>
        /// Example: under a GMMoment with eventNum 3 in a project that is not ECMA, the path is
        /// moment_3.gml. Under a GMObject, the name comes from EventToString using _name or the
        /// collision object's name. Any other parent, or no project, gives an empty string.
        /// </summary>
        public string GetCodePath(string? _name = null)
        {
            if(project != null)
            {
                switch(parent?.GetType().Name)
                {
                    case nameof(GMMoment):
                        return "moment_" + eventNum.ToString() + (project.isEcma ? ".js" : ".gml");
                    case nameof(GMObject):
                        string name = _name is null ? collisionObjectId?.name : _name;
                        return EventToString.GetEventName_Simple(eventType, eventNum, name) + (project.isEcma ? ".js" : ".gml");
                    default:
                        break;
                }
            }
            return string.Empty;
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);

            //Collision event has legacy workaround, setting itself as the collisionObjectId property
            //Ultimately the collision object must point to its target (eg. oFriend::Collision) id and not the Object (eg. oPlayer::Collision)
            if(eventType == 4 && mCollisionObject is null) mCollisionObject = parent as GMObject;

            // A collision object whose runtime type is not exactly GMObject is replaced by the
            // project's GMObject of the same name. If none exists during an import load, a new
            // GMObject with that name is created, added and stored. Otherwise the lookup result,
            // which may be null, is assigned.
            if (mCollisionObject is not null && mCollisionObject.GetType() != typeof(GMObject))
            {
                GMObject collisionObject = _project.FindResourceByName(mCollisionObject.name, typeof(GMObject)) as GMObject;
                if (collisionObject is null && ProjectInfo.ImportLoad)
                {
                    collisionObject = new GMObject()
                    {
                        name = mCollisionObject.name
                    };
                    _project.AddResource(collisionObject);
                    _project.AddResourceToStorage(collisionObject, true);
                    mCollisionObject = collisionObject;
                }
                else 
                    mCollisionObject = collisionObject;
            }

            //To add all GoT events in the global id
            parent?.m_refPatchList.AddRange(m_refPatchList);
        }

        /// <summary>
        /// After an import, applies the same eventType 4 fallback to the parent object, without the
        /// rebinding by name.
        /// </summary>
        public override void PostImport(GMProject _project)
        {
            base.PostImport(_project);

            //Reassignment of collision event object - considered harmless.
            if (eventType == 4 && mCollisionObject is null) mCollisionObject = parent as GMObject;
        }
    }
    #endregion
}
