/*
 * Turns compiler and syntax-checker error text into Result records that point at a project
 * resource and, where possible, at the event, room instance, timeline moment or extension function
 * inside it. ParseCompileError splits a " : "-separated line and passes the runner name through
 * GetItemAndLine and GetResourceInfoFromRunnerName to get the item name and a localisation key. It
 * looks the name up in the user project, then in forced prefab projects, and hands off by name
 * prefix to the object, instance, timeline or extension parsers. ParseSyntaxError does the same
 * for a slash-separated file path. Every method is static and reads the project state only through
 * ProjectInfo and ResourcesHelper.
 */
using SolbeTec.Core.Utils;
using EventToString = SolbeTec.GMX.EventToString;
using SolbeTec.Resources;
using SolbeTec.Utils;
using static SolbeTec.Utils.SearchReplace;

using System;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace SolbeTec.Plugins.ErrorParsing
{
  public class CommonErrorParsing
  {
    // this function takes a string that represents the type of object that the
    // warning has come from, and extracts the information that is needed about the
    // event or collision that was involved
    public static void GetEventInfoFromAssetCompiler(string _event, out int _type, out int _subType, out GMObject _collisionObjectId)
    {
      // _event must contain an underscore, or Substring(0, -1) throws. The split is at the first
      // underscore only, so "Collision_my_obj" gives type "Collision" and name "my_obj", keeping
      // underscores in the name.
      string eventType = _event.Substring(0, _event.IndexOf('_'));
      string eventName = _event.Substring(_event.IndexOf('_') + 1);

      _collisionObjectId = null;

      _subType = 0;

      // Get the event type and sub-type
      _type = EventToString.GetEventNumFromString(eventType);
      
      // Type 4 is handled as a collision: the part after the underscore is an object name. It is
      // resolved in the user project first, then in prefab projects, where only an exact GMObject
      // match is accepted.
      if (_type == 4)
      {
        // Get the resource or Guid
        _collisionObjectId = ResourcesHelper.RetrieveResourceByName(eventName) as GMObject;
        if (_collisionObjectId == null)
        {
          _collisionObjectId = FindResourceInPrefab(eventName, out _, typeof(GMObject)) as GMObject;
        }
      }
      else
      {
        // A non-numeric suffix makes TryParse leave _subType at 0.
        int.TryParse(eventName, out _subType);
      }

      // Sanitize these values
      switch (_type)
      {
        // Create,Destroy
        case 0:
        // For Create and Destroy any numeric suffix is ignored, so the subtype compared against
        // the object's events is always 0.
        case 1:
          _subType = 0;
          break;
      }
    }

    // gets the item name from a runner name, and the line number
    public static string GetItemAndLine(string _info, out string _line, out string _type)
    {
      string itemname = "";
      _type = "";

      // get the bit up to the first ( character
      string[] infoResult = _info.Split('(');
      // For "gml_Script_foo(12)" this is "gml_Script_foo", and the text between "(" and ")"
      // becomes the line, "12".
      string trimmedinfo = infoResult[0];

      // If infoResult's length is 1, or less, then ( is not found in _info;
      // therefore, there is no line number
      if (1 >= infoResult.Length)
      {
        // With no "(" the line is "0" and both the item name and the type stay empty.
        _line = "0";
        return itemname;
      }

      // get the line number
      string[] lineResult = infoResult[1].Split(')');
      string linenumber = lineResult[0];
      int linenum;
      // A non-numeric line parses to 0, so _line is always an integer string, which int.Parse in
      // ParseCompileError depends on.
      int.TryParse(linenumber, out linenum);
      _line = linenum.ToString();

      // strip the runner name up
      itemname = GetResourceInfoFromRunnerName(trimmedinfo, out _, out _type);

      return itemname;
    }

    /// <summary>
    /// Returns the bare item name and sets _type to a localisation key for its kind. _subinfo gets
    /// a detail such as the event word, "Collision", or the instance or moment part. An
    /// unrecognised prefix returns "" with an empty key.
    /// </summary>
    public static string GetResourceInfoFromRunnerName(string _info, out string _subinfo, out string _type)
    {
      _subinfo = "";
      _type = "";
      string itemname = "";

      // branch out to deal with the different types of names
      if (_info.StartsWith("gml_GlobalScript_"))
      {
        _type = "CompileError_Script";
        // Element [0] is the text after the prefix, up to any later repeat of the same prefix.
        itemname = _info.Split(new string[] { "gml_GlobalScript_" }, StringSplitOptions.RemoveEmptyEntries)[0];
      }
      else if (_info.StartsWith("gml_Script_"))
      {
        _type = "CompileError_Script";
        itemname = _info.Split(new string[] { "gml_Script_" }, StringSplitOptions.RemoveEmptyEntries)[0];
      }
      else if (_info.StartsWith("gml_Object_"))
      {
        _type = "CompileError_Object";

        itemname = _info.Split(new string[] { "gml_Object_" }, StringSplitOptions.RemoveEmptyEntries)[0];

        // This is mad, but if there's a collision event for another object, then it
        // fails to parse correctly.
        //
        // Collision events look like "gml_Object_objA_Collision_0000000000000000000000000000000000000000000000000000000000003F_Create"
        // And a normal event looks like "gml_Object_objA_Create_0"
        // But... there can be numbers in the objB section

        // So look for the "_Collision_" and see if it's a complete match for an object
        int index = 0;
        // Only the first "_Collision_" is tested. For "objA_Collision_objB" the candidate is
        // "objA", and it is accepted only if it names a GMObject. Otherwise the name falls through
        // to the regular event parsing below.
        int collisionIndex = itemname.IndexOf("_Collision_", index);
        if (collisionIndex != -1)
        {
          string possibleObject = itemname.Substring(0,collisionIndex);
          // A prefab package prefix is stripped before the lookup, and names without one are
          // searched in the user project. The ?. tolerates a null project.
          GMProject ownerProject = IdentifyPrefabProject(possibleObject, out string objectName) ?? ProjectInfo.UserProject;
          ResourceBase objectResource = ownerProject?.FindResourceByName(objectName);

          if (objectResource is GMObject)
          {
            _subinfo = "Collision";
            return possibleObject;
          }
        }

        // if we've got here then we've got a regular error! yay!
        int endObjectName = itemname.LastIndexOf('_');
        string remainingName = itemname.Substring(0, endObjectName);
        int endRemainingName = remainingName.LastIndexOf('_');
        while (0 < endRemainingName)
        {
          _subinfo = remainingName.Substring(endRemainingName + 1);
          remainingName = remainingName.Substring(0, endRemainingName);
          if (-1 != EventToString.GetEventNumFromString(_subinfo))
          {
            GMProject? ownerProjectForLength = IdentifyPrefabProject(remainingName, out string trimmedName) ?? ProjectInfo.UserProject;
            bool findObjByName = ownerProjectForLength?.FindResourceByName(trimmedName) != null;

            // When the text left of the event word is not a resource in the owning project, the
            // cut is placed just after that underscore rather than on it.
            if (!findObjByName)
            {
              endObjectName = 0 < endRemainingName ? endRemainingName + 1 : remainingName.Length;
            }
            else
            {
              endObjectName = endRemainingName;
            }

            // Setting -1 stops the loop after the first recognised event word.
            endRemainingName = -1;
          }
          else
          {
            endRemainingName = remainingName.LastIndexOf('_');
          }
        }
        itemname = itemname.Substring(0, endObjectName);
      }
      else if (_info.StartsWith("gml_Room_"))
      {
        _type = "CompileError_RoomCode";
        string[] parts = _info.Split(new string[] { "gml_Room_" }, StringSplitOptions.RemoveEmptyEntries);
        string roomCodeName = parts[0];
        // Assumes the "_Create" suffix is present: "rm1_Create" becomes "rm1".
        itemname = roomCodeName.Substring(0, roomCodeName.Length - "_Create".Length);
      }
      else if (_info.StartsWith("gml_RoomCC_"))
      {
        // "gml_RoomCC_rm1_0_Create" gives _subinfo "rm1_0_Create" and item "rm1". The number
        // between them is the instance index that ParseInstanceError reads. Any other suffix
        // leaves the item name and type empty.
        if (_info.EndsWith("_Create"))
        {
          _type = "CompileError_RoomInstance";
          string[] parts = _info.Split(new string[] { "gml_RoomCC_" }, StringSplitOptions.RemoveEmptyEntries);
          _subinfo = parts[0];
          itemname = _subinfo.Substring(0, _subinfo.Length - "_Create".Length);
          itemname = itemname.Substring(0, itemname.LastIndexOf('_'));
        }
        else if (_info.EndsWith("_PreCreate"))
        {
          _type = "CompileError_RoomInstanceVariables";
          string[] parts = _info.Split(new string[] { "gml_RoomCC_" }, StringSplitOptions.RemoveEmptyEntries);
          _subinfo = parts[0];
          itemname = _subinfo.Substring(0, _subinfo.Length - "_PreCreate".Length);
          itemname = itemname.Substring(0, itemname.LastIndexOf('_'));
        }
      }
      else if (_info.StartsWith("[V]Shader_"))
      {
        _type = "CompileError_Vertex";
        itemname = _info.Split(new string[] { "[V]Shader_" }, StringSplitOptions.RemoveEmptyEntries)[0];
      }
      else if (_info.StartsWith("[F]Shader_"))
      {
        _type = "CompileError_Fragment";
        itemname = _info.Split(new string[] { "[F]Shader_" }, StringSplitOptions.RemoveEmptyEntries)[0];
      }
      else if (_info.StartsWith("Timeline_"))
      {
        _type = "CompileError_Timeline";
        string[] parts = _info.Split(new string[] { "Timeline_" }, StringSplitOptions.RemoveEmptyEntries);
        _subinfo = parts[0];
        // "Timeline_tl1_3" gives _subinfo "tl1_3" and item "tl1"; the trailing number is the
        // moment.
        itemname = _subinfo.Substring(0, _subinfo.LastIndexOf('_'));
      }
      return itemname;
    }

    /// <summary>
    /// A prefab's prefix is its package id and version, with '.' and '-' turned into '_', plus a
    /// trailing '_'. For example, "pkg.a-1" gives "pkg_a_1_". The first prefab whose prefix starts
    /// _name wins, and _trimmedName drops that prefix. Without a match it returns null and
    /// _trimmedName equals _name.
    /// </summary>
    private static GMProject IdentifyPrefabProject(string _name, out string _trimmedName)
    {
      _trimmedName = _name;

      foreach (GMProject prefabProject in ProjectInfo.Current.ForcedPrefabProjectReferences.OfType<GMProject>())
      {
        string prefabPrefix = prefabProject.mPrefabMetadata.PackageIdAndVersion.Replace(".", "_").Replace("-", "_") + "_";
        if (_name.StartsWith(prefabPrefix))
        {
          _trimmedName = _name.Substring(prefabPrefix.Length);
          return prefabProject;
        }
      }

      return null;
    }

    /// <summary>
    /// Returns the first prefab resource with this name whose runtime type equals resType exactly,
    /// so subclasses do not match. A null resType accepts any type. prefabProject stays null when
    /// nothing matches.
    /// </summary>
    private static ResourceBase FindResourceInPrefab(string name, out GMProject prefabProject, Type resType = null)
    {
      prefabProject = null;

      foreach (GMProject project in ProjectInfo.Current.ForcedPrefabProjectReferences.OfType<GMProject>())
      {
        ResourceBase sprite = project?.FindResourceByName(name);
        if (sprite != null)
        {
          if (sprite.GetType() == resType || resType == null)
          {
            prefabProject = project;
            return sprite;
          }
        }
      }

      return null;
    }
    
    public static Result ParseCompileError(string _line, out string _objType, out GMProject _prefabProject)
    {
      _objType = "";
      _prefabProject = null;

      // The expected shape is "prefix : runnerName(line) : context", optionally followed by " :
      // detail". With fewer than three parts there is nothing to locate, so the method returns
      // null.
      string[] locators = _line.Split(new string[] { " : " }, StringSplitOptions.RemoveEmptyEntries);

      // There's a blatant disconnect in our script resources in that there are both actual
      // script assets (i.e. the global ones in the scripts directory) and script objects that
      // get copied into the output directory in the asset compiler... some pretty bad hackery
      // here to sort that out. If we have either one of the "script" error types then we want
      // to link into the global script asset!
      // So what we do is store the name in the Result and then if the asset exists it'll get
      // redirected.

      if (locators.Length < 3)
      {
        return null;
      }

      string runnerScriptName = locators[1];
      string scriptnamenoline = runnerScriptName.Split('(')[0];

      string linenumber, endItemName;
      // endItemName receives the localisation key chosen by GetResourceInfoFromRunnerName. It is
      // used to format result.name and is returned as _objType.
      string itemName = GetItemAndLine(runnerScriptName, out linenumber, out endItemName);

      string context = locators[2];
      string contextDetail = locators.Length > 3 ? locators[3] : null;

      Result result = new Result();

      string processedItemName;

      ResourceBase resource = ResourcesHelper.RetrieveResourceByName(itemName);
      if (resource != null)
      {
        result.resource = resource;
      }
      else
      {
        // Only when the user project has no match is a prefab prefix tried. The prefix is then
        // removed from itemName, runnerScriptName and the local copy of _line. This matters
        // because the object, instance and timeline parsers skip result.name.Length + 1 characters
        // of the runner name, which only lines up with the unprefixed name.
        GMProject prefabProject = IdentifyPrefabProject(itemName, out processedItemName);
        if (prefabProject != null)
        {
          _prefabProject = prefabProject;
          _line = _line.Replace(itemName, processedItemName);
          runnerScriptName = runnerScriptName.Replace(itemName, processedItemName);
          itemName = processedItemName;

          resource = prefabProject.FindResourceByName(processedItemName);
          if (resource != null)
          {
            result.resource = resource;
          }
        }
      }

      result.name = itemName;
      result.DnDHash = contextDetail;
      result.script = scriptnamenoline;
      // Cannot fail to parse, because GetItemAndLine always yields an integer string.
      int linenum = int.Parse(linenumber);
      int charnum;
      string matched = "";
      
      if (scriptnamenoline.StartsWith("gml_Script") || scriptnamenoline.StartsWith("gml_GlobalScript"))
      {
        result.type = ResultType.SCRIPTERROR;
      }
      else if (scriptnamenoline.StartsWith("gml_Object"))
      {
        result.type = ResultType.OBJECTERROR;
        // Receives the runner name still carrying "(line)", which ParseObjectError cuts off
        // itself.
        ParseObjectError(runnerScriptName, _object: resource as GMObject, _result: result);
      }
      else if (scriptnamenoline.StartsWith("[V]Shader"))
      {
        result.type = ResultType.VERTEXERROR;

        if (result.resource == null)
        {
          // The shader fallback searches prefab projects for a GMShader and overwrites
          // _prefabProject with the project found, which is null when none is found.
          result.resource = FindResourceInPrefab(result.name, out _prefabProject, typeof(GMShader));
        }

        linenum--;  // For some reason, the VS shader errors are off by one.
      }
      else if (scriptnamenoline.StartsWith("[F]Shader"))
      {
        result.type = ResultType.FRAGMENTERROR;

        if (result.resource == null)
        {
          result.resource = FindResourceInPrefab(result.name, out _prefabProject, typeof(GMShader));
        }

        linenum--;  // For some reason, the FS shader errors are off by one.
      }
      else if (scriptnamenoline.StartsWith("gml_RoomCC"))
      {
        result.type = ResultType.INSTANCEERROR;
        ParseInstanceError(runnerScriptName, result);
      }
      else if (scriptnamenoline.StartsWith("gml_Room"))
      {
        result.type = ResultType.ROOMERROR;
      }
      else if (scriptnamenoline.StartsWith("Timeline"))
      {
        result.type = ResultType.TIMELINEERROR;
        // The compile path uses the list-position variant of the timeline parser, not
        // ParseTimelineError.
        ParseGMATimelineError(runnerScriptName, resource as GMTimeline, result);
      }
      else if (scriptnamenoline.StartsWith("Extension"))
      {
        // Extension errors return before line, context and localisation are set.
        // ParseExtensionError fills in its own fields.
        ParseExtensionError(_line, result);
        return result;
      }

      // Compile errors carry no column, so the character is 0 and nothing is recorded as matched.
      charnum = 0;

      result.lineNum = linenum;
      result.charNum = charnum;
      result.matched = matched;
      result.context = context;
      // The current name, including any label a sub-parser built, becomes the argument of the key
      // from GetResourceInfoFromRunnerName.
      result.name = Language.GetString(endItemName, result.name);
      _objType = endItemName;

      return result;
    }
    
    public static string StripProjectPath(string _filename)
    {
      // After collapsing, a path beginning with "${project_dir}" loses that token and the one
      // separator after it, and backslashes become "/".
      _filename = MacroExpansion.Collapse("project_dir", _filename);
      if (_filename.StartsWith("${project_dir}"))
      {
        _filename = _filename.Substring(("${project_dir}".Length + 1));
      }
      _filename = _filename.Replace("\\", "/");
      return _filename;
    }

    public static Result ParseSyntaxError(string _filename, string _resname, int _line, int _column, string _message, string[] _args)
    {
      const string context_consts_scripts = "scripts";
      const string context_consts_objects = "objects";
      const string context_consts_shaders = "shaders";
      const string context_consts_room_code = "RoomCreationCode";
      const string context_consts_rooms = "rooms";
      const string context_consts_roomui = "roomui";
      const string context_consts_timelines = "timelines";

      string[] context = _filename.Split('/');
      // Only three-part paths such as "objects/objA/Step_2.gml" are handled; any other shape
      // returns null.
      if (context.Length != 3) return null;

      string contextType = context[0];
      string scriptname = context[1];
      string itemName = scriptname.Replace("@", "");
      var message = _message;

      Result r = new Result();
      // A non-empty _resname takes precedence over the name taken from the path. "@" is removed
      // from the path name before use.
      ResourceBase resource = ResourcesHelper.RetrieveResourceByName(!string.IsNullOrEmpty(_resname) ? _resname : itemName);
      if (resource != null)
      {
        r.resource = resource;
      }

      r.name = itemName;
      r.script = _filename;
      r.args = _args;
      // The incoming line and column are each reduced by one, so a report at 5,3 is stored as 4,2.
      int linenum = _line - 1;
      int charnum = _column - 1;

      if (string.Compare(contextType, context_consts_scripts) == 0)
      {
        r.type = ResultType.SCRIPTERROR;
      }
      else if (string.Compare(contextType, context_consts_objects) == 0)
      {
        r.type = ResultType.OBJECTERROR;
        // The file part, for example "Step_2.gml", reaches ParseObjectError's ".gml"/".js" branch.
        scriptname = context[2];  // we override this, as scriptname is actually item
        ParseObjectError(scriptname, _object: resource as GMObject, _result: r);
      }
      else if (string.Compare(contextType, context_consts_shaders) == 0)
      {
        // There is no syntax error for shaders, so don't do anything here...
      }
      else if (string.Compare(contextType, context_consts_rooms) == 0 || string.Compare(contextType, context_consts_roomui) == 0)
      {
        scriptname = context[2];  // we override this, as scriptname is actually item
        // A file whose name begins with RoomCreationCode is room code. Any other file is instance
        // creation code, whose result points at the instance's owner resource when the lookup
        // returned an instance. ParseInstanceError does nothing unless r.resource is set.
        if (scriptname.StartsWith(context_consts_room_code))
        {
          r.name = Language.GetString("SyntaxError_RoomCode", r.name);
          r.type = ResultType.ROOMERROR;
        }
        else
        {
          r.type = ResultType.INSTANCEERROR;
          GMRInstance instance = resource as GMRInstance;
          if (instance != null)
          {
            r.resource = instance.OwnerResource;
          }
          ParseInstanceError(scriptname, r);
        }
      }
      else if (string.Compare(contextType, context_consts_timelines) == 0)
      {
        r.type = ResultType.TIMELINEERROR;
        scriptname = context[2];  // we override this, as scriptname is actually item
        // Here the moment is matched by event number, while the compile path indexes the moment
        // list.
        ParseTimelineError(scriptname, resource as GMTimeline, r);
      }

      r.lineNum = linenum;
      r.charNum = charnum;
      r.context = message;
      return r;
    }
    
    /// <summary>
    /// Pulls the identifier out of known message texts and returns "" otherwise. The "contains"
    /// tests run before the "starts with" tests. For example, "unknown function \"foo\"" yields
    /// foo, and "variable x is write-only" yields x.
    /// </summary>
    public static string ParseErrorContext(string _context)
    {
      if (_context.Contains("unknown function or script"))
      {
        // parts[1] is everything after the first occurrence of the phrase, up to any second
        // occurrence.
        string[] parts = _context.Split(new string[] { "unknown function or script " }, StringSplitOptions.None);
        return parts[1];
      }
      else if (_context.Contains("wrong number of arguments for function"))
      {
        string[] parts = _context.Split(new string[] { "wrong number of arguments for function " }, StringSplitOptions.None);
        return parts[1];
      }
      else if (_context.Contains("using uninitialised variable"))
      {
        // The identifier is taken as the text between the first pair of single quotes.
        string[] parts = _context.Split(new string[] { "'" }, StringSplitOptions.None);
        return parts[1];
      }
      else if (_context.StartsWith("function \""))
      {
        string[] parts = _context.Split('"');
        return parts[1];
      }
      else if (_context.StartsWith("unknown function \""))
      {
        string[] parts = _context.Split('"');
        return parts[1];
      }
      else if (_context.StartsWith("variable "))
      {
        string[] parts = _context.Split(new string[] { "variable " }, StringSplitOptions.None);
        return parts[1].Split(new string[] { " is write-only" }, StringSplitOptions.None)[0];
      }
      else if (_context.StartsWith("Unable to find variable named "))
      {
        string[] parts = _context.Split(new string[] { "Unable to find variable named " }, StringSplitOptions.None);
        return parts[1];
      }
      else if (_context.StartsWith("unknown pragma '"))
      {
        string[] parts = _context.Split('\'');
        return parts[1];
      }
      return "";
    }

    /// <summary>
    /// Locates the event an object error came from and sets the result's name and subresource to
    /// it. It leaves the result unchanged when the object is null or no event matches.
    /// </summary>
    public static void ParseObjectError(string _line, GMObject _object, Result _result)
    {
      
	    if (_object == null)
      {
	  		return;
	  	}

      string event_name = null;

      if (_line.StartsWith("gml_Object_"))
      {
        // "gml_Object_objA_Step_2(12)" with result name "objA" yields "Step_2". This requires
        // result.name to equal the object part of the runner name.
        event_name = _line.Split(new string[] { "gml_Object_" }, StringSplitOptions.RemoveEmptyEntries)[0].Substring(_result.name.Length + 1).Split('(')[0];
      }
      else if (_line.EndsWith(".gml") || _line.EndsWith(".js"))
      {
        // "Step_2.gml" yields "Step_2". A _line in neither form leaves event_name null, which
        // GetEventInfoFromAssetCompiler cannot split.
        event_name = _line.Split(new string[] { ".gml", ".js" }, StringSplitOptions.RemoveEmptyEntries)[0];
      }

      int eventType;
      int eventSubType;
      GMObject colObj;
      GetEventInfoFromAssetCompiler(event_name, out eventType, out eventSubType, out colObj);

      foreach (GMEvent evnt in _object.eventList)
      {
        // Type and subtype must both match. A collision event must also refer to the same resolved
        // object. The first matching event is used.
        if (((eventSubType == evnt.eventNum) && (eventType == evnt.eventType)) && ((eventType != 4) || ((evnt.collisionObjectId != null) && (evnt.collisionObjectId == colObj))))
        {
          string type = "CompileError_Event";
          switch (eventType)
          {
            case 4:
              type = "CompileError_Collision";

              break;
            case 5:
              type = "CompileError_KeyEvent";
              break;
            case 9:
              type = "CompileError_KeyPressed";
              break;
            case 10:
              type = "CompileError_KeyReleased";
              break;
          }

          // The label is built from the event kind's key, the object name and the event's
          // localised short name.
          _result.name = Language.GetString(type, _object.name, ResourcesHelper.GetLocalisedShortName(evnt));
          _result.subresource = evnt;

          return;
        }
      }
    }

    /// <summary>
    /// Finds the room instance behind a creation-code error. It needs _result.resource to be set,
    /// and it looks for an index only in the room it holds.
    /// </summary>
    public static void ParseInstanceError(string _line, Result _result)
    {
      if (_result.resource == null)
      {
        return;
      }

      string event_name = null;
      int index = -1;

      if (_line.StartsWith("gml_RoomCC_"))
      {
        // "gml_RoomCC_rm1_2_Create(5)" with name "rm1" gives "2_Create", then "2", so index is 2.
        // A non-numeric part makes TryParse set index to 0, not -1.
        event_name = _line.Split(new string[] { "gml_RoomCC_" }, StringSplitOptions.RemoveEmptyEntries)[0].Substring(_result.name.Length + 1).Split('(')[0];
        string numberOnly = event_name.Substring(0, event_name.Length - (event_name.EndsWith("_PreCreate") ? "_PreCreate".Length : "_Create".Length));
        Int32.TryParse(numberOnly, out index);
      }
      else if (_line.EndsWith(".gml") || _line.EndsWith(".js"))
      {
        // "InstanceCreationCode_inst1.gml" gives "inst1", which is looked up by name because index
        // stays -1.
        event_name = _line.Split(new string[] { ".gml", ".js" }, StringSplitOptions.RemoveEmptyEntries)[0].Split(new string[] { "InstanceCreationCode_" }, StringSplitOptions.RemoveEmptyEntries)[0];
      }

      GMRInstance inst = null;
      if (index < 0)
      {
        inst = ResourcesHelper.RetrieveResourceByName(event_name) as GMRInstance;
      }
      else
      {
        GMRoom room = _result.resource as GMRoom;

        if (room != null)
        {
          // Only non-null instances with creation code are counted, so index 2 selects the third
          // such instance in creation order.
          foreach (GMRInstance instance in room.instanceCreationOrder)
          {
            if (instance != null && instance.hasCreationCode)
            {
              if (index == 0)
              {
                inst = instance;
                break;
              }
              index--;
            }
          }
        }
      }

      if (inst != null)
      {
        _result.subresource = inst;
        _result.name = Language.GetString("CompileError_RoomInstanceName", _result.name, inst.name);
      }
    }

    /// <summary>
    /// Matches the moment whose event number equals the parsed value. " moment N : " is appended to
    /// the name whether or not a moment matched.
    /// </summary>
    public static void ParseTimelineError(string _line, GMTimeline _timeline, Result _result)
    {
      if (_timeline == null)
      {
        return;
      }

      StringBuilder retval = new StringBuilder();

      string str_moment = null;
      if (_line.StartsWith("Timeline_"))
      {
        str_moment = _line.Split(new string[] { "Timeline_" }, StringSplitOptions.RemoveEmptyEntries)[0].Substring(_result.name.Length + 1).Split('(')[0];
      }
      else if (_line.EndsWith(".gml") || _line.EndsWith(".js"))
      {
        // For a file name, the moment is the text between the first and second underscore.
        // Int32.Parse below throws if that text is not a number.
        str_moment = _line.Split(new string[] { ".gml", ".js" }, StringSplitOptions.RemoveEmptyEntries)[0].Split('_')[1];
      }
      
      retval.AppendFormat(" moment {0}", str_moment);

      int momentindex = Int32.Parse(str_moment);

      GMMoment moment = _timeline.momentList.FirstOrDefault(_x => _x.evnt.eventNum == momentindex);
      if (moment != null)
      {
        _result.subresource = moment.evnt;
      }

      retval.Append(" : ");

      _result.name += retval.ToString();
    }

    /// <summary>
    /// Treats the parsed number as a position in momentList. The moment's own value is printed only
    /// when the position is in range, while " : " is always appended.
    /// </summary>
    public static void ParseGMATimelineError(string _line, GMTimeline _timeline, Result _result)
    {
      if (_timeline == null)
      {
        return;
      }

      StringBuilder retval = new StringBuilder();

      string str_moment = null;
      if (_line.StartsWith("Timeline_"))
      {
        str_moment = _line.Split(new string[] { "Timeline_" }, StringSplitOptions.RemoveEmptyEntries)[0].Substring(_result.name.Length + 1).Split('(')[0];
      }
      else if (_line.EndsWith(".gml") || _line.EndsWith(".js"))
      {
        str_moment = _line.Split(new string[] { ".gml", ".js" }, StringSplitOptions.RemoveEmptyEntries)[0].Split('_')[1];
      }

      int momentIndex = Int32.Parse(str_moment);
      if (momentIndex >= 0 && momentIndex < _timeline.momentList.Count)
      {
        GMMoment moment = _timeline.momentList[momentIndex];
        if (moment != null)
        {
          retval.AppendFormat(" moment {0}", moment.moment);
          _result.subresource = moment.evnt;
        }
      }

      retval.Append(" : ");

      _result.name += retval.ToString();
    }

    public static void ParseExtensionError(string _line, Result _result)
    {
      // Expects at least three double-quoted values, for the extension, file and function names,
      // at odd positions 1, 3 and 5.
      string[] parts = _line.Split('"');
      string extensionName = parts[1];
      string fileName = parts[3];
      string functionName = parts[5];

      GMExtension extension = ResourcesHelper.RetrieveResourceByName(extensionName) as GMExtension;
      if (extension == null)
      {
        return;
      }

      GMExtensionFile file = null;
      GMExtensionFunction function = null;

      // The first file with an exactly equal name is used, and a miss leaves the result untouched.
      foreach (GMExtensionFile f in extension.files)
      {
        if (f.filename == fileName)
        {
          file = f;
          break;
        }
      }

      if (file == null)
      {
        return;
      }

      foreach (GMExtensionFunction f in file.functions)
      {
        if (f.name == functionName)
        {
          function = f;
          break;
        }
      }

      if (function == null)
      {
        return;
      }

      // Type, resource and subresource are set only when extension, file and function are all
      // found; -1 marks the absence of a source line.
      _result.resource = extension;
      _result.type = ResultType.EXTENSIONEERROR;
      _result.subresource = function;
      _result.script = fileName;
      _result.lineNum = -1;
    }
  }
}
