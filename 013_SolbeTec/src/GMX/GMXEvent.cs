/*
 * Converts one event of a legacy object, given as XML holding a list of drag-and-drop actions,
 * into a single GML script string. ReadFromXmlNode builds the event model and reads each action
 * with its code. CompressEvent then walks the action list with a shared index n, passed by ref
 * through a set of writer methods. Each writer consumes one action, or a block, a repeat, or a
 * condition with its else branch, appends text to the script, and advances n. A stack of booleans
 * tracks the current relative mode so that action_set_relative calls are emitted only when it
 * changes. The static ConditionVar flag makes sure the condition temporary is declared once per
 * event, so events must be converted one at a time.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using SolbeTec.MVCFormat;
using SolbeTec.MVC;
using SolbeTec.Core.Utils;

namespace SolbeTec.GMX
{
    /// <summary>
    /// Holds only static state and helpers. EventLookup collects event names read from XML, keyed
    /// by controller, across every event converted.
    /// </summary>
    class GMXEvent
    {

        //--------------------------------------------------------------------------------------
        static bool ConditionVar = false;
        //--------------------------------------------------------------------------------------
        public static readonly Dictionary<GMEvent_Controller, string> EventLookup = new Dictionary<GMEvent_Controller, string>();


        //--------------------------------------------------------------------------------------
        internal static GMEvent_Model ReadFromXmlNode(
            XmlNode _node,
            GMXFile _gmx,
            string _filename,
            Guid _id,
            out string _codestring)
        {
            // The model is created with the caller's id, so the event keeps the identity passed
            // in.
            GMEvent_Model node = IDE.ModelManager.CreateObject<GMEvent_Model>("GMEvent", _id);

            // When any attribute is present, eventtype must exist or the indexer returns null and
            // reading Value throws. enumb defaults to 0 when absent.
            if (_node.Attributes.Count > 0)
            {
                node.eventtype = Convert.ToInt32(_node.Attributes["eventtype"].Value);
                node.enumb = 0;
                if (_node.Attributes["enumb"] != null)
                {
                    node.enumb = Convert.ToInt32(_node.Attributes["enumb"].Value);
                }
                if (_node.Attributes["ename"] != null)
                {
                    string eventName = _node.Attributes["ename"].Value;
                    if (!string.IsNullOrEmpty(eventName))
                    {
                        // Dictionary.Add throws if this controller is already a key. Empty names
                        // are not recorded.
                        EventLookup.Add(node.controller, eventName);
                    }
                }
            }
            List<KeyValuePair<GMAction_Model, string>> actions = new List<KeyValuePair<GMAction_Model, string>>();
            // Each action is paired with its code text. The writers use that code for EXE_CODE
            // actions in place of a function call.
            foreach (XmlNode actionnode in _node.SelectNodes("action"))
            {
                string code;
                GMAction_Model aptr = GMXAction.ReadFromXmlNode(actionnode, _gmx, out code);
                actions.Add(new KeyValuePair<GMAction_Model, string>(aptr, code));
            }

            // Convert the actions into a script
            ConditionVar = false;
            // ConditionVar is cleared just above, so the first conditional in this event declares
            // the temporary again. Messages are collected here and written only if there are any.
            StringBuilder _sbLog = new StringBuilder();
            string script = CompressEvent(actions, _sbLog);

            // Anonymous object instances dont have fileIds for their code.  So invent one
            if (string.IsNullOrEmpty(_filename))
            {
                _filename = ResourceManager.GetObjectCodePath(_id, node.view);
            }

            // Check for conversion log entry
            if (_sbLog.Length > 0)
            {
                // The localised header naming the file is written first, so the collected messages
                // that follow are attributed to this event.
                GMXFile.WriteLocalisedConversionLog("ConversionLog_ConvertingEvent", new string[] { _filename });
                GMXFile.WriteConversionLog(_sbLog.ToString());
            }

            // The assembled legacy-style script is reparsed under the chosen file name, and the
            // result is handed back through _codestring while the model is returned.
            _codestring = GMXFile.GML1XReparse(script, _filename, false, true);
            return node;
        }

        //--------------------------------------------------------------------------------------
        private static string CompressEvent(List<KeyValuePair<GMAction_Model, string>> _actions, StringBuilder _sbLog)
        {
            // try to get rid of the aplies to blocks by adding in
            // action_set_relative where appropriate


            Stack<bool> relativeStack = new Stack<bool>();
            // Seeds the relative stack. first is the earliest action that uses relativity. The
            // scan stops at the first action that is both relative-capable and set relative. For
            // example, with A (userelative, relative false) then B (userelative, relative true),
            // false is pushed and the script opens with action_set_relative(0). If no action is
            // relative, the stack stays empty and no relative calls are written for the whole
            // event.
            GMAction_Model first = null;
            foreach (KeyValuePair<GMAction_Model, string> pair in _actions)
            {
                GMAction_Model action = pair.Key;
                first = (first == null && action.userelative) ? action : first;
                if (action.userelative && action.relative)
                {
                    relativeStack.Push(first.relative);
                    break;
                }
            }

            string script = "";

            if (relativeStack.Count > 0)
            {
                script += "action_set_relative(" + ((relativeStack.Peek()) ? "1" : "0") + ");\n";
            }


            //---------------------------------
            // Create the script from the actions

            int n = 0;

            // Each writer advances n itself, so this loop only stops once every action has been
            // consumed.
            while (n < _actions.Count)
            {
                GMAction_Model action = _actions[n].Key;

                // A top-level script_execute call is written directly with its applies-to prefix
                // and bypasses the generic dispatch.
                if (action.functionname.Equals("script_execute"))
                {
                    WriteExecuteScript(action, ref n, ref script, _sbLog);
                }
                else
                {
                    WriteGenericAction(_actions, relativeStack, ref n, ref script, _sbLog);
                }
            }

            // Relative mode is reset at the end so it does not remain on after the event's code.
            if (relativeStack.Count > 0)
            {
                script += "action_set_relative(0);\n";
            }

            if (script.Contains("/*"))
            {
                script += "/*  */\n";
            }

            return script;
        }

        /*******************************************************/
        /* Action Writers                                      */

        //--------------------------------------------------------------------------------------
        private static void WriteExecuteScript(GMAction_Model _action, ref int n, ref string _script, StringBuilder _sbLog)
        {
            // When the target is undefined, nothing but the placeholder is written. n is still
            // advanced so the action is skipped.
            if (WriteAppliesTo(_action, n, ref _script, out _, _sbLog))
            {
                WriteExecuteScriptCall(_action, ref _script);
            }
            n++;
        }

        //--------------------------------------------------------------------------------------
        private static void WriteExecuteScriptCall(GMAction_Model _action, ref string _script)
        {
            // Empty arguments become 0. For example, arguments " spr " and "" produce
            // "script_execute(spr,0);" with a line break.
            _script += _action.functionname + "(";

            for (int j = 0; j < _action.arguments.Count; j++)
            {
                string arg = _action.arguments[j].value.Trim();
                if (string.IsNullOrEmpty(arg))
                    arg = "0";
                _script += arg;
                if (j < _action.arguments.Count - 1)
                {
                    _script += ",";
                }
            }

            _script += ");\n";
        }

        //--------------------------------------------------------------------------------------
        private static void WriteGenericAction(List<KeyValuePair<GMAction_Model, string>> _actions,
            Stack<bool> relativeStack, ref int n, ref string script, StringBuilder _sbLog)
        {

            // Dispatches on the action kind. Unlike WriteAction it has no end-of-list guard, so
            // callers must ensure n is in range.
            GMAction_Model action = _actions[n].Key;
            switch (action.kind)
            {
                case eAction.ACT_BEGIN:
                    WriteBlock(_actions, relativeStack, ref n, ref script, _sbLog);
                    break;
                case eAction.ACT_REPEAT:
                    WriteRepeatAction(_actions, relativeStack, ref n, ref script, _sbLog);
                    break;
                case eAction.ACT_EXIT:
                    WriteExitAction(_actions, relativeStack, ref n, ref script);
                    break;
                default:
                    if (action.isquestion)
                    {
                        WriteConditionalAction(_actions, relativeStack, ref n, ref script, _sbLog);
                    }
                    else
                    {
                        WriteNormalAction(_actions, relativeStack, ref n, ref script, _sbLog);
                    }
                    break;
            }
        }

        //--------------------------------------------------------------------------------------
        private static void WriteBlock(List<KeyValuePair<GMAction_Model, string>> _actions,
            Stack<bool> relativeStack, ref int n, ref string script, StringBuilder _sbLog)
        {
            // Consumes the begin marker, writes every action up to the matching end marker, and
            // consumes that marker too. Nested begin markers recurse, so each end closes the
            // innermost open block. If the list runs out first, the brace is still closed.
            script += "{\n";
            n++;

            while (n < _actions.Count)
            {
                if (_actions[n].Key.kind == eAction.ACT_END)
                {
                    n++;
                    break;
                }
                WriteGenericAction(_actions, relativeStack, ref n, ref script, _sbLog);
            }

            script += "}\n";
        }

        //--------------------------------------------------------------------------------------
        private static void WriteRepeatAction(List<KeyValuePair<GMAction_Model, string>> _actions,
            Stack<bool> relativeStack, ref int n, ref string script, StringBuilder _sbLog)
        {
            GMAction_Model action = _actions[n].Key;
            // The repeat count is copied unquoted. The body is exactly the next action, or the
            // whole block when that action is a begin marker.
            script += "repeat( " + action.arguments[0].value + " )";
            n++;
            WriteGenericAction(_actions, relativeStack, ref n, ref script, _sbLog);
        }

        //--------------------------------------------------------------------------------------
        private static void WriteExitAction(List<KeyValuePair<GMAction_Model, string>> _actions,
            Stack<bool> relativeStack, ref int n, ref string script)
        {
            // Relative mode is switched off before leaving early, matching the reset written at
            // the end of the script.
            if (relativeStack.Count > 0)
            {
                script += "action_set_relative(0);\n";
            }
            script += "exit;\n";
            n++;
        }

        //--------------------------------------------------------------------------------------
        private static void WriteConditionalAction(List<KeyValuePair<GMAction_Model, string>> _actions, Stack<bool> relativeStack,
            ref int n, ref string script, StringBuilder _sbLog)
        {

            // A question action is turned into "__b__ = <test>;" followed by "if __b__ { <next
            // action> }", or "if !__b__" when isnot is set. It is optionally followed by an else
            // branch. The test is evaluated inside any with block, but the if is written after
            // that block closes, so the temporary carries the result out of it.
            GMAction_Model action = _actions[n].Key;
            bool braces;
            bool multi_condition = false;

            // Write valid gml       
            if (WriteAppliesTo(action, n, ref script, out braces, _sbLog))
            {
                // Braces are also needed when the relative mode changes, so that the
                // action_set_relative calls stay inside the with block together with the test.
                braces = braces ||
                            (action.userelative && relativeStack.Count > 0 &&
                            action.relative != relativeStack.Peek());

                if (braces)
                {
                    script += "{\n";
                }
                if (!ConditionVar)
                {
                    // The temporary is declared only once per event, because ConditionVar stays
                    // true until the next event starts.
                    script += "var __b__;\n";
                    ConditionVar = true;
                }

                bool popRelativeness = PushRelativeness(action, relativeStack, ref script);

                switch (action.exetype)
                {
                    case eExecuteTypes.EXE_FUNCTION:
                        {
                            if (action.functionname == "script_execute")
                            {
                                script += "__b__ = ";
                                WriteExecuteScriptCall(action, ref script);
                            }
                            else
                            {
                                script += "__b__ = " + action.functionname + "(";
                                WriteFunctionArguments(action, ref script);
                                script += ");\n";
                            }
                        }
                        break;
                    case eExecuteTypes.EXE_CODE:
                        {
                            // For code actions the paired code text is used as the test
                            // expression.
                            script += "__b__ = " + _actions[n].Value + ";\n";
                            script += "\n";
                        }
                        break;
                }

                if (multi_condition)
                {
                    script += "if " + (action.isnot ? "!" : "") + "__b__ break;\n";
                }
                if (popRelativeness)
                {
                    PopRelativeness(relativeStack, ref script);
                }
                if (braces)
                {
                    script += "}\n";
                }
                script += "if " + (action.isnot ? "!" : "") + "__b__\n";
                script += "{\n";

                // The body is the single action after the condition, which may be a block, a
                // repeat or another conditional.
                n++;
                WriteAction(_actions, relativeStack, ref n, ref script, _sbLog);
                script += "}\n";

                if (n < _actions.Count)
                {
                    // An else marker right after the body is consumed, and the action after it
                    // becomes the else body.
                    if (_actions[n].Key.kind == eAction.ACT_ELSE)
                    {
                        script += "else\n";
                        script += "{\n";
                        n += 1;
                        WriteAction(_actions, relativeStack, ref n, ref script, _sbLog);
                        script += "}\n";
                        return;
                    }
                }
            }
            else
            {
                // When the condition applies to an undefined target, the condition, its body and
                // any else branch are skipped, and their 1-based positions are logged. For
                // example, with the condition at index 0, body at 1, else at 2 and else body at 3,
                // the log gets "2, 3, 4" and n ends at 4.
                string actionlist = "";
                if (++n < _actions.Count)
                {
                    actionlist += (++n).ToString();
                }
                if (n < _actions.Count)
                {
                    if (_actions[n].Key.kind == eAction.ACT_ELSE)
                    {
                        actionlist += ", " + (++n).ToString();
                        if (n < _actions.Count)
                        {
                            actionlist += ", " + (++n).ToString();
                        }
                    }
                }

                if (!string.IsNullOrEmpty(actionlist))
                {
                    _sbLog.AppendLine(Language.GetString("ConversionLog_AppliesToUndefinedIF", new object[] { actionlist }));
                }
            }
        }

        //--------------------------------------------------------------------------------------
        private static void WriteNormalAction(List<KeyValuePair<GMAction_Model, string>> _actions,
                Stack<bool> relativeStack, ref int n, ref string script, StringBuilder _sbLog)
        {

            GMAction_Model action = _actions[n].Key;
            // Actions that execute nothing write no text but are still consumed.
            if (action.exetype != eExecuteTypes.EXE_NOTHING)
            {
                bool braces;
                if (WriteAppliesTo(action, n, ref script, out braces, _sbLog))
                {

                    braces = braces ||
                            (action.userelative && relativeStack.Count > 0 &&
                            action.relative != relativeStack.Peek());

                    if (braces)
                    {
                        script += "{\n";
                    }

                    bool popRelativeness = PushRelativeness(action, relativeStack, ref script);

                    // Function actions become a call with formatted arguments. Code actions use
                    // their code text, with argument placeholders filled in.
                    switch (action.exetype)
                    {
                        case eExecuteTypes.EXE_FUNCTION:
                            {
                                if (action.functionname.Equals("script_execute"))
                                {
                                    WriteExecuteScriptCall(action, ref script);
                                }
                                else
                                {
                                    script += action.functionname + "(";
                                    WriteFunctionArguments(action, ref script);
                                    script += ");\n";
                                }
                            }
                            break;
                        case eExecuteTypes.EXE_CODE:
                            // With no code text, the action's arguments describe the statement.
                            // One argument is written as a raw line. Two arguments form an
                            // assignment.
                            if (string.IsNullOrEmpty(_actions[n].Value))
                            {
                                // This is an assignment actions from Drag and Drop...
                                if (action.arguments.Count == 1)
                                {
                                    // Oh wow... This is a method call...
                                    script += action.arguments[0].value + "\n";
                                }
                                else if (action.arguments.Count == 2)
                                {
                                    // This is a an assignment
                                    script += action.arguments[0].value;

                                    // In relative mode the assignment adds instead. For example,
                                    // "x" and "4" give "x += 4;" instead of "x = 4;".
                                    script += (relativeStack.Count > 0 && relativeStack.Peek()) ? " += " : " = ";
                                    script += action.arguments[1].value + ";\n";
                                }
                                else
                                {
                                    // If you hit here, you are trying to convert a GM:Studio 1.x drag and drop code action that is not currently
                                    // being handled by the importer. You can work out what action by the "actionId" that gets printed in "Output Window"
                                    NorraVio.BreakDebugger();
                                    // Unhandled shapes are reported in both the log and the
                                    // console. The raw argument values are kept in the script
                                    // after a marker comment.
                                    Log.WriteLine(eLog.Userlevel, "Importing: Failed to convert 1.x Drag and Drop action id: " + action.actionId.ToString());
                                    StudioConsole.WriteLine("ERROR Importing: Failed to convert 1.x Drag and Drop action id: " + action.actionId.ToString());
                                    script += "// unknown action conversion\n";
                                    foreach (GMArgument_Model arg in action.arguments)
                                    {
                                        script += arg.value + " ";
                                    }
                                    script += "\n";
                                }
                            }
                            else
                            {
                                string codestring = _actions[n].Value;
                                // Each "argumentN" in the code is replaced with the formatted
                                // value of argument N, in ascending order. For example, "x =
                                // argument0" with the string argument hi becomes x = "hi".
                                for (int j = 0; j < action.arguments.Count; j++)
                                {
                                    string find = "argument" + j.ToString();
                                    if (codestring.Contains(find))
                                    {
                                        codestring = codestring.Replace(find, GetArgumentValue(action.arguments[j]));
                                    }
                                }
                                script += codestring + "\n";
                            }
                            if (script.Contains("/*"))
                            {
                                script += "/* */\n";
                            }
                            break;
                    }
                    if (popRelativeness)
                    {
                        PopRelativeness(relativeStack, ref script);
                    }
                    if (braces)
                    {
                        script += "}\n";
                    }

                }
            }
            n++;
        }

        //--------------------------------------------------------------------------------------
        private static void WriteFunctionArguments(GMAction_Model _action, ref string script)
        {
            // Arguments are joined with ", " and formatted by GetArgumentValue, unlike
            // WriteExecuteScriptCall, which uses raw trimmed values.
            for (int j = 0; j < _action.arguments.Count; j++)
            {
                GMArgument_Model arg = _action.arguments[j];
                script += GetArgumentValue(arg);
                if (j < _action.arguments.Count - 1)
                {
                    script += ", ";
                }
            }
        }

        //--------------------------------------------------------------------------------------
        private static string GetArgumentValue(GMArgument_Model arg)
        {
            // String arguments are quoted unless they already start with a single or double quote.
            // All others have angle brackets stripped from both ends, so "<obj>" becomes "obj".
            switch (arg.kind)
            {
                case eArgTypes.ARG_STRINGEXP:
                case eArgTypes.ARG_STRING:
                    {
                        if (arg.value.StartsWith("'") || arg.value.StartsWith("\""))
                        {
                            return arg.value;
                        }
                        return "\"" + arg.value + "\"";
                    }
            }
            return arg.value.Trim(new char[] { '<', '>' });
        }

        //--------------------------------------------------------------------------------------
        private static void WriteAction(List<KeyValuePair<GMAction_Model, string>> _actions,
            Stack<bool> relativeStack, ref int n, ref string script, StringBuilder _sbLog)
        {

            // Used for the bodies of conditionals. When the list has ended, nothing is written, so
            // a trailing condition gets an empty body.
            if (n >= _actions.Count)
                return;

            GMAction_Model action = _actions[n].Key;
            switch (action.kind)
            {
                case eAction.ACT_EXIT:
                    WriteExitAction(_actions, relativeStack, ref n, ref script);
                    break;
                case eAction.ACT_BEGIN:
                    WriteBlock(_actions, relativeStack, ref n, ref script, _sbLog);
                    break;
                case eAction.ACT_REPEAT:
                    WriteRepeatAction(_actions, relativeStack, ref n, ref script, _sbLog);
                    break;
                default:
                    if (action.isquestion)
                    {
                        WriteConditionalAction(_actions, relativeStack, ref n, ref script, _sbLog);
                    }
                    else
                    {
                        WriteNormalAction(_actions, relativeStack, ref n, ref script, _sbLog);
                    }
                    break;
            }
        }

        //--------------------------------------------------------------------------------------
        static bool WriteAppliesTo(GMAction_Model _action, int _actionNum, ref string _script, out bool _braces, StringBuilder _sbLog)
        {
            // Writes the "with (...)" prefix for the action's target and reports through _braces
            // whether the following statements must be wrapped. It returns false only for an
            // undefined target, which leaves a placeholder block and a log entry using the 1-based
            // action number. Self targets need no prefix.
            _braces = false;

            if (_action.useapplyto)
            {
                eObject who = (eObject)_action.who;
                switch (who)
                {
                    case eObject.OBJECT_SELF:
                        break;
                    case eObject.OBJECT_OTHER:
                        _script += "with (other) ";
                        _braces = true;
                        break;
                    case eObject.OBJECT_UNDEFINED:
                        int action = _actionNum + 1;
                        _sbLog.AppendLine(Language.GetString("ConversionLog_AppliesToUndefined", new object[] { action }));
                        _script += "{ /* action " + action.ToString() + " removed as it applies to undefined */ ; }\n";
                        return false;
                    default:
                        _script += "with (" + _action.whoName + ") ";
                        _braces = true;
                        break;
                }
            }

            return true;
        }

        //--------------------------------------------------------------------------------------
        static bool PushRelativeness(GMAction_Model action, Stack<bool> relativeStack, ref string script)
        {
            // Switches mode only when the action uses relativity, a mode is being tracked, and the
            // action's setting differs from the current one. It returns whether a push happened,
            // so the caller knows to call PopRelativeness afterwards.
            if (action.userelative && relativeStack.Count > 0 && relativeStack.Peek() != action.relative)
            {
                script += "action_set_relative(" + ((action.relative) ? "1" : "0") + ");\n";
                relativeStack.Push(action.relative);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Undoes PushRelativeness. After popping, it emits a call that restores the now-current
        /// mode if that mode differs from the one popped.
        /// </summary>
        static void PopRelativeness(Stack<bool> relativeStack, ref string script)
        {
            bool relative = relativeStack.Pop();

            if (relativeStack.Peek() != relative)
            {
                script += "action_set_relative(" + ((relativeStack.Peek()) ? "1" : "0") + ");\n";
            }
        }

        /// <summary>
        /// Special values for an action's who field. WriteAppliesTo handles self, other and
        /// undefined separately, and any other value falls through to with(whoName).
        /// </summary>
        public enum eObject
        {
            OBJECT_SELF = -1,
            OBJECT_OTHER = -2,
            OBJECT_ALL = -3,
            OBJECT_NOONE = -4,
            OBJECT_GLOBAL = -5,
            OBJECT_LOCAL = -7,
            OBJECT_NOTSPECIFIED = -6,
            OBJECT_UNDEFINED = -100
        };
    }
}
