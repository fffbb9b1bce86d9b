using System.Runtime.Serialization;
using SolbeTec.GMDebug;
using SolbeTec.GUI;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.BreakpointPlugins
{
  /// <summary>
  /// Serialisable breakpoint record. Resources are stored by name and resolved again on load.
  /// </summary>
  [DataContract]
  public class BreakpointDef
  {
    private ResourceBase mSubResource = null;

    [DataMember]
    public int LineNumber { get; set; }

    // this is the full path and filename of the document the breakpoint is set in
    [DataMember]
    public string Filename { get; set; }

    public ResourceBase Resource { get; set; }
    public ResourceBase SubResource
    {
      get { return mSubResource; }
      set
      {
        mSubResource = value;
        // The name is kept in step so the sub-resource can be found again after deserialisation.
        SubResourceName = mSubResource?.name;
      }
    }

    [DataMember]
    public string SubResourceName { get; set; }
    public bool ShouldSerializeSubResourceName() { return !string.IsNullOrEmpty(SubResourceName); }

    public string Name;
    public int BreakpointId;

    private bool m_disabled;

    /// <summary>
    /// Shared counter behind BreakpointId; the pre-increment makes the first id 1.
    /// </summary>
    private static int ms_breakpointId;

    [DataMember]
    public string ResourceName
    {
      get { return Resource?.name; }
      // Looks the name up in the current project, so deserialising needs an open project.
      set { Resource = ProjectInfo.Current.FindResourceByName(value, null); }
    }

    //Breakpoint condition
    [DataMember]
    public string Condition { get; set; } = null;
    /// <summary>
    /// To save space, don't save the condition if it's null.
    /// </summary>
    public bool ShouldSerializeCondition() { return Condition != null; }

    /// <summary>
    /// The event index the breakpoint is located in. This property is used for event child nodes of scripts, and allows distinguishing
    /// them apart, as they will all have the same parent.
    /// </summary>
    [DataMember]
    public int EventIndex { get; set; } = -1;

    /// <summary>
    /// To save space, don't save the eventIndex if it's -1.
    /// </summary>
    public bool ShouldSerializeEventIndex() { return EventIndex >= 0; }

    [DataMember]
    public bool Disabled
    {
      get { return m_disabled; }
      set
      {
        // Do nothing if the value hasn't actually changed
        if (m_disabled == value)
        {
          return;
        }

        m_disabled = value;

        // We still have the breakpoint defined in game, so just update the breakpoint status
        if (!IDE.Debugging)
        {
          return;
        }

        // A breakpoint that cannot be mapped to a script location cannot be sent to the debugger.
        ScriptLocation loc = BreakpointManager.BreakpointToScriptLocation(this);
        if (loc == null)
        {
          return;
        }

        // While debugging, disabling removes the breakpoint from the running game and enabling
        // adds it again.
        if (m_disabled)
        {
          if (DebuggerManager.OnBreakpointRemoved.HasListeners)
          {
            DebuggerManager.OnBreakpointRemoved.Throw(loc);
          }
        }
        else
        {
          if (DebuggerManager.OnBreakpointAdded.HasListeners)
          {
            DebuggerManager.OnBreakpointAdded.Throw(loc);
          }
        }
      }
    }

    /// <summary>
    /// Only true is written; a missing value reads back as enabled.
    /// </summary>
    public bool ShouldSerializeDisabled() { return Disabled; }

    public GUIBase Gadget { get; set; }

    /// <summary>
    /// The resource of the document that this breakpoint should have a view to.
    /// If the breakpoint's SubResource is non-null then the node will be considered a script, for which this method will return
    /// the SubResource. SubResource is null in all legacy content.
    /// </summary>
    public ResourceBase DocResource
    {
      get { return SubResource ?? Resource; }
    }

    public BreakpointDef(string _document, ResourceBase _resource, ResourceBase _subresource, int _lineNum)
    {
      LineNumber = _lineNum;
      Filename = _document;
      Resource = _resource;
      SubResource = _subresource;
      // The flag is already false, so this assignment sends no debugger event.
      Disabled = false;
      BreakpointId = ++ms_breakpointId;
    }

    public void AssignId()
    {
      BreakpointId = ++ms_breakpointId;
    }

    /// <summary>
    /// Sorts by file name first and then by line number. Throws if Filename is null.
    /// </summary>
    public int CompareTo(BreakpointDef bp)
    {
      var cmp = Filename.CompareTo(bp.Filename);
      if (cmp != 0)
      {
        return cmp;
      }

      else
      {
        return LineNumber.CompareTo(bp.LineNumber);
      }
    }

    public override string ToString()
    {
      return $"Line:{LineNumber} File:{Filename} Resource:{Resource?.name} SubRes:{SubResource?.name}";
    }
  }
}
