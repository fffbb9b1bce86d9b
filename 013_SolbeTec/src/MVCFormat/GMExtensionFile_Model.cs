/*
 * Holds the data for one file inside an extension: its names, init and final scripts, kind,
 * copy-to-targets mask and the lists of functions, constants and proxy files it owns, plus a guid
 * list that orders them. Every public property setter does nothing while the model is locked or
 * deleted, and most scalar setters also skip values equal to the current one; a change is stored
 * through SetConfigProperty, except for extensionId, which is written directly and marks the model
 * Dirty, and each change then calls Throw_OnChange. Changing filename while extensionId is set
 * also moves the file inside the extension's directory, using the old name as the source. The
 * three child lists form a tree, and nearly every override walks functions, then constants, then
 * proxy files, to copy, merge, register, dirty, finalise or tear down each non-null child.
 * Per-configuration values are applied by pushing and popping named configs, whose list deltas are
 * stored per collection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using System.Runtime.Serialization;

using SolbeTec.MVC;
using SolbeTec.Core;
using SolbeTec.FileAPI;
using SolbeTec.Core.Utils;

namespace SolbeTec.MVCFormat
{
    /// <summary>The GMExtensionFile MVC class.</summary>
    [DataContract]
    public class GMExtensionFile_Model : ModelBase
    {
        //@OSAUProperty:4.0-latest(name:"filename",type:"string",typeObj:"string",default:"",ideChange:1,default:"default",defaultObj:"",lockable:0,group:"",editInplaceScript:"rename_file",editInplaceArg:"4.0-latest(name:\"oldname\",type:\"string\",default:\"\"),4.0-latest(name:\"newname\",type:\"string\",default:\"\")")
        private string m_filename = "";
        //@OSAUProperty:4.0-latest(name:"origname",type:"string",typeObj:"string",default:"",ideChange:0,default:"default",defaultObj:"",lockable:0,group:"",)
        private string m_origname = "";
        //@OSAUProperty:4.0-latest(name:"init",type:"string",typeObj:"string",default:"",ideChange:0,default:"default",defaultObj:"",lockable:0,group:"",)
        private string m_init = "";
        //@OSAUProperty:4.0-latest(name:"final",type:"string",typeObj:"string",default:"",ideChange:0,default:"default",defaultObj:"",lockable:0,group:"",)
        private string m_final = "";
        //@OSAUProperty:4.0-latest(name:"kind",type:"int",typeObj:"int",default:"0",ideChange:0,default:"default",defaultObj:"",lockable:0,group:"",)
        private int m_kind = 0;
        //@OSAUProperty:5.0-latest(name:"uncompress",type:"bool",typeObj:"bool",default:"0",ideChange:0,default:"default",defaultObj:"",lockable:0,group:"",)
        private bool m_uncompress = false;
        //@OSAUProperty:4.0-latest(name:"functions",type:"collection",typeObj:"List<GMExtensionFunction>",default:"default",ideChange:0,default:"default",defaultObj:"",lockable:0,group:"",onAdd:"GMExtensionFunction_Model",onLoad:"GMExtensionFunction_Model")
        private List<GMExtensionFunction_Model> m_functions = new List<GMExtensionFunction_Model>();
        //@OSAUProperty:4.0-latest(name:"constants",type:"collection",typeObj:"List<GMExtensionConstant>",default:"default",ideChange:0,default:"default",defaultObj:"",lockable:0,group:"",onAdd:"GMExtensionConstant_Model",onLoad:"GMExtensionConstant_Model")
        private List<GMExtensionConstant_Model> m_constants = new List<GMExtensionConstant_Model>();
        //@OSAUProperty:5.0-latest(name:"ProxyFiles",type:"collection",typeObj:"List<GMProxyFile>",default:"default",ideChange:0,default:"default",defaultObj:"",lockable:0,group:"",onAdd:"GMProxyFile_Model",onLoad:"GMProxyFile_Model")
        private List<GMProxyFile_Model> m_ProxyFiles = new List<GMProxyFile_Model>();
        //@OSAUProperty:6.0-latest(name:"copyToTargets",type:"long",typeObj:"long",default:"-1",ideChange:0,default:"default",defaultObj:"",lockable:1,group:"",)
        private long m_copyToTargets = -1;
        //@OSAUProperty:5.0-5.0(name:"order",type:"collection",typeObj:"List<Guid>",default:"default",ideChange:0,default:"default",defaultObj:"",lockable:0,group:"",onLoad:"order",onSave:"order")
        private List<Guid> m_order = new List<Guid>();
        //@OSAUProperty:0.0-latest(name:"extensionId",type:"guid",typeObj:"Guid",default:"Guid.Empty",ideChange:0,default:"default",defaultObj:"",)
        private Guid m_extensionId = Guid.Empty;


        //@ENDTAG:PROPERTIES


        /// <summary>The latest MVC version of this model.</summary>
        internal static MVCVersion LatestMVCVersion { get { return MVCVersion.Parse("1.0"); } }
        /// <summary>A property to return the controller for this model.</summary>
        public GMExtensionFile_Controller controller { get { if (m_controller == null) { CreateController(); } return m_controller as GMExtensionFile_Controller; } }
        /// <summary>A property to return the view for this model.</summary>
        public GMExtensionFile_View view { get { if (m_view == null) { CreateView(); } return m_view as GMExtensionFile_View; } }
        /// <summary>A property to return the parent type for this model.</summary>
        public Type parentType { get { return typeof(ModelBase); } }
        /// <summary>A property to return the parent for this model.</summary>
        public ModelBase parent { get { return this; } }

        /// <summary>The filename</summary>
        [DataMember] public string filename { get { return (string)this.GetConfigProperty("filename", m_filename); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.filename)) { if (this.filename != null && this.extensionId != Guid.Empty) { SourceControlAction uio = new SourceControlAction("Rename placeholder file", null); string sExtensionDir = ResourceManager.GetExtensionPath(this.extensionId, null, false); string sSourceName = FileAPIPath.Combine(sExtensionDir, this.filename); string sTargetName = FileAPIPath.Combine(sExtensionDir, value); uio.MoveFile(sSourceName, sTargetName, false); uio.End(false); } this.SetConfigProperty("filename", value, ref m_filename); Throw_OnChange("filename"); GMExtension_Model extension = ResourceManager.RetrieveResource(this.extensionId) as GMExtension_Model; } } }
        /// <summary>Grab the original source file name</summary>
        [DataMember] public string origname { get { return (string)this.GetConfigProperty("origname", m_origname); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.origname)) { this.SetConfigProperty("origname", value, ref m_origname); Throw_OnChange("origname"); } } }
        /// <summary>Init script to be inserted in project at start</summary>
        [DataMember] public string init { get { return (string)this.GetConfigProperty("init", m_init); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.init)) { this.SetConfigProperty("init", value, ref m_init); Throw_OnChange("init"); } } }
        /// <summary>Final script to be inserted in a project at the end</summary>
        [DataMember] public string final { get { return (string)this.GetConfigProperty("final", m_final); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.final)) { this.SetConfigProperty("final", value, ref m_final); Throw_OnChange("final"); } } }
        /// <summary>The kind of this extension file</summary>
        [DataMember] public int kind { get { return (int)this.GetConfigProperty("kind", m_kind); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.kind)) { this.SetConfigProperty("kind", value, ref m_kind); Throw_OnChange("kind"); } } }
        /// <summary>Whether or not to uncompress internals</summary>
        [DataMember] public bool uncompress { get { return (bool)this.GetConfigProperty("uncompress", m_uncompress); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.uncompress)) { this.SetConfigProperty("uncompress", value, ref m_uncompress); Throw_OnChange("uncompress"); } } }
        /// <summary>The functions of this extensionFiles</summary>
        [DataMember] public List<GMExtensionFunction_Model> functions { get { return (List<GMExtensionFunction_Model>)this.GetConfigProperty("functions", m_functions); } set { if (!m_locked && !m_deleted) { this.SetConfigProperty("functions", value, ref m_functions); Throw_OnChange("functions"); } } }
        /// <summary>The constants of this extensionFiles</summary>
        [DataMember] public List<GMExtensionConstant_Model> constants { get { return (List<GMExtensionConstant_Model>)this.GetConfigProperty("constants", m_constants); } set { if (!m_locked && !m_deleted) { this.SetConfigProperty("constants", value, ref m_constants); Throw_OnChange("constants"); } } }
        /// <summary>The files that this extension will need to put in its proxy folder</summary>
        [DataMember] public List<GMProxyFile_Model> ProxyFiles { get { return (List<GMProxyFile_Model>)this.GetConfigProperty("ProxyFiles", m_ProxyFiles); } set { if (!m_locked && !m_deleted) { this.SetConfigProperty("ProxyFiles", value, ref m_ProxyFiles); Throw_OnChange("ProxyFiles"); } } }
        /// <summary>The config-specific to copy to targets</summary>
        [DataMember][Configurable("copyToTargets")]
        public long copyToTargets { get { return (long)this.GetConfigProperty("copyToTargets", m_copyToTargets); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.copyToTargets)) { this.SetConfigProperty("copyToTargets", value, ref m_copyToTargets); Throw_OnChange("copyToTargets"); } } }
        /// <summary>The order of the functions and constants</summary>
        [DataMember] public List<Guid> order { get { return (List<Guid>)this.GetConfigProperty("order", m_order); } set { if (!m_locked && !m_deleted) { this.SetConfigProperty("order", value, ref m_order); Throw_OnChange("order"); } } }
        /// <summary>The parent extension for the extension file</summary>
        public Guid extensionId { get { return m_extensionId; } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.extensionId)) { m_extensionId = value; Dirty = true; Throw_OnChange("extensionId"); } } }

        /// <summary>Create a GMExtensionFile_Model with default values.</summary>
        /// <returns>A new instance of the <see cref="GMExtensionFile_Model" />.</returns>
        public GMExtensionFile_Model()
        {
            // Sets the model name and stamps the model with LatestMVCVersion, which always parses
            // "1.0".
            m_modelName = "GMExtensionFile";
            m_mvcversion = LatestMVCVersion;
        }
        /// <summary>Create a GMExtensionFile_Model with a specific guid.</summary>
        /// <returns>A new instance of the <see cref="GMExtensionFile_Model" />.</returns>
        public GMExtensionFile_Model(Guid _id, ModelManager _pModelManager) : base(_id, _pModelManager)
        {
            // Same setup as the parameterless constructor, after the base constructor has taken
            // the guid and the model manager.
            m_modelName = "GMExtensionFile";
            m_mvcversion = LatestMVCVersion;
        }
        /// <summary>
        /// Clone constructor: the base constructor receives the model to clone from, and only the
        /// model name is set here, so m_mvcversion is whatever the base constructor leaves it as.
        /// </summary>
        public GMExtensionFile_Model(Guid _id, ModelManager _pModelManager, GMExtensionFile_Model _cloneModel)
            : base(_id, _pModelManager, _cloneModel)
        {
            m_modelName = "GMExtensionFile";
        }

        /// <summary>Copy a GMExtensionFile_Model with using full Copy rules.</summary>
        public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
        {
            // The base copy runs first, and the fields of this type are copied after it, so a base
            // copy that reads or overwrites shared state cannot undo the values set below.
            base.Copy(_copyModel, _sendEvents);
            // The cast gives null when the source is a different model type, and then only the
            // base fields are copied.
            GMExtensionFile_Model contextModel = _copyModel as GMExtensionFile_Model;
            if (contextModel != null)
            {
                //@OSAUMember:4.0-latest(property:"filename",localisable:"0",defaultObj:"")
                if (m_filename != contextModel.m_filename) { m_filename = contextModel.m_filename; if (_sendEvents) { Throw_OnChange("filename"); } }
                //@OSAUMember:4.0-latest(property:"origname",localisable:"0",defaultObj:"")
                if (m_origname != contextModel.m_origname) { m_origname = contextModel.m_origname; if (_sendEvents) { Throw_OnChange("origname"); } }
                //@OSAUMember:4.0-latest(property:"init",localisable:"0",defaultObj:"")
                if (m_init != contextModel.m_init) { m_init = contextModel.m_init; if (_sendEvents) { Throw_OnChange("init"); } }
                //@OSAUMember:4.0-latest(property:"final",localisable:"0",defaultObj:"")
                if (m_final != contextModel.m_final) { m_final = contextModel.m_final; if (_sendEvents) { Throw_OnChange("final"); } }
                //@OSAUMember:4.0-latest(property:"kind",localisable:"0",defaultObj:"")
                if (m_kind != contextModel.m_kind) { m_kind = contextModel.m_kind; if (_sendEvents) { Throw_OnChange("kind"); } }
                //@OSAUMember:5.0-latest(property:"uncompress",localisable:"0",defaultObj:"")
                if (m_uncompress != contextModel.m_uncompress) { m_uncompress = contextModel.m_uncompress; if (_sendEvents) { Throw_OnChange("uncompress"); } }
                //@OSAUMember:4.0-latest(property:"functions",localisable:"0",defaultObj:"")
                m_functions = contextModel.m_functions != null ? new List<GMExtensionFunction_Model>(contextModel.m_functions) : null;
                // Each child in the new list is replaced by its own Clone, so this model and the
                // source never share child instances; the loop bound is taken from a snapshot of
                // the same length, so indices line up. For example, a source with two functions
                // yields two fresh clones at indices 0 and 1.
                if (m_functions != null) { List<GMExtensionFunction_Model> m_functionsCopy = new List<GMExtensionFunction_Model>(m_functions); for (int i = 0; i < m_functionsCopy.Count; ++i) { m_functions[i] = m_functions[i].Clone(); } }
                // Unlike the scalar fields above, the collection change event fires whenever
                // events are on, even if the copied list holds the same items as before.
                if (_sendEvents) { Throw_OnChange("functions"); }
                //@OSAUMember:4.0-latest(property:"constants",localisable:"0",defaultObj:"")
                m_constants = contextModel.m_constants != null ? new List<GMExtensionConstant_Model>(contextModel.m_constants) : null;
                // Constants get the same treatment as functions: a new list, then every element
                // swapped for its own clone.
                if (m_constants != null) { List<GMExtensionConstant_Model> m_constantsCopy = new List<GMExtensionConstant_Model>(m_constants); for (int i = 0; i < m_constantsCopy.Count; ++i) { m_constants[i] = m_constants[i].Clone(); } }
                if (_sendEvents) { Throw_OnChange("constants"); }
                //@OSAUMember:5.0-latest(property:"ProxyFiles",localisable:"0",defaultObj:"")
                m_ProxyFiles = contextModel.m_ProxyFiles != null ? new List<GMProxyFile_Model>(contextModel.m_ProxyFiles) : null;
                // Proxy files are cloned element by element in the same way, so a later edit to a
                // copied proxy file does not reach the source model.
                if (m_ProxyFiles != null) { List<GMProxyFile_Model> m_ProxyFilesCopy = new List<GMProxyFile_Model>(m_ProxyFiles); for (int i = 0; i < m_ProxyFilesCopy.Count; ++i) { m_ProxyFiles[i] = m_ProxyFiles[i].Clone(); } }
                if (_sendEvents) { Throw_OnChange("ProxyFiles"); }
                //@OSAUMember:6.0-latest(property:"copyToTargets",localisable:"0",defaultObj:"-1")
                if (m_copyToTargets != contextModel.m_copyToTargets) { m_copyToTargets = contextModel.m_copyToTargets; if (_sendEvents) { Throw_OnChange("copyToTargets"); } }
                //@OSAUMember:5.0-5.0(property:"order",localisable:"0",defaultObj:"")
                m_order = contextModel.m_order != null ? new List<Guid>(contextModel.m_order) : null;
                // The order list is copied as a new list of Guid values; Guid is a value type, so
                // no per-element clone is needed.
                if (_sendEvents) { Throw_OnChange("order"); }

            }
        }

        /// <summary>
        /// Merges the source model into this one and records every changed property in _changeList
        /// instead of raising events, which lets the caller report all changes together.
        /// </summary>
        internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
        {
            // The base merge runs first so its own changes are added to _changeList before this
            // type's changes.
            base.OverwriteWithModel(_copyModel, _changeList);
            GMExtensionFile_Model contextModel = _copyModel as GMExtensionFile_Model;
            if (contextModel != null)
            {
                //@OSAUMember:4.0-latest(property:"filename",localisable:"0",defaultObj:"")
                if (m_filename != contextModel.m_filename) { m_filename = contextModel.m_filename; _changeList.Add(new ModelPropertyChange(this, "filename")); }
                //@OSAUMember:4.0-latest(property:"origname",localisable:"0",defaultObj:"")
                if (m_origname != contextModel.m_origname) { m_origname = contextModel.m_origname; _changeList.Add(new ModelPropertyChange(this, "origname")); }
                //@OSAUMember:4.0-latest(property:"init",localisable:"0",defaultObj:"")
                if (m_init != contextModel.m_init) { m_init = contextModel.m_init; _changeList.Add(new ModelPropertyChange(this, "init")); }
                //@OSAUMember:4.0-latest(property:"final",localisable:"0",defaultObj:"")
                if (m_final != contextModel.m_final) { m_final = contextModel.m_final; _changeList.Add(new ModelPropertyChange(this, "final")); }
                //@OSAUMember:4.0-latest(property:"kind",localisable:"0",defaultObj:"")
                if (m_kind != contextModel.m_kind) { m_kind = contextModel.m_kind; _changeList.Add(new ModelPropertyChange(this, "kind")); }
                //@OSAUMember:5.0-latest(property:"uncompress",localisable:"0",defaultObj:"")
                if (m_uncompress != contextModel.m_uncompress) { m_uncompress = contextModel.m_uncompress; _changeList.Add(new ModelPropertyChange(this, "uncompress")); }
                //@OSAUMember:4.0-latest(property:"functions",localisable:"0",defaultObj:"")
                if (contextModel.m_functions == null) { m_functions = null; } else {
                    // Capacity is taken from the source list because the merged list has exactly
                    // one entry per source function.
                    List<GMExtensionFunction_Model> m_functionsCopy = new List<GMExtensionFunction_Model>(contextModel.m_functions.Count);
                    // The merged list follows the source's order and membership. Existing
                    // functions whose ids do not appear in the source are dropped. For example, if
                    // this model holds [A, B] and the source holds [B', C], the result is [B
                    // updated from B', C], and A is gone.
                    foreach (GMExtensionFunction_Model newModel in contextModel.m_functions)
                    {
                        // The null-conditional lookup covers a null current list: every source
                        // function is then treated as new.
                        GMExtensionFunction_Model oldModel = m_functions?.Find(_model => { return _model.id == newModel.id; });
                        if (oldModel != null)
                        {
                            // A matching function keeps its existing instance, and only its
                            // contents are overwritten, so references held elsewhere to that
                            // object stay valid; its own changes go into the same list.
                            oldModel.OverwriteWithModel(newModel, _changeList);
                            m_functionsCopy.Add(oldModel);
                        }
                        else
                        {
                            // A function with no match is taken as the source's own instance, not
                            // a clone, so afterwards it is shared with the source model.
                            m_functionsCopy.Add(newModel);
                        }
                    }
                    // The current list is replaced only after the loop, so the lookup above always
                    // searches the pre-merge list.
                    m_functions = m_functionsCopy;
                }
                // The collection entry is added even when the merge changed nothing, and also when
                // the list became null.
                _changeList.Add(new ModelPropertyChange(this, "functions"));
                //@OSAUMember:4.0-latest(property:"constants",localisable:"0",defaultObj:"")
                if (contextModel.m_constants == null) { m_constants = null; } else {
                    // Constants are merged by id exactly like functions: matches are updated in
                    // place, new ones are taken from the source, and missing ones are dropped.
                    List<GMExtensionConstant_Model> m_constantsCopy = new List<GMExtensionConstant_Model>(contextModel.m_constants.Count);
                    foreach (GMExtensionConstant_Model newModel in contextModel.m_constants)
                    {
                        GMExtensionConstant_Model oldModel = m_constants?.Find(_model => { return _model.id == newModel.id; });
                        if (oldModel != null)
                        {
                            oldModel.OverwriteWithModel(newModel, _changeList);
                            m_constantsCopy.Add(oldModel);
                        }
                        else
                        {
                            m_constantsCopy.Add(newModel);
                        }
                    }
                    m_constants = m_constantsCopy;
                }
                // As with functions, a change entry for constants is always recorded.
                _changeList.Add(new ModelPropertyChange(this, "constants"));
                //@OSAUMember:5.0-latest(property:"ProxyFiles",localisable:"0",defaultObj:"")
                if (contextModel.m_ProxyFiles == null) { m_ProxyFiles = null; } else {
                    // Proxy files are merged by id in the same way, with the source list deciding
                    // membership and order.
                    List<GMProxyFile_Model> m_ProxyFilesCopy = new List<GMProxyFile_Model>(contextModel.m_ProxyFiles.Count);
                    foreach (GMProxyFile_Model newModel in contextModel.m_ProxyFiles)
                    {
                        GMProxyFile_Model oldModel = m_ProxyFiles?.Find(_model => { return _model.id == newModel.id; });
                        if (oldModel != null)
                        {
                            oldModel.OverwriteWithModel(newModel, _changeList);
                            m_ProxyFilesCopy.Add(oldModel);
                        }
                        else
                        {
                            m_ProxyFilesCopy.Add(newModel);
                        }
                    }
                    m_ProxyFiles = m_ProxyFilesCopy;
                }
                // A change entry for proxy files is always recorded, whatever the merge did.
                _changeList.Add(new ModelPropertyChange(this, "ProxyFiles"));
                //@OSAUMember:6.0-latest(property:"copyToTargets",localisable:"0",defaultObj:"-1")
                if (m_copyToTargets != contextModel.m_copyToTargets) { m_copyToTargets = contextModel.m_copyToTargets; _changeList.Add(new ModelPropertyChange(this, "copyToTargets")); }
                //@OSAUMember:5.0-5.0(property:"order",localisable:"0",defaultObj:"")
                m_order = contextModel.m_order != null ? new List<Guid>(contextModel.m_order) : null;
                // The order list is replaced wholesale by a copy of the source's list, so its
                // change entry is recorded unconditionally.
                _changeList.Add(new ModelPropertyChange(this, "order"));

            }
        }

        /// <summary>Gets all children SubMVCModels</summary>
        public override List<ModelBase> AllSubMVCModels()
        {
            // The base list comes first; then each non-null child is followed at once by its own
            // descendants, giving a depth-first, pre-order list grouped by collection.
            List<ModelBase> subs = base.AllSubMVCModels();
            if (m_functions != null)
            {
                foreach (GMExtensionFunction_Model subModel in m_functions)
                {
                    if (subModel != null)
                    {
                        subs.Add(subModel);
                        // Recursion pulls in grandchildren, so the result covers the whole subtree
                        // below this file.
                        subs.AddRange(subModel.AllSubMVCModels());
                    }
                }
            }
            if (m_constants != null)
            {
                foreach (GMExtensionConstant_Model subModel in m_constants)
                {
                    if (subModel != null)
                    {
                        subs.Add(subModel);
                        subs.AddRange(subModel.AllSubMVCModels());
                    }
                }
            }
            if (m_ProxyFiles != null)
            {
                foreach (GMProxyFile_Model subModel in m_ProxyFiles)
                {
                    if (subModel != null)
                    {
                        subs.Add(subModel);
                        subs.AddRange(subModel.AllSubMVCModels());
                    }
                }
            }
            // For example, functions [f1] with a child g, and constants [c1], give base entries
            // followed by f1, g, c1.
            return subs;
        }
        /// <summary>Create the main controller for this model.</summary>
        protected override void CreateController()
        {
            // Called lazily by the controller getter the first time m_controller is null; the
            // getter then casts the result to GMExtensionFile_Controller.
            m_controller = CreateAccess(typeof(GMExtensionFile_Controller));
        }
        /// <summary>Create the main view for this model.</summary>
        protected override void CreateView()
        {
            // Called lazily by the view getter the first time m_view is null.
            m_view = CreateAccess(typeof(GMExtensionFile_View));
        }
        /// <summary>
        /// Calls Delete on every non-null child in the three collections; this override does not
        /// call a base implementation.
        /// </summary>
        internal override void DeleteMVCObjectReferences()
        {
            if (m_functions != null)
            {
                foreach (GMExtensionFunction_Model subModel in m_functions) { if (subModel != null) { subModel.Delete(); } }
            }
            if (m_constants != null)
            {
                foreach (GMExtensionConstant_Model subModel in m_constants) { if (subModel != null) { subModel.Delete(); } }
            }
            if (m_ProxyFiles != null)
            {
                foreach (GMProxyFile_Model subModel in m_ProxyFiles) { if (subModel != null) { subModel.Delete(); } }
            }
        }
        /// <summary>
        /// Calls Destroy on every non-null child, walking a snapshot of each list so that any
        /// change to the live list during a Destroy call cannot invalidate the enumeration.
        /// </summary>
        internal override void DestroyMVCObjectReferences()
        {
            if (m_functions != null)
            {
                // new List<> copies the references first, so the foreach runs over a fixed set
                // even if m_functions is changed meanwhile.
                foreach (GMExtensionFunction_Model subModel in new List<GMExtensionFunction_Model>(m_functions)) { if (subModel != null) { subModel.Destroy(); } }
            }
            if (m_constants != null)
            {
                foreach (GMExtensionConstant_Model subModel in new List<GMExtensionConstant_Model>(m_constants)) { if (subModel != null) { subModel.Destroy(); } }
            }
            if (m_ProxyFiles != null)
            {
                foreach (GMProxyFile_Model subModel in new List<GMProxyFile_Model>(m_ProxyFiles)) { if (subModel != null) { subModel.Destroy(); } }
            }
        }
        /// <summary>
        /// Mirrors DestroyMVCObjectReferences but calls Dispose, again walking snapshot copies of
        /// each child list.
        /// </summary>
        internal override void DisposeMVCObjectReferences()
        {
            if (m_functions != null)
            {
                foreach (GMExtensionFunction_Model subModel in new List<GMExtensionFunction_Model>(m_functions)) { if (subModel != null) { subModel.Dispose(); } }
            }
            if (m_constants != null)
            {
                foreach (GMExtensionConstant_Model subModel in new List<GMExtensionConstant_Model>(m_constants)) { if (subModel != null) { subModel.Dispose(); } }
            }
            if (m_ProxyFiles != null)
            {
                foreach (GMProxyFile_Model subModel in new List<GMProxyFile_Model>(m_ProxyFiles)) { if (subModel != null) { subModel.Dispose(); } }
            }
        }
        /// <summary>
        /// Returns the names of the child collections that have delta changes for the given config,
        /// in the order functions, constants, ProxyFiles; an empty list means none do.
        /// </summary>
        protected override List<string> CollectionsWithDeltaChanges(string _configName)
        {
            List<string> collections = new List<string>();
            // The lists are read through the properties, so they come from GetConfigProperty, not
            // straight from the fields.
            if (ListHasDeltaChanges(this.functions, _configName)) { collections.Add("functions"); }
            if (ListHasDeltaChanges(this.constants, _configName)) { collections.Add("constants"); }
            if (ListHasDeltaChanges(this.ProxyFiles, _configName)) { collections.Add("ProxyFiles"); }
            return collections;
        }
        /// <summary>
        /// When a delta is stored for _configName, its recorded list changes are applied to the
        /// four lists, including order; without a stored delta, only the base step runs.
        /// </summary>
        internal override void PushConfig_Collections(string _configName)
        {
            ConfigDelta top;
            // TryGetValue avoids an exception for config names that have no stored delta.
            if (ConfigDeltas.TryGetValue(_configName, out top))
            {
                top.RestoreListChanges(this.functions, "functions");
                top.RestoreListChanges(this.constants, "constants");
                top.RestoreListChanges(this.ProxyFiles, "ProxyFiles");
                top.RestoreListChanges(this.order, "order");
            }
            // The base step runs after the lists have been restored, so base processing sees the
            // config's list contents.
            base.PushConfig_Collections(_configName);
        }
        /// <summary>
        /// Records the current list contents into the delta on top of the config stack; the stack
        /// is left the same depth as before the base call.
        /// </summary>
        internal override void PopConfig_Collections()
        {
            // An empty stack has no delta to record into, so the method returns before calling the
            // base either.
            if (ConfigStack.Count == 0) { return; }
            // The delta is popped only to get the top item; it is pushed back after the lists have
            // been enumerated into it.
            ConfigDelta top = ConfigStack.Pop();
            top.EnumerateListChanges(this.functions, "functions");
            top.EnumerateListChanges(this.constants, "constants");
            top.EnumerateListChanges(this.ProxyFiles, "ProxyFiles");
            top.EnumerateListChanges(this.order, "order");
            // Pushing it back before base.PopConfig_Collections leaves the base implementation to
            // do the actual pop.
            ConfigStack.Push(top);
            base.PopConfig_Collections();
        }
        /// <summary>
        /// Sends a reflected config operation down the tree: the same method and arguments are
        /// invoked on each non-null function, constant and proxy file.
        /// </summary>
        protected override void MVCConfigsFunction(MethodBase _method, object[] _params)
        {
            // MethodBase.Invoke runs _method against the child instance, so _method must be
            // declared on a type that each child is.
            if (this.functions != null) { foreach (GMExtensionFunction_Model subModel in this.functions) { if (subModel != null) { _method.Invoke(subModel, _params); } } }
            if (this.constants != null) { foreach (GMExtensionConstant_Model subModel in this.constants) { if (subModel != null) { _method.Invoke(subModel, _params); } } }
            if (this.ProxyFiles != null) { foreach (GMProxyFile_Model subModel in this.ProxyFiles) { if (subModel != null) { _method.Invoke(subModel, _params); } } }
         }
        /// <summary>
        /// Each non-null child adds its deltas to the one shared dictionary, which is keyed first
        /// by config name and then by Guid.
        /// </summary>
        protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
        {
            if (this.functions != null) { foreach (GMExtensionFunction_Model subModel in this.functions) { if (subModel != null) { subModel.AbsorbConfigDeltas(_configDeltas); } } }
            if (this.constants != null) { foreach (GMExtensionConstant_Model subModel in this.constants) { if (subModel != null) { subModel.AbsorbConfigDeltas(_configDeltas); } } }
            if (this.ProxyFiles != null) { foreach (GMProxyFile_Model subModel in this.ProxyFiles) { if (subModel != null) { subModel.AbsorbConfigDeltas(_configDeltas); } } }
        }
        /// <summary>
        /// Returns true as soon as any child reports dirty, checking functions, constants and proxy
        /// files in turn; only when none is dirty does it fall back to the base result.
        /// </summary>
        protected override bool CheckSubMVCDirty()
        {
            if (m_functions != null)
            {
                foreach (GMExtensionFunction_Model subModel in m_functions)
                {
                    // CheckDirty on a child may itself recurse into that child's sub-models, so
                    // one dirty descendant anywhere marks this file as dirty.
                    if (subModel != null && subModel.CheckDirty()) { return true; }
                }
            }
            if (m_constants != null)
            {
                foreach (GMExtensionConstant_Model subModel in m_constants)
                {
                    if (subModel != null && subModel.CheckDirty()) { return true; }
                }
            }
            if (m_ProxyFiles != null)
            {
                foreach (GMProxyFile_Model subModel in m_ProxyFiles)
                {
                    if (subModel != null && subModel.CheckDirty()) { return true; }
                }
            }
            // Reached only when no child in any of the three lists is dirty.
            return base.CheckSubMVCDirty();
        }
        /// <summary>
        /// Sets the dirty flag on every non-null child, passing true as the second SetDirty
        /// argument, before the base step runs.
        /// </summary>
        protected override void SetSubMVCDirty(bool _dirty)
        {
            if (m_functions != null) { foreach (GMExtensionFunction_Model subModel in m_functions) { if (subModel != null) { subModel.SetDirty(_dirty, true); } } }
            if (m_constants != null) { foreach (GMExtensionConstant_Model subModel in m_constants) { if (subModel != null) { subModel.SetDirty(_dirty, true); } } }
            if (m_ProxyFiles != null) { foreach (GMProxyFile_Model subModel in m_ProxyFiles) { if (subModel != null) { subModel.SetDirty(_dirty, true); } } }
            base.SetSubMVCDirty(_dirty);
        }
        /// <summary>
        /// Registers each child with the ModelManager before recursing into that child's own
        /// sub-models, so parents are registered before their children; the base step runs last.
        /// </summary>
        public override void RegisterSubMVCModels()
        {
            if (m_functions != null)
            {
                foreach (GMExtensionFunction_Model subModel in m_functions)
                {
                    if (subModel != null)
                    {
                        // A null child is skipped entirely, so none of its sub-models are
                        // registered.
                        ModelManager.RegisterObject(subModel);
                        subModel.RegisterSubMVCModels();
                    }
                }
            }
            if (m_constants != null)
            {
                foreach (GMExtensionConstant_Model subModel in m_constants)
                {
                    if (subModel != null)
                    {
                        ModelManager.RegisterObject(subModel);
                        subModel.RegisterSubMVCModels();
                    }
                }
            }
            if (m_ProxyFiles != null)
            {
                foreach (GMProxyFile_Model subModel in m_ProxyFiles)
                {
                    if (subModel != null)
                    {
                        ModelManager.RegisterObject(subModel);
                        subModel.RegisterSubMVCModels();
                    }
                }
            }
            base.RegisterSubMVCModels();
        }
        /// <summary>
        /// Same walk as RegisterSubMVCModels but with ReregisterObject, for children whose
        /// registration already exists.
        /// </summary>
        internal override void ReregisterSubMVCModels()
        {
            if (m_functions != null)
            {
                foreach (GMExtensionFunction_Model subModel in m_functions)
                {
                    if (subModel != null)
                    {
                        ModelManager.ReregisterObject(subModel);
                        subModel.ReregisterSubMVCModels();
                    }
                }
            }
            if (m_constants != null)
            {
                foreach (GMExtensionConstant_Model subModel in m_constants)
                {
                    if (subModel != null)
                    {
                        ModelManager.ReregisterObject(subModel);
                        subModel.ReregisterSubMVCModels();
                    }
                }
            }
            if (m_ProxyFiles != null)
            {
                foreach (GMProxyFile_Model subModel in m_ProxyFiles)
                {
                    if (subModel != null)
                    {
                        ModelManager.ReregisterObject(subModel);
                        subModel.ReregisterSubMVCModels();
                    }
                }
            }
            base.ReregisterSubMVCModels();
        }
        /// <summary>
        /// Clears the given config's delta on each child, reading the lists through the properties,
        /// and then clears this model's own through the base call.
        /// </summary>
        protected override void ClearSubMVCConfigDeltas(string _config)
        {
            if (this.functions != null)
            {
                foreach (GMExtensionFunction_Model subModel in this.functions)
                {
                    if (subModel != null) { subModel.ClearConfigDelta(_config); }
                }
            }
            if (this.constants != null)
            {
                foreach (GMExtensionConstant_Model subModel in this.constants)
                {
                    if (subModel != null) { subModel.ClearConfigDelta(_config); }
                }
            }
            if (this.ProxyFiles != null)
            {
                foreach (GMProxyFile_Model subModel in this.ProxyFiles)
                {
                    if (subModel != null) { subModel.ClearConfigDelta(_config); }
                }
            }
            base.ClearSubMVCConfigDeltas(_config);
        }
        /// <summary>
        /// Prepares the model after loading: builds the order list if it is missing, then finalises
        /// every child, and finally the base.
        /// </summary>
        public override void Finalise()
        {
            // re-build the order from the functions and constants
            if (m_order == null)
            {
                // The rebuilt order lists all function ids, then all constant ids. For example,
                // functions f1, f2 and constant c1 give [f1, f2, c1]; proxy files are never
                // included.
                m_order = new List<Guid>();
                foreach (GMExtensionFunction_Model mod in functions) { m_order.Add(mod.id); }
                foreach (GMExtensionConstant_Model mod in constants) { m_order.Add(mod.id); }
            }
            // Child finalisation runs after the order is rebuilt, so the children are finalised
            // with a complete order already in place.
            if (m_functions != null)
            {
                foreach (GMExtensionFunction_Model subModel in m_functions)
                {
                    if (subModel != null) { subModel.Finalise(); }
                }
            }
            if (m_constants != null)
            {
                foreach (GMExtensionConstant_Model subModel in m_constants)
                {
                    if (subModel != null) { subModel.Finalise(); }
                }
            }
            if (m_ProxyFiles != null)
            {
                foreach (GMProxyFile_Model subModel in m_ProxyFiles)
                {
                    if (subModel != null) { subModel.Finalise(); }
                }
            }
            // The base is finalised last, after every child has been finalised.
            base.Finalise();
        }

        /// <summary>
        /// Describes the shape of the extension data that FixDeprecatedValues reads in order to
        /// fill copyToTargets.
        /// </summary>
        [DataContract]
        internal class OriginalFormat
        {
            /// <summary>
            /// Maps a config name to a copy-to-targets value; the key "default" stands for the base
            /// value.
            /// </summary>
            [DataMember] internal Dictionary<string, long> ConfigOptions { get; set; }
            [DataMember] internal long maskTarget { get; set; }
        }

        /// <summary>
        /// Converts any ConfigOptions found in the extension data into copyToTargets values, one
        /// per config, and then runs the base fixes.
        /// </summary>
        public override void FixDeprecatedValues()
        {
            // convert config options over to copyToTargets
            if (HasExtensionData(nameof(OriginalFormat.ConfigOptions)))
            {
                // The extension data is parsed into an OriginalFormat instance, and only its
                // ConfigOptions map is used here.
                Dictionary<string, long> copy = (ParseExtensionData(typeof(OriginalFormat), GetType()) as OriginalFormat).ConfigOptions;
                foreach (KeyValuePair<string, long> port in copy)
                {
                    // The "default" key is matched regardless of case and writes the model's base
                    // value. For example, {"default": 5, "Release": 3} sets copyToTargets to 5 and
                    // then, under config "Release", to 3.
                    if (port.Key.Equals("default", StringComparison.OrdinalIgnoreCase))
                    {
                        copyToTargets = port.Value;
                    }
                    else
                    {
                        // Any other key is pushed as the active config, so the setter below stores
                        // the value for that config instead of the base value.
                        PushConfig(port.Key, false);
                        copyToTargets = port.Value;
                        // Popping restores the previous config before the next entry, so no value
                        // leaks into a different config.
                        PopConfig(true);
                    }
                }
            }

            // The base fixes run after copyToTargets has been converted.
            base.FixDeprecatedValues();
        }
        /// <summary>Clone a GMExtensionFile_Model and return the clone.</summary>
        public GMExtensionFile_Model Clone()
        {
            // The `as` cast gives null if base.Clone returns something that is not a
            // GMExtensionFile_Model.
            return base.Clone() as GMExtensionFile_Model;
        }
    }
}
