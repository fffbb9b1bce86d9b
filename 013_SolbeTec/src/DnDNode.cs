using System;
using System.Collections.Generic;
using System.Linq;
using SolbeTec.Core.Utils;
using SolbeTec.DnD.Arguments;
using SolbeTec.DnD.Definitions;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets.Documents;
using SolbeTec.Resources;

namespace SolbeTec.DnD
{
    /// <summary>The document a visual (DnD) script is: the resource and the sub-resource (event) it belongs to.</summary>
    public class DnDDocument
    {
        public ResourceBase Resource { get; init; }
        public ResourceBase Subresource { get; init; }
        public bool ReadOnly { get; init; }
    }

    /// <summary>An action placed in a visual script: its unique hash and its arguments by name.</summary>
    public class DnDActionInstance
    {
        public string Hash { get; init; }
        public Dictionary<string, string> Arguments { get; } = new Dictionary<string, string>();
    }

    /// <summary>
    /// A block of a visual script (no file declares the class; written from its callers): an action of a library, the
    /// input gadgets of its arguments (the panel its node window shows), the blocks inside it (an if's), its comment,
    /// whether it is disabled or has a breakpoint, and what it applies to. Its GML is the action's code with the
    /// arguments put in (DnDManager writes the document).
    /// </summary>
    public class DnDNode : GUIBase
    {
        [Flags]
        public enum eActionProperties
        {
            NONE = 0,
            /// <summary>The action runs on other instances than self (its apply-to).</summary>
            CAN_APPLY_TO = 1,
            RESOURCE = CAN_APPLY_TO,
            /// <summary>The last argument can be repeated (the user adds and removes inputs).</summary>
            VARIABLE_INPUTS = 2,
        }

        /// <summary>The height of one argument's row.</summary>
        private const float InputRowHeight = 24f;

        private readonly List<GUIBase> m_inputs = new List<GUIBase>();
        private readonly List<DnDNode> m_children = new List<DnDNode>();
        private string m_comment;
        private bool m_disableOutput;
        private bool m_hasBreakpoint;
        private string m_overriddenName;

        public DnDDocument Document { get; init; }
        public DnDActionInstance Action { get; init; }
        public DnDAction Definition { get; private init; }

        public string QualifiedName => Definition.QualifiedName;
        public string Name => Definition.Name;
        public string UniqueHash => Action.Hash;
        public eActionType ActionType => Definition.Type;
        public eActionProperties ActionProperties => Definition.Properties;
        public Styling.DnDStyling Styling => Definition.Styling;
        public SolbeTec.Graphics.TextureRef Icon => Definition.IconTexture;
        public DnDActionApplyTo ApplyTo { get; } = new DnDActionApplyTo();
        public DnDNode Parent { get; private set; }

        /// <summary>Whether the block shows input fields (an action with arguments).</summary>
        public bool HasLayout => m_inputs.Count > 0;
        public bool ReadOnly => Document?.ReadOnly ?? false;
        public bool ShowStory => true;
        public float ActualHeight => m_inputs.Count * InputRowHeight;
        public float ActualWidth => Width?.value ?? 0f;

        /// <summary>How many inputs the repeated (last) argument has.</summary>
        public int VariableInputCount => ActionProperties.HasFlag(eActionProperties.VARIABLE_INPUTS) ? m_inputs.Count - Definition.Args.Count + 1 : 1;

        public int ChildCount => m_children.Count;

        public string Comment
        {
            get => m_comment;
            set
            {
                if (m_comment == value)
                    return;
                m_comment = value;
                // A cleared comment has no box left to update (the block's window clears it as its box goes).
                if (value != null)
                    OnCommentUpdated.Throw();
            }
        }

        public bool DisableOutput
        {
            get => m_disableOutput;
            set
            {
                if (m_disableOutput == value)
                    return;
                m_disableOutput = value;
                OnNodeDisableChanged.Throw();
            }
        }

        public bool HasBreakpoint
        {
            get => m_hasBreakpoint;
            set
            {
                if (m_hasBreakpoint == value)
                    return;
                m_hasBreakpoint = value;
                OnBreakpointChanged.Throw();
            }
        }

        /// <summary>The name the user gave the block (null: the action's).</summary>
        public string OverriddenName
        {
            get => m_overriddenName;
            set
            {
                if (m_overriddenName == value)
                    return;
                m_overriddenName = value;
                OnNameOverridden.Throw(value);
            }
        }

        public WeakEvent<Action<int>> OnInputAdded { get; } = new WeakEvent<Action<int>>();
        public WeakEvent<Action<int, float>> OnInputRemoved { get; } = new WeakEvent<Action<int, float>>();
        /// <summary>An argument changed: its name and its new value.</summary>
        public WeakEvent<Action<string, string>> OnInputChanged { get; } = new WeakEvent<Action<string, string>>();
        public WeakEvent<Action<string>> OnNameOverridden { get; } = new WeakEvent<Action<string>>();
        public WeakEvent<Action> OnBreakpointChanged { get; } = new WeakEvent<Action>();
        public WeakEvent<Action> OnNodeDisableChanged { get; } = new WeakEvent<Action>();
        public WeakEvent<Action> OnCommentUpdated { get; } = new WeakEvent<Action>();

