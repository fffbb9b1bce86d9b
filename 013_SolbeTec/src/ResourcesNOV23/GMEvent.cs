/*
 * Models one event attached to either an object or a timeline moment, storing its drag-and-drop
 * flag, event number and type, and an optional collision object. The parent's type decides how the
 * event is named, which icon and label its DocumentLink gets, and what its code file is called,
 * for example "moment_3.gml". After loading, PostDeserialise turns the stored collision object
 * into a real GMObject from the project. During an import load it creates an empty GMObject of
 * that name when none exists. It then hands this event's pending reference patches to the parent.
 */
using Newtonsoft.Json;
using GMSCLibrary23;
using SolbeTec.ResourcesNOV23.FastSerialisation;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesNOV23
{
    [DataContract]
    public class GMEvent : ResourceBase
    {
        private bool mIsDnD;
        private int mEventNum;
        private int mEventType;
        /// <summary>
        /// Collision target. For event type 4 it falls back to the parent object when nothing is
        /// stored.
        /// </summary>
        private GMObject mCollisionObject;

        [DataMember]
        [InspectableIgnore]
        public bool isDnD
        {
            get { return GetValue(mIsDnD, "isDnD"); }
            set { SetValueAndThrowChange(value, ref mIsDnD, "isDnD"); }
        }

        [DataMember]
        [InspectableIgnore]
        public int eventNum
        {
            get { return GetValue(mEventNum, "eventNum"); }
            set { SetValueAndThrowChange(value, ref mEventNum, "eventNum"); }
        }

        [DataMember]
        [InspectableIgnore]
        public int eventType
        {
            get { return GetValue(mEventType, "eventType"); }
            set { SetValueAndThrowChange(value, ref mEventType, "eventType"); }
        }

        [DataMember]
        [InspectableReadOnly]
        [JsonConverter(typeof(ResourceLinkConverter))]
        [GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
        public GMObject collisionObjectId
        {
            get { return GetValue(mCollisionObject, "collisionObjectId"); }
            set { UpdateResourceReference(value, ref mCollisionObject, "collisionObjectId"); }
        }

        /// <summary>
        /// The label key, argument and icon are picked by parent type. The file path joins the
        /// parent's directory with GetCodePath, so an event with no parent gets no directory.
        /// </summary>
        public DocumentLink DocumentLink
        {
            get
            {
                string formatKey;
                string argument;
                string iconPath;
                if (parent is GMObject)
                {
                    string unusedName;
                    formatKey = EventNames.GetShortName(this, out unusedName, out argument);
                    iconPath = EventNames.GetEventIconPath(eventType, eventNum);
                }
                else if (parent is GMMoment)
                {
                    formatKey = "TimelineEditorModule_Moment";
                    argument = eventNum.ToString("G");
                    iconPath = "[\"dope_sheet_icon_font\", \"ds_trackpanel_event\"]";
                }
                else
                {
                    // Fallback for an event whose parent is neither an object nor a moment: a
                    // generic label showing "<Unknown>" and no icon.
                    formatKey = "_Argument0";
                    argument = "<Unknown>";
                    iconPath = null;
                }
                return new DocumentLink(this, FileIO.PathCombine(GetDirectory(), GetCodePath()), formatKey, argument, isDnD, iconPath);
            }
        }

        /// <summary>
        /// The collision object is left out of the JSON when it is the parent itself. For type 4 it
        /// is restored from the parent after load.
        /// </summary>
        public bool ShouldSerializecollisionObjectId()
        {
            return mCollisionObject != parent;
        }

        /// <summary>
        /// An event has no resource file of its own; its code file is reached through GetDirectory
        /// plus GetCodePath.
        /// </summary>
        public override string GetPath(string _name = null)
        {
            return string.Empty;
        }

        public override string GetDirectory(string _name = null)
        {
            return parent?.GetDirectory(_name);
        }

        /// <summary>
        /// Exact type checks are used here, not "is", and the result is empty when there is no
        /// project or the parent is neither type. Example: a moment parent with eventNum 3 in a
        /// non-Ecma project gives "moment_3.gml", or "moment_3.js" when isEcma is set.
        /// </summary>
        public string GetCodePath(string _name = null)
        {
            if (project != null)
            {
                if (parent?.GetType() == typeof(GMMoment))
                {
                    return "moment_" + eventNum.ToString() + (project.isEcma ? ".js" : ".gml");
                }
                if (parent?.GetType() == typeof(GMObject))
                {
                    // A supplied _name replaces the collision object's name in the generated event
                    // name; with neither of them, null is passed.
                    string objectName = _name ?? collisionObjectId?.name;
                    return EventToString.GetEventName_Simple(eventType, eventNum, objectName) + (project.isEcma ? ".js" : ".gml");
                }
            }
            return string.Empty;
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);
            if (eventType == 4 && mCollisionObject == null)
            {
                mCollisionObject = parent as GMObject;
            }
            // A collision object whose runtime type is not exactly GMObject is swapped for the
            // project's GMObject of the same name.
            if (mCollisionObject != null && typeof(GMObject) != mCollisionObject.GetType())
            {
                GMObject found = _project.FindResourceByName(mCollisionObject.name, typeof(GMObject)) as GMObject;
                // Outside an import load the lookup result is always taken, even when it is null.
                // Only an import load with no match creates a new object.
                if (found != null || !ProjectInfo.ImportLoad)
                {
                    mCollisionObject = found;
                }
                else if (found == null && ProjectInfo.ImportLoad)
                {
                    GMObject newObject = new GMObject();
                    newObject.name = mCollisionObject.name;
                    _project.AddResource(newObject);
                    _project.AddResourceToStorage(newObject, true);
                    mCollisionObject = newObject;
                }
            }
            // The parent receives this event's patch list and so deals with it together with its
            // own.
            parent?.m_refPatchList.AddRange(m_refPatchList);
        }

        public override void PostImport(GMProject _project)
        {
            base.PostImport(_project);
            // Import only applies the type-4 self-collision default; name resolution is not
            // repeated here.
            if (eventType == 4 && mCollisionObject == null)
            {
                mCollisionObject = parent as GMObject;
            }
        }
    }
}
