using SolbeTec.Inspector23;
using System.Collections.Generic;
using System.Runtime.Serialization;
using GMSCLibrary23;

namespace SolbeTec.ResourcesJUN23;

/// <summary>
/// Object or moment event whose code lives in a separate file named from its type and number.
/// </summary>
[DataContract]
public class GMEvent : ResourceBase, IProvideText
{
    [DataMember][InspectableIgnore] public bool isDnD { get => GetValue(mIsDnD, nameof(isDnD)); set => SetValueAndThrowChange(value, ref mIsDnD, nameof(isDnD)); }
    [DataMember][InspectableIgnore] public int eventNum { get => GetValue(mEventNum, nameof(eventNum)); set => SetValueAndThrowChange(value, ref mEventNum, nameof(eventNum)); }
    [DataMember][InspectableIgnore] public int eventType { get => GetValue(mEventType, nameof(eventType)); set => SetValueAndThrowChange(value, ref mEventType, nameof(eventType)); }

    /// <summary>
    /// Omits the collision link from JSON when it points back at the owning object.
    /// </summary>
    public bool ShouldSerializecollisionObjectId()
    {
        return (mCollisionObject != this.parent);
    }

    [InspectableReadOnly]
    [DataMember]
    [Newtonsoft.Json.JsonConverter(typeof(ResourceLinkConverter))]
    [GMSCSymbolicLink(typeof(FastSerialisation.ResourceSymbolicLink))]
    public GMObject collisionObjectId
    {
        get { return this.GetValue<GMObject>(mCollisionObject, "collisionObjectId"); }
        set { this.UpdateResourceReference(value, ref mCollisionObject, "collisionObjectId"); }
    }

    bool mIsDnD = false;
    int mEventNum = 0;
    int mEventType = 0;
    GMObject mCollisionObject = null;

    public IReadOnlyList<string> DocumentPaths => new string[] { GetCodePath() };
    public bool IsDocumentVisualized => isDnD;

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
        if (project != null)
        {
            // Moment events are named by number only; object events use the event name, with
            // collision events including the target object's name.
            if (parent?.GetType() == typeof(GMMoment))
            {
                // The .js suffix here matches the object branch.
                return "moment_" + eventNum + (project.isEcma ? ".js" : ".gml");
            }
            else if (parent?.GetType() == typeof(GMObject))
            {
                string _parentName = _name == null ? collisionObjectId?.name : _name;
                return EventToString.GetEventName_Simple(eventType, eventNum, _parentName) + (project.isEcma ? ".js" : ".gml");
            }
        }
        // Events without a project, or with a parent of another type, have no code file.
        return string.Empty;
    }

    public override void PostDeserialise(GMProject _project)
    {
        base.PostDeserialise(_project);

        // Event type 4 with no target is taken to collide with its own parent object.
        if (eventType == 4)
        {
            if (mCollisionObject == null)
                mCollisionObject = parent as GMObject;
        }

        // A link still held as a non-GMObject placeholder is replaced by the real object found by
        // name.
        if (mCollisionObject != null && typeof(GMObject) != mCollisionObject.GetType())
        {
            var _res = _project.FindResourceByName(mCollisionObject.name, typeof(GMObject)) as GMObject;
            //If we found the resource successfully in the current project, or this is a normal project load, just assign it
            if (_res != null || !ProjectInfo.ImportLoad)
                mCollisionObject = _res;
            else if (_res == null && ProjectInfo.ImportLoad)
            {
                //If this is an import load it means that we are looking for an object that wasn't imported automatically
                //(This can happen because importing an event doesn't add it recursively because it is not serialised in the parent resource...
                //... so we need to manually import the object it is pointing to (if we didn't already import it)
                var retObj = new GMObject();
                retObj.name = mCollisionObject.name;
                _project.AddResource(retObj);
                _project.AddResourceToStorage(retObj, true);

                mCollisionObject = retObj;
            }
        }

        // Pending reference patches are passed to the parent so they are applied with it.
        if (parent != null) parent.m_refPatchList.AddRange(m_refPatchList);
    }

    public override void PostImport(GMProject _project)
    {
        base.PostImport(_project);

        if (eventType == 4)
        {
            if (mCollisionObject == null)
                mCollisionObject = parent as GMObject;
        }
    }
}