        private DnDNode(DnDAction _definition, DnDDocument _document, string _hash) : base("dnd_node")
        {
            Definition = _definition;
            Document = _document;
            Action = new DnDActionInstance { Hash = _hash };
            foreach (var argument in _definition.Args)
                AddInput(argument);
        }

        /// <summary>
        /// A new block of the action named (qualified "library.section.action", or the action's name) for the document,
        /// its arguments at their defaults; false when no loaded library has the action.
        /// </summary>
        public static bool CreateNew(string _qualifiedName, DocumentRef _document, out DnDNode _node) => CreateNew(_qualifiedName, _document, NewHash(), out _node);

        internal static bool CreateNew(string _qualifiedName, DocumentRef _document, string _hash, out DnDNode _node)
        {
            var action = DnDManager.FindAction(_qualifiedName);
            _node = action == null ? null : new DnDNode(action, new DnDDocument { Resource = _document?.Resource, Subresource = _document?.SubResource, ReadOnly = _document?.IsReadOnly ?? false }, _hash ?? NewHash());
            return _node != null;
        }

        private static readonly Random ms_random = new Random();

        /// <summary>A new block's hash: eight hex digits.</summary>
        private static string NewHash()
        {
            lock (ms_random)
                return ms_random.Next().ToString("X8");
        }

        private void AddInput(DnDArgumentDefinition _argument)
        {
            int index = m_inputs.Count;
            string name = ArgumentName(index);
            Action.Arguments[name] = _argument.Default ?? string.Empty;
            GUIBase input;
            if (_argument.Type == "code" && DnDCodeInput.ProxyType != null && Activator.CreateInstance(DnDCodeInput.ProxyType) is DnDGadget<string> code)
            {
                code.Node = this;
                code.TagName = name;
                code.LoadFromCodeString(Action.Arguments[name]);
                code.OnInputValueChanged.DoEveryTime((_old, _new) => ArgumentChanged(name, _new));
                input = code;
            }
            else
            {
                var expression = new DnDExpressionInput { Node = this, TagName = name };
                expression.TextBox.LayoutID = new LayoutID(name);
                expression.LoadFromCodeString(Action.Arguments[name]);
                expression.OnInputValueChanged.DoEveryTime((_old, _new) => ArgumentChanged(name, _new));
                input = expression;
            }
            // The user types into an expression's text box, which carries the argument's name.
            if (input is not DnDExpressionInput)
                input.LayoutID = new LayoutID(name);
            m_inputs.Add(input);
            AddChildGadget(input);
        }

        private void ArgumentChanged(string _name, string _value)
        {
            if (Action.Arguments.TryGetValue(_name, out var old) && old == _value)
                return;
            Action.Arguments[_name] = _value ?? string.Empty;
            OnInputChanged.Throw(_name, _value ?? string.Empty);
        }

        /// <summary>The name of the argument at the index: the action's, the repeated last one numbered from 1 ("value1").</summary>
        private string ArgumentName(int _index)
        {
            var args = Definition.Args;
            if (_index < args.Count - 1 || !ActionProperties.HasFlag(eActionProperties.VARIABLE_INPUTS))
                return args[_index].Name;
            int repeat = _index - (args.Count - 1);
            return repeat == 0 ? args[^1].Name : args[^1].Name + repeat;
        }

        /// <summary>The arguments' values, in order.</summary>
        public string[] GetArguments() => Enumerable.Range(0, m_inputs.Count).Select(i => Action.Arguments[ArgumentName(i)]).ToArray();

        /// <summary>Sets the arguments' values, in order (extra values are dropped).</summary>
        public void SetArguments(IList<string> _values)
        {
            for (int i = 0; i < Math.Min(_values.Count, m_inputs.Count); i++)
            {
                string name = ArgumentName(i);
                if (m_inputs[i] is DnDGadget<string> input)
                    input.LoadFromCodeString(_values[i] ?? string.Empty);
                ArgumentChanged(name, _values[i] ?? string.Empty);
            }
        }

        /// <summary>The value of the argument named, or null.</summary>
        public string GetArgument(string _name) => Action.Arguments.TryGetValue(_name, out var value) ? value : null;

        /// <summary>Sets the argument named (through its input, as typing in it does).</summary>
        public void SetArgument(string _name, string _value)
        {
            int index = Enumerable.Range(0, m_inputs.Count).FirstOrDefault(i => ArgumentName(i) == _name, -1);
            if (index < 0)
                return;
            var values = GetArguments();
            values[index] = _value;
            SetArguments(values);
        }

        /// <summary>Adds an input of the repeated last argument (an action with variable inputs).</summary>
        public void AddInputField()
        {
            if (!ActionProperties.HasFlag(eActionProperties.VARIABLE_INPUTS) || Definition.Args.Count == 0)
                return;
            AddInput(Definition.Args[^1]);
            OnInputAdded.Throw(m_inputs.Count - 1);
        }

