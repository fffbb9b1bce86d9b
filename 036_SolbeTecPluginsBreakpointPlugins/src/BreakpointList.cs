/*
 * Wraps a list of BreakpointDef entries in a data contract, so the whole set serializes under one
 * Breakpoints member.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SolbeTec.Plugins.BreakpointPlugins
{
  [DataContract]
  class BreakpointList
  {
    public BreakpointList()
    {
    }

    public BreakpointList(List<BreakpointDef> _list)
    {
      Breakpoints = _list;
    }

    [DataMember]
    public List<BreakpointDef> Breakpoints { set; get; }
  }
}
