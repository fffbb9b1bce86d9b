/*
 * Keeps the project's configurations as a tree of named nodes rooted at "default". A flat list
 * holds every node for name lookups and ordering, and a stack holds the path from the root down to
 * the active configuration. Initialise must run first: it resets both collections and creates the
 * root, and ActiveConfigName and SetConfig peek a stack that is otherwise empty. Add, delete,
 * rename, merge and select change the nodes, the list and the stack, and report each change
 * through the static weak events. Lookups go by exact, case-sensitive name through the flat list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SolbeTec.Core.Utils;

namespace SolbeTec.MVC
{
    public static class ConfigTree
    {
        /// <summary>
        /// Every node, root included, in the order GetAvailableConfigs reports and
        /// SetConfigPosition rearranges; all name lookups scan it, so the first node with a
        /// matching name wins.
        /// </summary>
        static List<ConfigTreeNode> ConfigList = new List<ConfigTreeNode>();
        /// <summary>
        /// Root at the bottom and the active configuration on top; after SetConfig each element is
        /// the parent of the one above it, which FindCommonParent and the pop/push walk rely on.
        /// </summary>
        static Stack<ConfigTreeNode> ActiveConfigStack = new Stack<ConfigTreeNode>();
        /// <summary>
        /// Names starting with this text are refused by ValidateConfigName as reserved.
        /// </summary>
        internal const string InheritedConfigName = "inherited";
        public const string DefaultConfigName = "default";
        static ConfigTreeNode RootNode;

        // MVC Callbacks //
        public static WeakEvent<ConfigSelectedCallback> OnConfigChanging = new WeakEvent<ConfigSelectedCallback>();
        public static WeakEvent<ConfigSelectedCallback> OnActiveConfigChanged = new WeakEvent<ConfigSelectedCallback>();
        internal static WeakEvent<ConfigPoppedCallback> OnConfigPopped = new WeakEvent<ConfigPoppedCallback>();
        internal static WeakEvent<ConfigPushedCallback> OnConfigPushed = new WeakEvent<ConfigPushedCallback>();
        internal static WeakEvent<ConfigAddedCallback> OnConfigAdded = new WeakEvent<ConfigAddedCallback>();
        internal static WeakEvent<ConfigRemovedCallback> OnConfigRemoved = new WeakEvent<ConfigRemovedCallback>();
        internal static WeakEvent<ConfigRenamedCallback> OnConfigRenamed = new WeakEvent<ConfigRenamedCallback>();
        internal static WeakEvent<ConfigReorderCallback> OnConfigOrderChanged = new WeakEvent<ConfigReorderCallback>();
        internal static WeakEvent<ConfigReparentedCallback> OnConfigReparented = new WeakEvent<ConfigReparentedCallback>();

        internal static void Initialise()
        {
            ConfigList.Clear();
            ActiveConfigStack.Clear();

            // The root has no parent, so every walk up the Parent chain stops here.
            RootNode = new ConfigTreeNode(DefaultConfigName);
            ConfigList.Add(RootNode);
            ActiveConfigStack.Push(RootNode);
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure is returned, so a name that is both a
        /// duplicate and reserved reports DuplicateEntry. A null or empty name returns before any
        /// call that would dereference it.
        /// </summary>
        public static eConfigTreeResult ValidateConfigName(string _configName)
        {
            if (string.IsNullOrEmpty(_configName)) { return eConfigTreeResult.ConfigIsEmpty; }
            if (_configName.Equals(".") || _configName.Equals("..")) { return eConfigTreeResult.ConfigNameInvalid; }

            // Check for simple naming errors //
            char[] invalidChars = FileAPIPath.GetInvalidFileNameChars();
            if (invalidChars.Where(x => _configName.Contains(x)).Count() > 0) { return eConfigTreeResult.ConfigNameInvalid; }
            if (!Validation.IsValidVariableName(_configName)) { return eConfigTreeResult.ConfigNameInvalid; }

            // Check if the configuration path itself is valid (i.e. if project is unsaved, so will not have a path yet)
            string proposedConfigPath = FileAPIPath.Combine(DefaultMacros.ProjectDir, _configName);
            // GetFullPath is called only for its exceptions: each listed one maps to
            // ConfigNameInvalid, and any other exception reaches the caller.
            try { FileAPIPath.GetFullPath(proposedConfigPath); }
            catch (ArgumentException) { return eConfigTreeResult.ConfigNameInvalid; }
            catch (System.Security.SecurityException) { return eConfigTreeResult.ConfigNameInvalid; }
            catch (NotSupportedException) { return eConfigTreeResult.ConfigNameInvalid; }
            catch (PathTooLongException) { return eConfigTreeResult.ConfigNameInvalid; }

            // Check for duplicate names //
            if (ConfigList.FirstOrDefault(c => c.ConfigName.Equals(_configName)) != null) { return eConfigTreeResult.DuplicateEntry; }

            // Check for illegal names //
            if (IsInheritedWrapper(_configName)) { return eConfigTreeResult.ConfigNameReserved; }

            return eConfigTreeResult.OK;
        }

        /// <summary>
        /// Returns a new list, so callers may change it without touching the tree; order follows
        /// ConfigList.
        /// </summary>
        public static List<string> GetAvailableConfigs()
        {
            return new List<string>(ConfigList.Select(c => c.ConfigName));
        }

        /// <summary>
        /// True when the name begins with "inherited", e.g. "inheritedFoo"; a name containing it
        /// later, such as "notinherited", gives false. A null name throws.
        /// </summary>
        public static bool IsInheritedWrapper(string _configName)
        {
            if (_configName.IndexOf(InheritedConfigName) == 0)
            {
                return true;
            }

            return false;
        }

        public static string ActiveConfigName()
        {
            return ActiveConfigStack.Peek().ConfigName;
        }

        /// <summary>
        /// Builds the root-to-node path as a fresh stack with the named node on top, so enumeration
        /// runs from the node up to the root. Returns null for an unknown name.
        /// </summary>
        private static Stack<ConfigTreeNode> GetStackForConfig(string _configName)
        {
            ConfigTreeNode configNode = ConfigList.FirstOrDefault(c => c.ConfigName.Equals(_configName));
            if (configNode != null)
            {
                // Make a stack of that nodes tree structure //
                List<ConfigTreeNode> stackOrder = new List<ConfigTreeNode>();
                while (configNode != null)
                {
                    stackOrder.Add(configNode);
                    configNode = configNode.Parent;
                }
                // The walk collected node-first; reversing makes the root the first item the Stack
                // constructor pushes, leaving the node on top.
                stackOrder.Reverse();

                return new Stack<ConfigTreeNode>(stackOrder);
            }

            return null;
        }

        /// <summary>
        /// Returns the same path as names, e.g. for default, A, B the stack pops "B", "A",
        /// "default". An unknown name yields a stack holding only "default" rather than null.
        /// </summary>
        public static Stack<string> GetConfigStack(string _configName)
        {
            Stack<ConfigTreeNode> stackForConfig = GetStackForConfig(_configName);
            Stack<string> namesStack = new Stack<string>();
            if (stackForConfig == null)
            {
                namesStack.Push(DefaultConfigName);
            }
            else
            {
                // Enumerating a Stack goes top to bottom, so it is reversed to push the root first
                // and keep the named config on top.
                foreach (ConfigTreeNode c in stackForConfig.Reverse())
                {
                    namesStack.Push(c.ConfigName);
                }
            }

            return namesStack;
        }

        /// <summary>
        /// Both stacks hold root-to-node paths and stackA is scanned from its top, so the first
        /// node also found in stackB is the deepest shared ancestor. Matching is by reference, not
        /// by name. Throws only if the two paths share no node.
        /// </summary>
        private static ConfigTreeNode FindCommonParent(Stack<ConfigTreeNode> _stackA, Stack<ConfigTreeNode> _stackB)
        {
            // Sweep from the node in stackA until we find a common node in stackB //
            foreach (ConfigTreeNode a in _stackA)
            {
                foreach (ConfigTreeNode b in _stackB)
                {
                    if (ReferenceEquals(a, b))
                    {
                        return a;
                    }
                }
            }

            throw new ArgumentException("There should always be at least the 'default' config in common!");
        }

        /// <summary>
        /// Collects every descendant's name depth-first, each child followed by its own
        /// descendants, without the named config itself; an unknown name gives an empty list.
        /// </summary>
        public static List<string> GetDependantConfigs(string _configName)
        {
            List<string> childNodes = new List<string>();
            ConfigTreeNode requestNode = ConfigList.FirstOrDefault(c => c.ConfigName.Equals(_configName));
            if (requestNode != null)
            {
                foreach (ConfigTreeNode child in requestNode.GetChildNodes())
                {
                    childNodes.Add(child.ConfigName);
                    childNodes.AddRange(GetDependantConfigs(child.ConfigName));
                }
            }

            return childNodes;
        }

        /// <summary>
        /// Does nothing for an unknown name or the already active one. Otherwise it fires
        /// OnConfigChanging with (new, old), reshapes ActiveConfigStack into the new config's root
        /// path, then fires OnActiveConfigChanged with (new, old).
        /// </summary>
        public static void SetConfig(string _configName)
        {
            if (ConfigList.FirstOrDefault(c => c.ConfigName.Equals(_configName)) != null)
            {
                if (_configName != ActiveConfigName())
                {
                    if (OnConfigChanging.HasListeners) { OnConfigChanging.Throw(new object[] { _configName, ActiveConfigName() }); }
                    string oldConfig = ActiveConfigName();

                    Stack<ConfigTreeNode> newConfigStack = GetStackForConfig(_configName);

                    // We need to swap from the old config to the new one, efficiently, by finding their common parent and popping off anything after that: //
                    ConfigTreeNode commonParent = FindCommonParent(newConfigStack, ActiveConfigStack);
                    // Pops down to the shared ancestor; OnConfigPopped receives the name now on
                    // top, not the popped one. Example: active default, A, B switching to default,
                    // A, C pops B and reports "A".
                    while (ActiveConfigStack.Peek() != commonParent)
                    {
                        ActiveConfigStack.Pop();
                        if (OnConfigPopped.HasListeners) { OnConfigPopped.Throw(new object[] { ActiveConfigStack.Peek().ConfigName }); }
                    }
                    // Now push the new children back onto the stack //
                    Stack<ConfigTreeNode> reversedNewConfigStack = new Stack<ConfigTreeNode>(newConfigStack.ToList());
                    // ToList of a stack lists top-first, so the rebuilt stack has the root on top
                    // and popping it walks the new path downward. Nodes already on the active
                    // stack are skipped and the loop ends once the target is on top; in the
                    // example default and A are skipped, then C is pushed and reported.
                    while (ActiveConfigStack.Peek() != newConfigStack.Peek())
                    {
                        ConfigTreeNode child = reversedNewConfigStack.Pop();
                        if (!ActiveConfigStack.Contains(child))
                        {
                            ActiveConfigStack.Push(child);
                            if (OnConfigPushed.HasListeners) { OnConfigPushed.Throw(new object[] { child.ConfigName }); }
                        }
                    }

                    if (OnActiveConfigChanged.HasListeners) { OnActiveConfigChanged.Throw(new object[] { ActiveConfigName(), oldConfig }); }
                }
            }
        }

        /// <summary>
        /// Public entry point that always stops at the first validation failure.
        /// </summary>
        public static eConfigTreeResult AddConfig(string _configName, string _parentConfigName = DefaultConfigName)
        {
            return AddConfigInternal(_configName, _parentConfigName);
        }

        /// <summary>
        /// With _ignoreNameValidation set, validation still runs but no longer stops the add: the
        /// node is created and the validation result is returned even when it is not OK. An unknown
        /// parent returns ConfigDoesNotExist and adds nothing.
        /// </summary>
        internal static eConfigTreeResult AddConfigInternal(string _configName, string _parentConfigName = ConfigTree.DefaultConfigName, bool _ignoreNameValidation = false)
        {
            eConfigTreeResult ret = eConfigTreeResult.OK;

            ret = ValidateConfigName(_configName);
            if (!_ignoreNameValidation && ret != eConfigTreeResult.OK) { return ret; }

            ConfigTreeNode parent = ConfigList.FirstOrDefault(c => c.ConfigName.Equals(_parentConfigName));
            if (parent == null)
            {
                return eConfigTreeResult.ConfigDoesNotExist;
            }
            // The node is linked both ways, through its Parent and the parent's Children, and
            // appended to ConfigList; all three must agree for lookups and tree walks.
            ConfigTreeNode config = new ConfigTreeNode(_configName, parent);
            parent.AddChildConfig(config);
            ConfigList.Add(config);

            if (OnConfigAdded.HasListeners) { OnConfigAdded.Throw(new object[] { _configName, _parentConfigName }); }

            return ret;
        }

        /// <summary>
        /// Moves a config within ConfigList, which changes listing order only, not the tree. The
        /// index applies after removal; a position outside 0..Count-1 throws, and an unknown name
        /// is ignored.
        /// </summary>
        internal static void SetConfigPosition(string _configName, int _newPosition)
        {
            if (_newPosition < 0 || _newPosition >= ConfigList.Count)
            {
                throw new ArgumentException("Altering config tree config position: new position is invalid");
            }

            ConfigTreeNode config = ConfigList.FirstOrDefault(c => c.ConfigName.Equals(_configName));
            if (config != null)
            {
                ConfigList.Remove(config);

                ConfigList.Insert(_newPosition, config);
            }
        }

        /// <summary>
        /// Deletes the config and its whole subtree. Deleting "default" throws; an unknown name
        /// returns ConfigDoesNotExist.
        /// </summary>
        public static eConfigTreeResult DeleteConfig(string _configName)
        {
            if (_configName.Equals(DefaultConfigName))
            {
                throw new ArgumentException("You cannot delete the root 'default' configuration");
            }

            ConfigTreeNode config = ConfigList.FirstOrDefault(c => c.ConfigName.Equals(_configName));
            if (config != null)
            {
                // We want to reset the current config to the configs parent if this is the active config: //
                if (ActiveConfigStack.Contains(config))
                {
                    // Contains is also true when the config is an ancestor of the active one, so
                    // this moves the selection out of the whole subtree about to go, firing the
                    // usual change events.
                    SetConfig(config.Parent.ConfigName);
                }

                DeleteConfig(config);

                return eConfigTreeResult.OK;
            }

            return eConfigTreeResult.ConfigDoesNotExist;
        }
        /// <summary>
        /// Removes bottom-up, so OnConfigRemoved reports deeper configs before their parents.
        /// </summary>
        private static void DeleteConfig(ConfigTreeNode _configNode)
        {
            // We'll delete the children first //
            List<ConfigTreeNode> children = _configNode.GetChildNodes().Select(c => c).ToList();
            foreach (ConfigTreeNode child in children)
            {
                DeleteConfig(child);
            }

            // Now the root node can remove itself //
            if (_configNode.ConfigName != DefaultConfigName)
            {
                _configNode.Parent.RemoveChildConfig(_configNode);
                ConfigList.Remove(_configNode);

                if (OnConfigRemoved.HasListeners) { OnConfigRemoved.Throw(new object[] { _configNode.ConfigName }); }
            }
        }

        /// <summary>
        /// Only emptiness and existing names are checked for the new name. Renaming to the current
        /// name returns DuplicateEntry, because the source itself matches. The node keeps its place
        /// in the tree and list.
        /// </summary>
        public static eConfigTreeResult RenameConfig(string _sourceName, string _destName)
        {
            if (string.IsNullOrEmpty(_destName)) { return eConfigTreeResult.ConfigIsEmpty; }
            if (ConfigList.FirstOrDefault(c => c.ConfigName.Equals(_destName)) != null) { return eConfigTreeResult.DuplicateEntry; }

            ConfigTreeNode node = ConfigList.FirstOrDefault(c => c.ConfigName.Equals(_sourceName));
            if (node != null)
            {
                node.ConfigName = _destName;

                if (OnConfigRenamed.HasListeners) { OnConfigRenamed.Throw(new object[] { _sourceName, _destName }); }

                return eConfigTreeResult.OK;
            }

            return eConfigTreeResult.ConfigDoesNotExist;
        }

        /// <summary>
        /// Requires destConfig to be a direct child of sourceConfig; dest, with its own subtree,
        /// moves up to become a child of source's parent while source stays. Example: default, A, B
        /// with MergeConfigs("B", "A") leaves A and B both children of default. Neither side may be
        /// "default".
        /// </summary>
        public static eConfigTreeResult MergeConfigs(string _destConfig, string _sourceConfig)
        {
            // Invalid entries/operations //
            if (string.IsNullOrEmpty(_sourceConfig) || string.IsNullOrEmpty(_destConfig)) { return eConfigTreeResult.ConfigIsEmpty; }
            if (_sourceConfig.Equals(DefaultConfigName) || _destConfig.Equals(DefaultConfigName))
            {
                return eConfigTreeResult.InvalidOperation;
            }

            // If the node does not exist, we cannot move it //
            ConfigTreeNode sourceNode = ConfigList.FirstOrDefault(c => c.ConfigName.Equals(_sourceConfig));
            ConfigTreeNode destNode = ConfigList.FirstOrDefault(c => c.ConfigName.Equals(_destConfig));
            if (sourceNode == null || destNode == null)
            {
                return eConfigTreeResult.ConfigDoesNotExist;
            }

            if (destNode.Parent != sourceNode)
            {
                return eConfigTreeResult.InvalidOperation;
            }

            // So, merging two configs is essentially a re-parenting scenario: we want to remove the dest config from its source parent //
            sourceNode.RemoveChildConfig(destNode);

            // And then we want to set it as a child of the source's current parent //
            ConfigTreeNode sourceParentNode = ConfigList.FirstOrDefault(c => c.ConfigName.Equals(sourceNode.Parent.ConfigName));
            // Source is not the root here, so it has a parent; both the new parent's Children and
            // dest's Parent are set so the two links agree.
            sourceParentNode.AddChildConfig(destNode);
            destNode.Parent = sourceParentNode;

            // Arguments are the moved config, its new parent and its old parent.
            if (OnConfigReparented.HasListeners) { OnConfigReparented.Throw(new object[] { _destConfig, sourceNode.Parent.ConfigName, sourceNode.ConfigName }); }

            return eConfigTreeResult.OK;
        }
    }

    /// <summary>
    /// A tree node whose Children change only through the add and remove methods, while callers set
    /// Parent directly.
    /// </summary>
    class ConfigTreeNode
    {
        internal string ConfigName;
        internal ConfigTreeNode Parent;
        List<ConfigTreeNode> Children = new List<ConfigTreeNode>();

        internal ConfigTreeNode(string _name, ConfigTreeNode _parent = null)
        {
            ConfigName = _name;
            Parent = _parent;
        }

        internal void AddChildConfig(ConfigTreeNode _child)
        {
            Children.Add(_child);
        }
        internal void RemoveChildConfig(ConfigTreeNode _child)
        {
            Children.Remove(_child);
        }
        /// <summary>
        /// A read-only view over the live list, so later changes show through it.
        /// </summary>
        internal IReadOnlyCollection<ConfigTreeNode> GetChildNodes()
        {
            return Children.AsReadOnly();
        }
    }
}