        /// <summary>Removes an input of the repeated argument (by its number among them, from 1); the first stays.</summary>
        public void RemoveInputField(int _index)
        {
            int index = Definition.Args.Count - 1 + _index;
            if (_index < 1 || index >= m_inputs.Count)
                return;
            var values = GetArguments().ToList();
            values.RemoveAt(index);
            var last = m_inputs[^1];
            RemoveGadget(last);
            m_inputs.RemoveAt(m_inputs.Count - 1);
            Action.Arguments.Remove(ArgumentName(m_inputs.Count));
            SetArguments(values);
            OnInputRemoved.Throw(_index, InputRowHeight);
        }

        /// <summary>The input of the repeated argument by its number among them (0 the first).</summary>
        public GUIBase GetInputField(int _index)
        {
            int index = Math.Max(0, Definition.Args.Count - 1) + _index;
            return index < m_inputs.Count ? m_inputs[index] : null;
        }

        /// <summary>The first input of the type (the hash is the block's own: null or its hash).</summary>
        public T FindDndGadget<T>(string _hash) where T : IDnDGadgetBase
        {
            if (_hash != null && _hash != UniqueHash)
                return default;
            return m_inputs.OfType<T>().FirstOrDefault();
        }

        public DnDNode GetChildNode(int _index) => m_children[_index];

        public IReadOnlyList<DnDNode> Children => m_children;

        public void AddChildNode(DnDNode _node, int _index)
        {
            if (_node == null)
                return;
            _node.Parent?.RemoveChildNode(_node);
            m_children.Insert(_index < 0 || _index > m_children.Count ? m_children.Count : _index, _node);
            _node.Parent = this;
        }

        public void RemoveChildNode(DnDNode _node)
        {
            if (m_children.Remove(_node))
                _node.Parent = null;
        }

        /// <summary>The block's story: its name and arguments as a sentence ("Set Variable: x, 0").</summary>
        public string GetStory()
        {
            var args = GetArguments();
            string name = OverriddenName ?? Name;
            return args.Length == 0 ? name : name + ": " + string.Join(", ", args);
        }

        /// <summary>Gives the first input the keyboard focus.</summary>
        public void SetTextInputFocus(IWindowInterface _windowManager)
        {
            var input = m_inputs.FirstOrDefault();
            if (input != null)
                (_windowManager as WindowManager)?.SetFocus(input is DnDExpressionInput expression ? expression.TextBox : input);
        }

        /// <summary>The block's size follows its inputs: nothing to lay out headless.</summary>
        public void DirtyLayout()
        {
        }

        /// <summary>Shows the argument a search result names (its DnDArgIndex): the document view of its input.</summary>
        public FendaRen.DocumentView HighlightSearchResult(object _result)
        {
            int index = _result?.GetType().GetField("DnDArgIndex")?.GetValue(_result) is int i ? i : -1;
            return index >= 0 && index < m_inputs.Count && m_inputs[index] is DnDGadget<string> input ? input.GetDocumentView() : null;
        }

        /// <summary>
        /// The GML the block itself makes: the action's code with each {argument} replaced by its value (a repeated
        /// argument by its values joined with ", "), in a with() of what it applies to unless that is self. The blocks
        /// inside it follow in braces (DnDManager writes them).
        /// </summary>
        public string GetCode()
        {
            string code = Definition.Code ?? string.Empty;
            foreach (var argument in Definition.Args)
            {
                string value = GetArgument(argument.Name) ?? string.Empty;
                if (argument == Definition.Args[^1] && ActionProperties.HasFlag(eActionProperties.VARIABLE_INPUTS))
                    value = string.Join(", ", Enumerable.Range(0, VariableInputCount).Select(r => GetArgument(r == 0 ? argument.Name : argument.Name + r)));
                code = code.Replace("{" + argument.Name + "}", value);
            }
            if (!ApplyTo.AppliesToSelf)
                code = "with (" + ApplyTo.Target + ")\n{\n" + Indent(code) + "\n}";
            return code;
        }

        /// <summary>Whether the block holds blocks in braces (it has some, or it is an if or an else).</summary>
        public bool HasBlock => m_children.Count > 0 || ActionType.HasFlag(eActionType.If) || ActionType.HasFlag(eActionType.Else);

        internal static string Indent(string _code) => string.Join("\n", _code.Split('\n').Select(l => l.Length == 0 ? l : "\t" + l));
    }
    /// <summary>An input gadget of a visual action's argument.</summary>
    public interface IDnDGadgetBase
    {
    }

    /// <summary>A visual script's workspace: finds an action's input gadget (and the node window holding it) by the action's hash and pans to a node window.</summary>
    public interface IDnDWorkspaceGrid
    {
        (GUIBase gadget, T dndGadget) FindDndGadget<T>(string _hash) where T : IDnDGadgetBase;

        void PanToNode(GUIBase _window, bool _centerNode);
    }

    /// <summary>A visual script module: its nodes.</summary>
    public interface IDndModule
    {
        List<DnDNode> GetDndNodes();

        /// <summary>The document the module edits.</summary>
        DocumentRef Document { get; }
    }
}
