/*
 * Holds one event attached to a GMObject or a GMMoment, with its flags and numbers set through
 * change-raising properties. The parent's type decides the display data in DocumentLink and the
 * code file name in GetCodePath, and the parent also supplies the directory. After load or import,
 * an event whose eventType is 4 and which has no collision object gets its parent as one.
 * PostDeserialise also rebinds, by name, any collision reference that is not exactly a GMObject.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using GMSCLibrary23;
using Newtonsoft.Json;
using SolbeTec.Resources.FastSerialisation;
using SolbeTec.GMX;

namespace SolbeTec.Resources
{
	/// <summary>
	/// The GMEvent class defines a resource event, which is normally attached to a GMObject. It stores only limited
	/// data relating to that event and must be used with the GMScript class in order to define the actual event code.
	/// </summary>
	[DataContract]
	public partial class GMEvent : ResourceBase
	{
		private bool mIsDnD;
		private int mEventNum;
		private int mEventType;
		private GMObject mCollisionObject;

		[DataMember]
		[Inspector.InspectableIgnore]
		public bool isDnD
		{
			get => GetValue(mIsDnD);
			set => SetValueAndThrowChange(value, ref mIsDnD);
		}

		[DataMember]
		[Inspector.InspectableIgnore]
		public int eventNum
		{
			get => GetValue(mEventNum);
			set => SetValueAndThrowChange(value, ref mEventNum);
		}

		[DataMember]
		[Inspector.InspectableIgnore]
		public int eventType
		{
			get => GetValue(mEventType);
			set => SetValueAndThrowChange(value, ref mEventType);
		}

		[DataMember]
		[Inspector.InspectableReadOnly]
		[JsonConverter(typeof(ResourceLinkConverter))]
		[GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
		public GMObject collisionObjectId
		{
			get => GetValue(mCollisionObject);
			set => UpdateResourceReference(value, ref mCollisionObject);
		}

		public DocumentLink DocumentLink
		{
			get
			{
				string displayName, detail, iconPath;
				// Object parents take names and an icon from EventNames, moment parents get a
				// fixed label with eventNum as detail, and any other parent gets a placeholder
				// with no icon.
				if (parent is GMObject)
				{
					displayName = EventNames.GetShortName(this, out _, out detail);
					iconPath = EventNames.GetEventIconPath(eventType, eventNum);
				}
				else if (parent is GMMoment)
				{
					displayName = "TimelineEditorModule_Moment";
					detail = eventNum.ToString("G");
					iconPath = "[\"dope_sheet_icon_font\", \"ds_trackpanel_event\"]";
				}
				else
				{
					displayName = "_Argument0";
					detail = "<Unknown>";
					iconPath = null;
				}

				return new DocumentLink(this, FileIO.PathCombine(GetDirectory(), GetCodePath()), displayName, detail, isDnD, iconPath);
			}
		}

		/// <summary>
		/// Newtonsoft.Json reads this by naming convention, so a collision object equal to the
		/// parent is not written; PostDeserialise puts the parent back for eventType 4.
		/// </summary>
		public bool ShouldSerializecollisionObjectId()
		{
			return mCollisionObject != parent;
		}

		public override string GetPath(string _name = null)
		{
			return string.Empty;
		}

		public override string GetDirectory(string _name = null)
		{
			return parent?.GetDirectory(_name);
		}

		public string GetCodePath(string _name = null)
		{
			if (this.project != null)
			{
				// These are exact type checks. Example: a moment parent with eventNum 30 in a
				// non-Ecma project gives "moment_30.gml", while a parent of any other type gives
				// an empty string.
				if ( parent?.GetType() == typeof(GMMoment))
				{
					return "moment_" + eventNum.ToString() + (project.isEcma ? ".js" : ".gml");
				}
				else if (parent?.GetType() == typeof(GMObject))
				{
					// An explicit _name replaces the collision object's name in the event file
					// name, and either one may be null.
					var name = _name == null ? collisionObjectId?.name : _name;
					return EventToString.GetEventName_Simple(eventType, eventNum, name) + (project.isEcma ? ".js" : ".gml");
				}
			} 
			return string.Empty;
		}

		public override void PostDeserialise(GMProject _project)
		{
			base.PostDeserialise(_project);

			if ((this.eventType == 4) // we should have collisionObjectId
				&& (this.mCollisionObject == null))
			{
				mCollisionObject = parent as GMObject;
			}
			// Stop. Sending back wrong objects!
			if (mCollisionObject != null && typeof(GMObject) != mCollisionObject.GetType())
			{
				var foundObject = _project.FindResourceByName(mCollisionObject.name, typeof(GMObject)) as GMObject;
				// Outside an import load the lookup result is used even when it is null. During an
				// import load a missing object is replaced by a new stub GMObject of that name,
				// which is added to the project and its storage.
				if (foundObject != null || (!ProjectInfo.ImportLoad))
				{
					mCollisionObject = foundObject;
				} else if (foundObject == null && (ProjectInfo.ImportLoad))
				{
					// Automatically create Stub Object for anything you are missing
					var stubObject = new GMObject();
					stubObject.name = mCollisionObject.name;
					_project.AddResource(stubObject);
					_project.AddResourceToStorage(stubObject, true);
					mCollisionObject = stubObject;
				}
				
			}

			// This event's pending reference patches are appended to the parent's list.
			parent?.m_refPatchList.AddRange(m_refPatchList);
		}

		public override void PostImport(GMProject _project)
		{
			base.PostImport(_project);

			if ((this.eventType == 4) // we should have collisionObjectId
				&& (this.mCollisionObject == null))
			{
				mCollisionObject = parent as GMObject;
			}
		}
	}
}
