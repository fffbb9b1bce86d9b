/*
 * Shows the project's code-bearing resources (scripts, objects with events, timelines with
 * moments, rooms, extensions and room UI layers) as a lazily built tree, and lets a double-click
 * ask the debugger to show a node's source. BuildTreeStructure first marks the resources to show,
 * plus every folder holding one, through BuildFilterList. BuildTree then creates the data nodes
 * and records each code node in a lookup keyed by resource or sub-resource. SelectScriptNode uses
 * that lookup when the debugger reports a source location, and so does UpdateEmptySourceNodes,
 * which on the first connection removes or greys out nodes without code. Extension function code
 * is read from files asynchronously and parsed into a static cache shared by all instances until
 * Destroy replaces it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Core.CoreOS.FileAPI;
using SolbeTec.Core.Utils;
using SolbeTec.FileAPI;
using SolbeTec.GMDebug;
using SolbeTec.GMDebug.Networking;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;
using SolbeTec.Resources;


namespace SolbeTec.Plugins.Debugger.Gadgets
{
  class Debugger_ResourceView : LazyTreeView, IDebugView
  {

    /// <summary>
    /// Layout IDs let DeactivateNode find the label and icon gadgets again by name after
    /// ConstructNode has added them.
    /// </summary>
    private readonly LayoutID m_NodeLabelId = new LayoutID("node_label");
    private readonly LayoutID m_NodeImageId = new LayoutID("node_image");

    /// <summary>
    /// Maps a sub-resource, or a top-level resource when there is none, to its data node; a later
    /// node with the same key overwrites the earlier one. Destroy sets it to null, which
    /// UpdateEmptySourceNodes checks for.
    /// </summary>
    private Dictionary<ResourceBase, ResourceDataNode> m_nodeIdMap = new Dictionary<ResourceBase, ResourceDataNode>();

    /// <summary>
    /// Static cache from extension function external name to its code text; a null or empty value
    /// means the name was looked for and not found, so that function is left out of the tree.
    /// </summary>
    static private IDictionary<string, string> m_extensionFuncCache = new Dictionary<string, string>();

    /// <summary>
    /// Keyed by type name; a deactivated resource of any other type gets no tooltip.
    /// </summary>
    private static Dictionary<string, string> ms_tooltipMap = new Dictionary<string, string>
    {
      {typeof(GMRoom).Name, "Debugger_RoomNoCode"},
      {typeof(GMObject).Name, "Debugger_ObjectNoCode"},
      {typeof(GMScript).Name, "Debugger_ScriptNoCode"},
      {typeof(GMTimeline).Name, "Debugger_TimeLineNoCode"},
      {typeof(GMExtension).Name, "Debugger_ExtensionNoCode"},
      {typeof(GMRoomUI).Name, "Debugger_RoomUINoCode"}
    };

    public Debugger_ResourceView()
    {
      // While the project is still loading, the view registers no handlers and builds no tree;
      // Reset does all of that later.
      if (!IDE.IsProjectLoadingComplete)
        return;

      CreateNodeFunc = ConstructNode;
      DebuggerManager.OnViewSource.DoEveryTime(DebuggerViewSource);
      DebuggerManager.OnConnectionChanged.DoEveryTime(DebuggerOnConnectionChanged);


      BuildTreeStructure();
      LayoutCreated();

      ShowTreeLines = true;
      HideTreeLinesAtRoot = true;

      if (m_scriptLocation != null)
        SelectScriptNode(m_scriptLocation);
    }

    /// <summary>
    /// The sub-resource is preferred because nodes that have one are recorded under it in
    /// m_nodeIdMap. Nothing is selected when no node matches, for example a room without creation
    /// code or an object itself, since only its events are recorded.
    /// </summary>
    private void SelectScriptNode(ScriptLocation _scriptlocation)
    {
      ResourceBase idToSelect = null;
      if (_scriptlocation.Subresource != null)
        idToSelect = _scriptlocation.Subresource;
      else if (_scriptlocation.Resource != null)
        idToSelect = _scriptlocation.Resource;	  


      ResourceDataNode node;
      if (idToSelect != null && m_nodeIdMap.TryGetValue(idToSelect, out node))
        SelectDataNode(node, true, false);
    }

    private ScriptLocation m_scriptLocation;

    private void DebuggerViewSource(ScriptLocation _scriptlocation)
    {
      // The location is stored even when there is no line, so Reset and the constructor can select
      // it again after a rebuild.
      m_scriptLocation = _scriptlocation;

      //File has no line number, so no need to open the sourcecode window, but remember to update whole debug treeview
      if (_scriptlocation.Line == -1 )
      return;

      SelectScriptNode(_scriptlocation);
    }

    /// <summary>
    /// The handler removes itself after the first Connected state, so empty nodes are pruned once;
    /// Reset registers it again.
    /// </summary>
    private void DebuggerOnConnectionChanged(eConnectionState _connection)
    {
      if (_connection == eConnectionState.Connected)
      {
        UpdateEmptySourceNodes();
				// When we have connected, now we have information on what code strings are valid. So no need to check for connection change again.
        DebuggerManager.OnConnectionChanged.Remove(DebuggerOnConnectionChanged);
      }
    }

    /// <summary>
    /// Set as CreateNodeFunc, so it builds the GUI node only when the tree needs one. It casts
    /// every data node to ResourceDataNode and uses the result without a null check.
    /// </summary>
    private LazyTreeViewNode ConstructNode(TreeDataNode _dataNode)
    {
      ResourceDataNode resNode = _dataNode as ResourceDataNode;
      LazyTreeViewNode node = new LazyTreeViewNode();

       GMFolder folder = resNode.Resource as GMFolder;    	

      //Folder Node
      if (folder != null)
      {        
        node.SetExpandCollapseStyleName("treeview_folder");
      }
      // Resource Node
      else 
      {
        if (resNode.ImagePath != null)
        {
          SolbeTec.GUI.Gadgets.Image image = new SolbeTec.GUI.Gadgets.Image {HandleMouseEvents = false};
          image.StyleName = "resource_icon";
          image.LayoutID = m_NodeImageId;
          image.FontImagePath = resNode.ImagePath;
          node.NodeAddGadget(image);
        }
        
        // Leaves such as scripts, events and instances get no expand arrow.
        bool hasNodes = resNode.Nodes != null && resNode.Nodes.Count > 0;
        node.HideExpandCollapse = !hasNodes;
      }            
     
      Label label = new Label();
      label.AcceptsFlow = false; // don't allow this to stretch the node.
      label.StyleName = "resource_label";
      label.LayoutID = m_NodeLabelId;
      node.NodeAddGadget(label);
      
      if (folder == null)
      {
        label.Caption = resNode.Label;
      }else{
        label.Caption = folder.name;
      }

      // A data node can be deactivated during BuildTree, before its GUI node exists, so the
      // styling is applied here when the GUI node is first built.
      if (resNode.Deactivated)
        DeactivateNode(node,resNode.Resource);


      if (folder == null)
      {
        // Only sub-resource nodes, rooms and scripts open source. The handler reads Deactivated at
        // click time, so nodes deactivated later by UpdateEmptySourceNodes also stop responding.
        if (resNode.SubResource != null || resNode.Resource.GetType() == typeof(GMRoom) || resNode.Resource.GetType() == typeof(GMScript))
        {
          node.OnMouseLeftDoubleClick.DoEveryTime((i,v,x) =>
          {
            if (resNode.Deactivated)
              return;

            if (DebuggerManager.OnViewSource.HasListeners)
            {
              DebuggerManager.OnViewSource.Throw(new ScriptLocation(resNode.Resource, resNode.SubResource) );
            }
          });
        }        
      }

      return node;
    }

    /// <summary>
    /// A node with neither a resource nor a sub-resource is not recorded, and SelectScriptNode can
    /// never find it.
    /// </summary>
    private void AddNodeLookup(ResourceDataNode _dataNode)
    {
      if (_dataNode.SubResource != null)
        m_nodeIdMap[_dataNode.SubResource] = _dataNode;
      else
      {
        if (_dataNode.Resource != null)
          m_nodeIdMap[_dataNode.Resource] = _dataNode;
      }
    }

    /// <summary>
    /// Always records the flag; the styling is applied now only if the GUI node already exists,
    /// otherwise ConstructNode applies it later.
    /// </summary>
    private void DeactivateNode(ResourceDataNode _dataNode, bool _bDeactivate = true)
    {
      _dataNode.Deactivated = _bDeactivate;
      if (_dataNode.GuiNode != null)
        DeactivateNode(_dataNode.GuiNode, _dataNode.Resource,_bDeactivate);
    }

    /// <summary>
    /// Either gadget may be missing (nodes without an icon path have no image), so both are
    /// null-checked. Reactivating clears the tooltip and uses the separate reactivated styles.
    /// </summary>
    private void DeactivateNode(TreeViewNode _node, ResourceBase _resource, bool _bDeactivate = true)
    {
      Label label = _node.FindGadget<Label>(m_NodeLabelId.Name, true);
      SolbeTec.GUI.Gadgets.Image image = _node.FindGadget<SolbeTec.GUI.Gadgets.Image>(m_NodeImageId.Name, true);

      if (_bDeactivate)
      {
        if (_resource != null)
        {
          string toolTipCaption;
          if (ms_tooltipMap.TryGetValue(_resource.GetType().Name, out toolTipCaption))
            _node.ToolTipLocalisationCaption = toolTipCaption;
        }

        if (label != null)
          label.StyleName = "label_deactivated";

        if (image != null)
          image.StyleName = "image_deactivated";
      }
      else
      {
        _node.ToolTipLocalisationCaption = null;

        if (label != null)
          label.StyleName = "label_reactivated";

        if (image != null)
          image.StyleName = "image_reactivated";
      }
    }


    /// <summary>
    /// For each recorded node, a non-empty code key that the debugger reports as having no code
    /// marks it empty; an empty or null key counts as valid. An empty sub-resource node is removed,
    /// and if that leaves its parent with no children, the parent loses its expand arrow. The
    /// parent is also deactivated, unless the removed child was a room instance. An empty top-level
    /// node is only deactivated.
    /// </summary>
    private void UpdateEmptySourceNodes()
    {
      if (m_nodeIdMap == null)
        return;

      foreach (KeyValuePair<ResourceBase, ResourceDataNode> pair in m_nodeIdMap)
      {
        bool validCode = true;
        string code = DebuggerHelpers.ResourceView.CodeKeyName(pair.Value.Resource, pair.Value.SubResource);
        if (!string.IsNullOrEmpty(code))
          validCode = DebuggerManager.ScriptHasCode(code);

        if (!validCode)
        {


          if (pair.Value.SubResource != null)
          {
            var parentNode = pair.Value.ParentNode as ResourceDataNode;
            RemoveDataNode(pair.Value);

            //Remove instances of empty resources that only have one node
            if (parentNode != null && (parentNode.Nodes == null || parentNode.Nodes.Count == 0))
            {
              if (pair.Value.SubResource.GetType() != typeof(GMRInstance))
                DeactivateNode(parentNode);

              if (parentNode.GuiNode != null)
                  parentNode.GuiNode.HideExpandCollapse = true;
            }
          }
          else
          {
            DeactivateNode(pair.Value);
          }
        }
      }
    }


    /// <summary>
    /// Rebuilds from scratch: clears nodes and the lookup, then removes each handler before adding
    /// it again so it is never registered twice. The static extension cache is kept, so functions
    /// parsed before are added again without reading files.
    /// </summary>
    public void Reset()
    {
      RemoveAllNodes();
      m_nodeIdMap = new Dictionary<ResourceBase, ResourceDataNode>();

      CreateNodeFunc = ConstructNode;
      DebuggerManager.OnViewSource.Remove(DebuggerViewSource);
      DebuggerManager.OnViewSource.DoEveryTime(DebuggerViewSource);

			// We need to listen and update valid scripts for the debugger, when connected.
      DebuggerManager.OnConnectionChanged.Remove(DebuggerOnConnectionChanged);
      DebuggerManager.OnConnectionChanged.DoEveryTime(DebuggerOnConnectionChanged);

      BuildTreeStructure();

      if (m_scriptLocation != null)
        SelectScriptNode(m_scriptLocation);
    }


    /// <summary>
    /// Two passes: the filter pass collects every resource to show, then only those are built,
    /// sorted A to Z with folders first.
    /// </summary>
    private void BuildTreeStructure()
    {
      var ids = ProjectManager.Current.GetResources(ContainerSorting.None, false);

      HashSet<ResourceBase> resMap = new HashSet<ResourceBase>();
      foreach (ResourceBase id in ids)
      {
        BuildFilterList(id, resMap);
      }

      foreach (ResourceBase id in ContainerSorting.AtoZFoldersFirst(ids.Where(_id => resMap.Contains(_id))))
        BuildTree(id, resMap, RootDataNode);
    }

    /// <summary>
    /// Builds one resource's subtree recursively. Containers that are none of the handled types get
    /// a childless node that is not in the lookup; non-containers such as scripts are recorded
    /// directly.
    /// </summary>
    private void BuildTree(ResourceBase _resId, HashSet<ResourceBase> _resMap, TreeDataNode _parentNode)
    {
      ResourceBase res = _resId;
      string resIcon = ResourcesHelper.GetResourceIcon(_resId);

      ResourceDataNode node = new ResourceDataNode(_resId, null, res.name, resIcon);
      if (res is IResourceContainer)
      {
        GMFolder folder = res as GMFolder;

        if (folder != null)
        {
          foreach (ResourceBase idRef in ContainerSorting.AtoZFoldersFirst(from _idRef in folder.GetResources(ContainerSorting.None, false) where _resMap.Contains(_idRef) select _idRef))
          {
            BuildTree(idRef, _resMap, node);
          }
        }
        else
        {

          GMObject go = res as GMObject;
          if (go != null)
          {
            // The key orders events by type, then by number, as long as eventNum stays below 1000;
            // type 2 number 5 gives 2005 and sorts before type 3 number 0, which gives 3000.
            foreach (GMEvent e in go.eventList.OrderBy(_evnt => (_evnt.eventType * 1000) + _evnt.eventNum))
            {
              string evName = ResourcesHelper.GetLocalisedShortName(e);
              string imgPath = EventNames.GetEventIconPath(e.eventType, e.eventNum);
              ResourceDataNode evnode = new ResourceDataNode(_resId, e, evName, imgPath);
              AddDataNode(evnode, node);
              AddNodeLookup(evnode);
            }
          }
          else
          {
            GMTimeline timeLine = res as GMTimeline;
            if (timeLine != null)
            {
              foreach (GMMoment mom in timeLine.momentList)
              {
                // Moment nodes are keyed by the moment's event, so selection and code checks go by
                // that event.
                ResourceDataNode evnode = new ResourceDataNode(_resId, mom.evnt, string.Format(Language.GetString("Debugger_TimelineMoment"), mom.moment), null);
                AddDataNode(evnode, node);
                AddNodeLookup(evnode);
              }
            }
            else
            {
              GMRoom room = res as GMRoom;
              if (room != null)
              {
                // A room with no creation code file is greyed out and not recorded, but its
                // instances with creation code are still listed beneath it.
                if (string.IsNullOrEmpty(room.creationCodeFile))
                {
                  DeactivateNode(node);
                }
                else
                {
                  AddNodeLookup(node);
                }

                var instances = room.AllInstances().Where(_inst => _inst.hasCreationCode);
                foreach (GMRInstance inst in instances)
                {
                  ResourceDataNode instNode = new ResourceDataNode(_resId, inst, inst.name, null);
                  AddDataNode(instNode, node);
                  AddNodeLookup(instNode);
                }
              }
              else
              {
                GMExtension extension = res as GMExtension;
                if (extension != null)
                {
                  AddExtensionScriptNodes(extension, node);
                }
                else
                {
                  GMRoomUI ui = res as GMRoomUI;
                  if (ui != null)
                  {


                    // A room UI layer with no instances that have creation code is shown greyed
                    // out rather than hidden.
                    var scripts = ui.allInstances.Where(_inst => _inst.hasCreationCode);
                    if (scripts.Any())
                    {
                      foreach (GMRInstance inst in scripts)
                      {
                        ResourceDataNode scriptNode = new ResourceDataNode(_resId, inst, inst.name, null);
                        AddDataNode(scriptNode, node);
                        AddNodeLookup(scriptNode);
                      }
                    }
                    else
                    {
                      DeactivateNode(node);
                    }
                  }
                }
              }
            }
          }
        }
      }
      else
      {
        AddNodeLookup(node);
      }

      // The node is attached to its parent only after its children have been added.
      AddDataNode(node, _parentNode);
    }


    /// <summary>
    /// Post-order walk: a resource is kept if it qualifies itself or any descendant does, so a
    /// folder appears only when something inside it qualifies. The |= evaluates every child, so all
    /// qualifying descendants are recorded, not just the first.
    /// </summary>
    private bool BuildFilterList(ResourceBase _resId, HashSet<ResourceBase> _resMap)
    {
      bool include = false;
      ResourceBase res = _resId;

      if (IncludeResource(res))
        include = true;

      IResourceContainer resContainer = res as IResourceContainer;
      if (resContainer != null && resContainer.ContainsChildren())
      {
        var ids = resContainer.GetResources(ContainerSorting.None, false);
        foreach (ResourceBase subresId in ids)
        {
          include |= BuildFilterList(subresId, _resMap);
        }
      }

      if (include)
      {
        _resMap.Add(_resId); 
      }

      return include;
    }


    /// <summary>
    /// Scripts, rooms, extensions and room UI layers always qualify; objects need at least one
    /// event and timelines at least one moment.
    /// </summary>
    private bool IncludeResource(ResourceBase _res)
    {
      if (_res as GMScript != null)
        return true;

      GMObject go = _res as GMObject;
      if (go != null && go.eventList.Any() == true)
        return true;

      GMTimeline timeline = _res as GMTimeline;
      if (timeline != null && timeline.momentList.Any() == true)
        return true;
 
      
      GMRoom room = _res as GMRoom;
      if (room != null)
        return true;

      GMExtension ext = _res as GMExtension;
      if (ext != null)
        return true;

      GMRoomUI ui = _res as GMRoomUI;
      if (ui != null)
        return true;

      return false;
    }

    /// <summary>
    /// Keyed by the function, so a debugger location naming that function selects this node.
    /// </summary>
    private void AddExtensionScriptNode(GMExtension _ext, GMExtensionFunction _func, ResourceDataNode _parentNode)
    {
      ResourceDataNode node = new ResourceDataNode(_ext, _func, _func.name, null);
      AddDataNode(node, _parentNode);
      AddNodeLookup(node);
    }

    /// <summary>
    /// Only functions with both a name and an external name are considered. A cached function is
    /// added at once, or skipped if its code is empty. The first uncached function in a file starts
    /// an asynchronous read of that function's resource file, and later uncached functions in the
    /// same file are queued in pendingFuncs and resolved in the read callback. Functions found
    /// synchronously can therefore appear before those found by the read.
    /// </summary>
    private void AddExtensionScriptNodes(GMExtension extension, ResourceDataNode node)
    {

      Dictionary<GMExtensionFile, IList<GMExtensionFunction>> pendingFuncs = new Dictionary<GMExtensionFile,IList<GMExtensionFunction>>();

      //Deactivate the node until one function has been sucessfully found
      DeactivateNode(node);

      foreach (GMExtensionFile file in extension.files)
      {
        bool foundLoadFileInfo = false;

        foreach (GMExtensionFunction func in file.functions)
        {
          if (string.IsNullOrEmpty(func.name) == false && string.IsNullOrEmpty(func.externalName) == false)
          {

            //Check is we have already found the code - if its empty, it wasn't found in the file, so don't bother to add to tree view - to keep hierarchy clean.
            string code;
            if (m_extensionFuncCache.TryGetValue(func.externalName, out code))
            {
              if (string.IsNullOrEmpty(code))
                continue;

              AddExtensionScriptNode(extension, func, node);
              DeactivateNode(node, false);
            }
            else
            {
              if (foundLoadFileInfo == false)
              {
								foundLoadFileInfo = true;

                string resFile = DebuggerHelpers.GetResourceFilename(extension, func);

                // Copies captured by the callback, so it refers to this iteration's function and
                // file.
                GMExtensionFunction func1 = func;
                GMExtensionFile file1 = file;
                ReadFile(resFile, (_content, _success) =>
                {
                  if (_success == false)
                    return;


                  ParseExtensionFile(_content);

                  string extCode;
                  if (m_extensionFuncCache.TryGetValue(func1.externalName, out extCode))
                  {
                    DebuggerHelpers.SaveExtensionFunction(func1, extCode);

                       if (string.IsNullOrEmpty(extCode) == false)
                      {
                      AddExtensionScriptNode(extension, func1, node);
                      DeactivateNode(node, false);
                      }
                  }
                  else
                  {
                    // Storing null records that the name was searched for, so later builds skip it
                    // without reading the file again.
                    m_extensionFuncCache[func1.externalName] = null;
                  }

                  // Functions queued for this file during the loop are resolved from the same
                  // parse, with the same rules as the first function.
                  if (pendingFuncs.ContainsKey(file1))
                  {
                    foreach (GMExtensionFunction pendingFunc in pendingFuncs[file1])
                    {
                      if (m_extensionFuncCache.TryGetValue(pendingFunc.externalName, out extCode))
                      {
                        DebuggerHelpers.SaveExtensionFunction(pendingFunc, extCode);


                         if (string.IsNullOrEmpty(extCode) == false)
                        {

                        AddExtensionScriptNode(extension, pendingFunc, node);
                        DeactivateNode(node, false);
                        }
                      }
                      else
                      {
                        m_extensionFuncCache[pendingFunc.externalName] = null;
                      }
                    }

                  }

                });
              }
              else
              {
                if (pendingFuncs.ContainsKey(file) == false)
                  pendingFuncs[file] = new List<GMExtensionFunction>();

                pendingFuncs[file].Add(func);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Checks that the file exists, then reads it as text. _complete gets false on a missing file,
    /// a read error or a failed existence check. Content comes from an "as string" cast, so it is
    /// null if the result is not a string.
    /// </summary>
    static private void ReadFile(string _path, Action<string,bool> _complete)
    {
      FileSystem.FileExists(_path, (_r, _d) =>
      {
        if ((FileError)_r == FileError.OK)
        {
          FileSystem.ReadText(_path,
          (_result, _data) =>
          {
            string content = _result as string;

            _complete(content,true);
          },
          (_error, _result, _data) =>
          {
            _complete(null,false);
          });
        }
        else
        {
          _complete(null,false);
        }
      }, (i, v, x) => _complete(null, false));
    }

    /// <summary>
    /// Splits the text into sections that each start with a line beginning "#define"; the rest of
    /// that line, trimmed, is the function name, and the following lines until the next header are
    /// its code. For "#define a", "x", "#define b", "y", it stores a as "x" plus a newline and b as
    /// "y" plus a newline. Lines before the first header are dropped. Existing entries are never
    /// overwritten, so the first definition of a name wins, across files too, since the cache is
    /// static.
    /// </summary>
    static private void ParseExtensionFile(string _content)
    {
			using (StringReader stringReader = new StringReader(_content))
			{
				string line;
				string funcName = null;
				StringBuilder codeLines = new StringBuilder();

				while ((line = stringReader.ReadLine()) != null)
				{
					// Case-sensitive and anchored at the line start, so an indented "#define"
					// counts as code.
					if(line.StartsWith("#define"))
					{
						if(string.IsNullOrEmpty(funcName) == false && m_extensionFuncCache.ContainsKey(funcName) == false)
						{
						m_extensionFuncCache[funcName] = codeLines.ToString();
						}

						codeLines = new StringBuilder();
						funcName = line.Remove(0,"#define".Length).Trim();
					}
					else
					{
						codeLines.AppendLine(line);
					}
				}

				// The last section has no following header to flush it, so it is saved here.
				if(string.IsNullOrEmpty(funcName) == false && m_extensionFuncCache.ContainsKey(funcName) == false)
				{
					m_extensionFuncCache[funcName] = codeLines.ToString();
				}
			}
    }

    /// <summary>
    /// Unregisters both handlers and drops the lookup, so UpdateEmptySourceNodes does nothing
    /// afterwards.
    /// </summary>
    public override void Destroy()
    {
      DebuggerManager.OnViewSource.Remove(DebuggerViewSource);
      DebuggerManager.OnConnectionChanged.Remove(DebuggerOnConnectionChanged);
      m_nodeIdMap = null;
	
	// Remove all the cache held in this session. This cache is no longer useful etc. Happens when we close the project. 
	// We could cache it outside of session, to speed up, but that could lead to corruption and risk of corrupt projects by cached yyexts.
      m_extensionFuncCache = new Dictionary<string, string>();

      base.Destroy();
    }


    /// <summary>
    /// Resource is always the top-level resource. SubResource is an event, a moment's event, an
    /// instance or an extension function, or null. Deactivated holds the state until ConstructNode
    /// builds the GUI node.
    /// </summary>
    class ResourceDataNode : TreeDataNode
    {
      public string Label;
      public string ImagePath;
      public ResourceBase Resource;
      public ResourceBase SubResource;
      public bool Deactivated;

      public ResourceDataNode()
      {}

      public ResourceDataNode(ResourceBase _resId, ResourceBase _subId, string _label, string _imagePath)
      {
        this.Resource = _resId;
        this.SubResource = _subId;
        this.Label = _label;
        this.ImagePath = _imagePath;
      }
    }
  }
}
