/*
 * Debugger plugin helpers that format byte counts, keep a shared cache from extension functions to
 * script text, and build code-view key strings from resources. A small holder for dock proportions
 * and the debugger preference settings, with their attributes and defaults, sit alongside them.
 */
using System;
using System.Collections.Generic;
using SolbeTec.Resources;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Core.Utils.Preferences;

namespace SolbeTec.Plugins.Debugger;

static class DebuggerHelpers
{
    #region Formatting

    /// <summary>
    /// A single static dictionary shared by every caller and keyed by GMExtensionFunction equality.
    /// </summary>
    private static IDictionary<GMExtensionFunction, string> m_extensionCache = new Dictionary<GMExtensionFunction, string>();
	
    /// <summary>
    /// Divides by 1024 once per step of _size. For example, 1536 with _size 1 gives 1.5, printed as
    /// "1.50" with _decimal or rounded to "2" without it. A _size of 0 or less means no division.
    /// </summary>
    public static string PrettyBytes(double _bytes, int _size, bool _decimal = false)
    {
        int count = 0;

        while (count++ < _size)
        {
            _bytes /= 1024;
        }
        return String.Format(_decimal ? "{0:0.00}" : "{0:0}", _bytes);
    }

    #endregion

    #region Extension functions

    /// <summary>
    /// Saving again for the same function replaces the earlier script.
    /// </summary>
    public static void SaveExtensionFunction(GMExtensionFunction _function, string _script)
    {
        m_extensionCache[_function] = _script;
    }

    /// <summary>
    /// The function must have been saved first; a missing key makes the dictionary indexer throw
    /// KeyNotFoundException.
    /// </summary>
    public static string GetExtensionFunction(GMExtensionFunction _function)
    {
        return m_extensionCache[_function];
    }

    #endregion

    #region Resource views

    public static string GetResourceFilename(ResourceBase _resource, ResourceBase _subresource)
    {
        return ResourcesHelper.GetResourceCodePath(_resource, _subresource);
    }

    public static class ResourceView
    {
        /// <summary>
        /// Object events produce "obj_collisionObj" for collisions and "obj_type_num" otherwise. A
        /// room produces "room" or "room_instance", and a timeline event produces "timeline_num".
        /// Unmatched pairs, such as a timeline without an event, return null. For GMRoomUI, a
        /// non-instance subresource yields just "GMRoomUI_".
        /// </summary>
        public static string CodeKeyName(ResourceBase _resource, ResourceBase _subResource)
        {
            string codeKey = null;
            switch (_resource)
            {
                case GMScript script:
                    codeKey = script.name;
                    break;
                case GMObject obj:
                    switch (_subResource)
                    {
                        case GMEvent ev:
                            if (ev.collisionObjectId != null)
                                codeKey = $"{obj.name}_{ev.collisionObjectId.name}";
                            else
                                codeKey = $"{obj.name}_{ev.eventType}_{ev.eventNum}";

                            break;
                    }

                    break;
                case GMRoom room:
                    if (_subResource is GMRInstance inst)
                        codeKey = $"{room.name}_{inst.name}";
                    else
                        codeKey = room.name;
                    break;
                case GMTimeline tln:
                    if (_subResource is GMEvent eve)
                        codeKey = $"{tln.name}_{eve.eventNum}";
                    break;
                case GMRoomUI:
                    codeKey = "GMRoomUI_" + (_subResource as GMRInstance)?.name;
                    break;
            }

            return codeKey;
        }
    }

    #endregion
}

/// <summary>
/// Plain data: a tab number, a dock, and float proportions keyed by int.
/// </summary>
class ProportionInfo
{
    public int Tab;
    public IDockContainer dock;
    public Dictionary<int, float> Proportions;
}

/// <summary>
/// Debugger Preferences
/// </summary>
class DebuggerPreferences
{
    /// <summary>
    /// Members have no explicit values, so RestoreDesktopWindows is the default.
    /// </summary>
    public enum eLayoutRestore
    {
        // Load the windows where they were when we last exited
        RestoreDesktopWindows,

        // Open all on the current desktop
        OpenOnCurrentDesktop
    }

    /// <summary>
    /// These key strings are reused inside the Prefs attributes below; the port preference writes
    /// its key inline instead.
    /// </summary>
    public const string RealtimePref = "machine.General Settings.Debugging.RealtimeDebugging";
    
    public const string ExitMsgPref = "machine.General Settings.Debugging.AutomaticCloseChoice";

    public const string EventIconsPref = "machine.General Settings.Debugging.ShowEventIcons";

    public const string LayoutRestorePref = "machine.General Settings.Debugging.LayoutRestore";

	/// <summary>
	/// Automatically close choice in debugger
	/// </summary>
	[Prefs(ExitMsgPref, 0, "Automatic choice on closing the debugger",
		   "Debugger_Pref_AutomaticCloseChoice", ePrefType.Enum,
		   false,
		   false
		  )]
	public ConfirmDialog.eStandardConfirmPreference ExitChoice 
	{
		get;
		set;
	}

	/// <summary>
	/// Realtime debugging open or close
	/// </summary>
	[Prefs(RealtimePref, 1, "Enable real-time debugging",
                      "realtimedebugging", ePrefType.boolean)]
    public bool RealtimeDebugging 
	{
		get;set;
	}
	

	/// <summary>
	/// port number for debugger to use
	/// </summary>
	[Prefs("machine.General Settings.Debugging.DebuggerPort", 7, "Port for Debugger to use",
		"debuggerporttouse", ePrefType.text_int, 1024, 65535)]
	public int PortForDebugger { 
		get;
		set;
	}
	
    /// <summary>
    /// Defaults to true in the constructor.
    /// </summary>
    [Prefs(EventIconsPref, 8, "Show event icons in debugger resource view",
        "debuggershoweventicons", ePrefType.boolean)]
    public bool ShowEventIcons { get; set; }

    [Prefs(LayoutRestorePref, 10, "Debugger layout restore options",
           "PrefDebugger_LayoutRestore", ePrefType.Enum,
           "PrefDebugger_LayoutRestoreDesktops", "PrefDebugger_LayoutUseCurrent")]
    public eLayoutRestore LayoutRestore { get; set; }

    /// <summary>
    /// Constructor
    /// </summary>
    public DebuggerPreferences()
    {
        // LayoutRestore is not set here, so it starts at RestoreDesktopWindows, the enum's first
        // member.
        RealtimeDebugging = false;
        ExitChoice = ConfirmDialog.eStandardConfirmPreference.Ask;
        // The default port, unless the saved preference overrides it.
        PortForDebugger  = 6509;
        ShowEventIcons = true;
    }

}
