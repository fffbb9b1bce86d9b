/*
 * Event resource owned by an object or a moment. It stores an event type and number, a DnD flag
 * and an optional collision object, and builds its code file name from them. After deserialisation
 * it repairs the collision reference. A collision event without a target gets its parent. A
 * reference to a subclass instance is swapped for the project's GMObject of that name. During
 * import loads, a missing object is created as a stub. Its pending reference patches are then
 * passed up to the parent.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

using System.Collections.Generic;
using System.Linq;

using SolbeTec.Inspector23;
using SolbeTec.Inspector23LTS22;
using SolbeTec.ResourcesLTS22;

namespace SolbeTec.ResourcesLTS22
{
  [System.Runtime.Serialization.DataContract]
  public class GMEvent : ResourceBase
  {
    public GMEvent() : base()
    {
    }

    [System.Runtime.Serialization.DataMember]
    [Inspector23LTS22.InspectableIgnore]
    public bool isDnD
    {
      get { return GetValue(mIsDnD); }
      set { SetValueAndThrowChange(value, ref mIsDnD); }
    }
    private bool mIsDnD;

    [System.Runtime.Serialization.DataMember]
    [Inspector23LTS22.InspectableIgnore]
    public int eventNum
    {
      get { return GetValue(mEventNum); }
      set { SetValueAndThrowChange(value, ref mEventNum); }
    }
    private int mEventNum;

    [System.Runtime.Serialization.DataMember]
    [Inspector23LTS22.InspectableIgnore]
    public int eventType
    {
      get { return GetValue(mEventType); }
      set { SetValueAndThrowChange(value, ref mEventType); }
    }
    private int mEventType;

    [System.Runtime.Serialization.DataMember]
    [Inspector23LTS22.InspectableReadOnly]
    [JsonConverter(typeof(ResourceLinkConverter))]
    public GMObject collisionObjectId
    {
      get { return GetValue(mCollisionObject); }
      set { UpdateResourceReference(value, ref mCollisionObject); }
    }
    private GMObject mCollisionObject;

    /// <summary>
    /// Json.NET ShouldSerialize hook: the collision link is written only when it names an object
    /// other than the owning parent. PostDeserialise restores the omitted self-reference for
    /// collision events.
    /// </summary>
    public bool ShouldSerializecollisionObjectId()
    {
      return (mCollisionObject != parent);
    }

    public override string GetPath(string _name = null)
    {
      return string.Empty;
    }

    public override string GetDirectory(string _name = null)
    {
      // Events have no directory of their own and use their parent's, or null without a parent.
      return parent?.GetDirectory(_name);
    }
    /// <summary>
    /// The extension is .js for ECMA projects and .gml otherwise. A moment parent gives "moment_"
    /// plus eventNum, so eventNum 5 yields moment_5.gml. An object parent goes through
    /// EventToString with _name, or the collision object's name when _name is null. No project or
    /// any other parent type gives an empty string.
    /// </summary>
    public string GetCodePath(string _name = null)
    {
      if (project != null)
      {
        if (parent?.GetType() == typeof(GMMoment))
        {
          return "moment_" + eventNum.ToString() + (project.isEcma ? ".js" : ".gml");
        }
        else if (parent?.GetType() == typeof(GMObject))
        {
          string _obj = _name == null ? collisionObjectId?.name : _name;
          return EventToString.GetEventName_Simple(eventType, eventNum, _obj) + (project.isEcma ? ".js" : ".gml");
        }
      }

      return string.Empty;
    }

    public override void PostDeserialise(GMProject _project)
    {
      base.PostDeserialise(_project);

      // A collision event saved without a target collides with its own parent object; see
      // ShouldSerializecollisionObjectId.
      if (eventType == (int)EventType.Collision && mCollisionObject == null)
        mCollisionObject = parent as GMObject;

      // When loading an object, the collision references will be to an incomplete object
      if (mCollisionObject != null && mCollisionObject.GetType() != typeof(GMObject))
      {
        GMObject refObj = _project.FindResourceByName(mCollisionObject.name, typeof(GMObject)) as GMObject;

        // When an object of that name is found, or this is not an import load, the lookup result
        // is taken even if it is null. Only an import load with no match creates a GMObject of the
        // same name and adds it to the project and its storage.
        if (refObj != null || !ProjectInfo.ImportLoad) 
        {
         mCollisionObject = refObj;
        }
        else if (refObj == null && ProjectInfo.ImportLoad) 
        {
          // only do this when loading from asset browser
          GMObject newObj = new GMObject();
          newObj.name = mCollisionObject.name;
          _project.AddResource(newObj);
          _project.AddResourceToStorage(newObj, true);
          mCollisionObject = newObj;
        }
      }

      // Reference patches gathered while this event deserialised are appended to the parent's list
      // for the parent to handle.
      if (parent != null)
        parent.m_refPatchList.AddRange(m_refPatchList);
    }
  }
}
