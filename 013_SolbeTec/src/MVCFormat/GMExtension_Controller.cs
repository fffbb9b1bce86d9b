/*
 * Exposes a GMExtension_Model through editable properties tagged for the inspector. Scalar values
 * are read and written straight through to the model, while child lists are translated between
 * model objects and their controllers. Every setter first checks the model's locked flag and does
 * nothing while it is set. List getters build a fresh list on each call, so edits to a returned
 * list reach the model only when that list is assigned back through the setter, which resolves
 * each entry by id through the model manager. Deserialization is handed to the model.
 */
using System;
using System.Collections.Generic;
using SolbeTec.Core;
using SolbeTec.Resources;
using SolbeTec.Inspector;
using Newtonsoft.Json;
using SolbeTec;

namespace SolbeTec.MVCFormat
{
    /// <summary>
    /// Controller for one extension resource; it declares no fields of its own and reads and writes
    /// everything through the model object passed to the base constructor.
    /// </summary>
    [Inspectable ("GMExtension", null, 6232, IsLocalised = false)]
    public class GMExtension_Controller : GMResource_Controller
    {
        #region Model objects

        /// <summary>
        /// Typed access to the wrapped model. The as cast yields null when m_pObject is not a
        /// GMExtension_Model, and every property below would then throw NullReferenceException on
        /// its first model access.
        /// </summary>
        private GMExtension_Model objectModel { get { return m_pObject as GMExtension_Model; } }
        
        #endregion

        #region Model/View/Controller Registering
        /// <summary>
        /// Reports the model type this controller is paired with, overriding the base registration
        /// member.
        /// </summary>
        internal override Type ModelType { get { return typeof(GMExtension_Model); } }
        /// <summary>
        /// Returns the view attached to the same model object; the as cast gives null instead of
        /// throwing when that view is not a GMExtension_View.
        /// </summary>
        public GMExtension_View view { get { return m_pObject.view as GMExtension_View; } }
        
        #endregion

        #region Inheritence Properties
        /// <summary>
        /// Always returns typeof(GMResource_Controller), whatever the instance.
        /// </summary>
        public System.Type parentType { get { return typeof(GMResource_Controller); } }
        /// <summary>
        /// Returns this same instance typed as its base class, not a separate parent object, so
        /// anything done through it acts on this controller's model.
        /// </summary>
        public GMResource_Controller parent { get { return this; } }
        #endregion

        #region Properties
        /// <summary>
        /// Scalar properties like this one read straight from the model on every call. The setter
        /// writes only while the model is unlocked; a write to a locked model is dropped without an
        /// exception, so a caller cannot tell from the assignment whether it took effect.
        /// </summary>
        [Inspectable ("optionsFile", "Inspector_Tooltip_optionsFile", 6261, IsLocalised = false)] 
        public string optionsFile
        {
            get { return objectModel.optionsFile; }
            set { if (!objectModel.locked) objectModel.optionsFile = value; }
        }

        /// <summary>
        /// Child option list, exposed as controllers while the model stores GMExtensionOption_Model
        /// objects.
        /// </summary>
        [Inspectable ("options", "Inspector_Tooltip_options", 6271, IsLocalised = false)] 
        public List<GMExtensionOption_Controller> options
        {
            get
            {
                // A null model list is reported as null rather than as an empty list, so callers
                // must handle both cases.
                if (objectModel.options == null)
                    return null;
                // A new list is built on every read; adding to or removing from it does not touch
                // the model.
                var list = new List<GMExtensionOption_Controller>();
                // Null model entries are skipped, so the result can be shorter than the stored
                // list: a model list of [A, null, B] yields two items, A.controller and
                // B.controller, in that order.
                foreach (GMExtensionOption_Model val in objectModel.options)
                    if (val != null)
                        list.Add(val.controller);

                return list;

            }
            set
            {
                // While locked, the whole assignment is ignored, including an assignment of null.
                if (!objectModel.locked)
                {
                    // Assigning null sets the model list to null, not to an empty list.
                    if (value == null)
                        objectModel.options = null;
                    else
                    {
                        // The model list is rebuilt from ids rather than from the controllers
                        // themselves, so each incoming controller must carry the id of an option
                        // model that this model's ModelManager can find.
                        var list = new List<GMExtensionOption_Model>();
                        // Each lookup result is added without a check, one per incoming item and
                        // in the same order. A null element in value throws when val.id is read.
                        // Reading the list and assigning it back drops any null model entries,
                        // because the getter skipped them.
                        foreach (var val in value)
                            list.Add(m_pObject.ModelManager.FindObject<GMExtensionOption_Model>(val.id));
                        // The previous model list is replaced as a whole, not merged with the new
                        // one.
                        objectModel.options = list;
                    }
                }

            }
        }

        [Inspectable ("exportToGame", "Inspector_Tooltip_exportToGame", 6281, IsLocalised = false)] 
        public bool exportToGame
        {
            get { return objectModel.exportToGame; }
            set { if (!objectModel.locked) objectModel.exportToGame = value; }
        }

        /// <summary>
        /// The long is stored exactly as given; nothing here checks its range or value.
        /// </summary>
        [Inspectable ("supportedTargets", "Inspector_Tooltip_supportedTargets", 6291, IsLocalised = false)] 
        public long supportedTargets
        {
            get { return objectModel.supportedTargets; }
            set { if (!objectModel.locked) objectModel.supportedTargets = value; }
        }

        [Inspectable ("extensionName", "Inspector_Tooltip_extensionName", 6301, IsLocalised = false)] 
        public string extensionName
        {
            get { return objectModel.extensionName; }
            set { if (!objectModel.locked) objectModel.extensionName = value; }
        }

        [Inspectable ("version", "Inspector_Tooltip_version", 6311, IsLocalised = false)] 
        public string version
        {
            get { return objectModel.version; }
            set { if (!objectModel.locked) objectModel.version = value; }
        }

        [Inspectable ("packageID", "Inspector_Tooltip_packageID", 6321, IsLocalised = false)] 
        public string packageID
        {
            get { return objectModel.packageID; }
            set { if (!objectModel.locked) objectModel.packageID = value; }
        }

        [Inspectable ("productID", "Inspector_Tooltip_productID", 6331, IsLocalised = false)] 
        public string productID
        {
            get { return objectModel.productID; }
            set { if (!objectModel.locked) objectModel.productID = value; }
        }

        [Inspectable ("author", "Inspector_Tooltip_author", 6341, IsLocalised = false)] 
        public string author
        {
            get { return objectModel.author; }
            set { if (!objectModel.locked) objectModel.author = value; }
        }

        /// <summary>
        /// DateTime is a value type, so the getter hands out a copy and the model's date can change
        /// only through the setter.
        /// </summary>
        [Inspectable ("date", "Inspector_Tooltip_date", 6351, IsLocalised = false)] 
        public System.DateTime date
        {
            get { return objectModel.date; }
            set { if (!objectModel.locked) objectModel.date = value; }
        }

        [Inspectable ("license", "Inspector_Tooltip_license", 6361, IsLocalised = false)] 
        public string license
        {
            get { return objectModel.license; }
            set { if (!objectModel.locked) objectModel.license = value; }
        }

        [Inspectable ("description", "Inspector_Tooltip_description", 6371, IsLocalised = false)] 
        public string description
        {
            get { return objectModel.description; }
            set { if (!objectModel.locked) objectModel.description = value; }
        }

        [Inspectable ("helpfile", "Inspector_Tooltip_helpfile", 6381, IsLocalised = false)] 
        public string helpfile
        {
            get { return objectModel.helpfile; }
            set { if (!objectModel.locked) objectModel.helpfile = value; }
        }

        [Inspectable ("iosProps", "Inspector_Tooltip_iosProps", 6391, IsLocalised = false)] 
        public bool iosProps
        {
            get { return objectModel.iosProps; }
            set { if (!objectModel.locked) objectModel.iosProps = value; }
        }

        [Inspectable ("tvosProps", "Inspector_Tooltip_tvosProps", 6401, IsLocalised = false)] 
        public bool tvosProps
        {
            get { return objectModel.tvosProps; }
            set { if (!objectModel.locked) objectModel.tvosProps = value; }
        }

        [Inspectable ("androidProps", "Inspector_Tooltip_androidProps", 6411, IsLocalised = false)] 
        public bool androidProps
        {
            get { return objectModel.androidProps; }
            set { if (!objectModel.locked) objectModel.androidProps = value; }
        }

        [Inspectable ("installdir", "Inspector_Tooltip_installdir", 6421, IsLocalised = false)] 
        public string installdir
        {
            get { return objectModel.installdir; }
            set { if (!objectModel.locked) objectModel.installdir = value; }
        }

        /// <summary>
        /// Files use the same read and write scheme as options: null entries are skipped on read,
        /// null means null, and a locked model ignores the assignment.
        /// </summary>
        [Inspectable ("files", "Inspector_Tooltip_files", 6431, IsLocalised = false)] 
        public List<GMExtensionFile_Controller> files
        {
            get
            {
                if (objectModel.files == null)
                    return null;
                var list = new List<GMExtensionFile_Controller>();
                foreach (GMExtensionFile_Model val in objectModel.files)
                    if (val != null)
                        list.Add(val.controller);

                return list;

            }
            set
            {
                if (!objectModel.locked)
                {
                    if (value == null)
                        objectModel.files = null;
                    else
                    {
                        var list = new List<GMExtensionFile_Model>();
                        // Lookups here ask for GMExtensionFile_Model, so the incoming ids must
                        // belong to file models known to the ModelManager.
                        foreach (var val in value)
                            list.Add(m_pObject.ModelManager.FindObject<GMExtensionFile_Model>(val.id));
                        objectModel.files = list;
                    }
                }

            }
        }

        [Inspectable ("classname", "Inspector_Tooltip_classname", 6441, IsLocalised = false)] 
        public string classname
        {
            get { return objectModel.classname; }
            set { if (!objectModel.locked) objectModel.classname = value; }
        }

        [Inspectable ("tvosclassname", "Inspector_Tooltip_tvosclassname", 6451, IsLocalised = false)] 
        public string tvosclassname
        {
            get { return objectModel.tvosclassname; }
            set { if (!objectModel.locked) objectModel.tvosclassname = value; }
        }

        [Inspectable ("tvosdelegatename", "Inspector_Tooltip_tvosdelegatename", 6461, IsLocalised = false)] 
        public string tvosdelegatename
        {
            get { return objectModel.tvosdelegatename; }
            set { if (!objectModel.locked) objectModel.tvosdelegatename = value; }
        }

        [Inspectable ("iosdelegatename", "Inspector_Tooltip_iosdelegatename", 6471, IsLocalised = false)] 
        public string iosdelegatename
        {
            get { return objectModel.iosdelegatename; }
            set { if (!objectModel.locked) objectModel.iosdelegatename = value; }
        }

        [Inspectable ("androidclassname", "Inspector_Tooltip_androidclassname", 6481, IsLocalised = false)] 
        public string androidclassname
        {
            get { return objectModel.androidclassname; }
            set { if (!objectModel.locked) objectModel.androidclassname = value; }
        }

        [Inspectable ("sourcedir", "Inspector_Tooltip_sourcedir", 6491, IsLocalised = false)] 
        public string sourcedir
        {
            get { return objectModel.sourcedir; }
            set { if (!objectModel.locked) objectModel.sourcedir = value; }
        }

        [Inspectable ("androidsourcedir", "Inspector_Tooltip_androidsourcedir", 6501, IsLocalised = false)] 
        public string androidsourcedir
        {
            get { return objectModel.androidsourcedir; }
            set { if (!objectModel.locked) objectModel.androidsourcedir = value; }
        }

        [Inspectable ("macsourcedir", "Inspector_Tooltip_macsourcedir", 6511, IsLocalised = false)] 
        public string macsourcedir
        {
            get { return objectModel.macsourcedir; }
            set { if (!objectModel.locked) objectModel.macsourcedir = value; }
        }

        [Inspectable ("maccompilerflags", "Inspector_Tooltip_maccompilerflags", 6521, IsLocalised = false)] 
        public string maccompilerflags
        {
            get { return objectModel.maccompilerflags; }
            set { if (!objectModel.locked) objectModel.maccompilerflags = value; }
        }

        [Inspectable ("tvosmaccompilerflags", "Inspector_Tooltip_tvosmaccompilerflags", 6531, IsLocalised = false)] 
        public string tvosmaccompilerflags
        {
            get { return objectModel.tvosmaccompilerflags; }
            set { if (!objectModel.locked) objectModel.tvosmaccompilerflags = value; }
        }

        [Inspectable ("maclinkerflags", "Inspector_Tooltip_maclinkerflags", 6541, IsLocalised = false)] 
        public string maclinkerflags
        {
            get { return objectModel.maclinkerflags; }
            set { if (!objectModel.locked) objectModel.maclinkerflags = value; }
        }

        [Inspectable ("tvosmaclinkerflags", "Inspector_Tooltip_tvosmaclinkerflags", 6551, IsLocalised = false)] 
        public string tvosmaclinkerflags
        {
            get { return objectModel.tvosmaclinkerflags; }
            set { if (!objectModel.locked) objectModel.tvosmaclinkerflags = value; }
        }

        [Inspectable ("iosplistinject", "Inspector_Tooltip_iosplistinject", 6561, IsLocalised = false)] 
        public string iosplistinject
        {
            get { return objectModel.iosplistinject; }
            set { if (!objectModel.locked) objectModel.iosplistinject = value; }
        }

        [Inspectable ("tvosplistinject", "Inspector_Tooltip_tvosplistinject", 6571, IsLocalised = false)] 
        public string tvosplistinject
        {
            get { return objectModel.tvosplistinject; }
            set { if (!objectModel.locked) objectModel.tvosplistinject = value; }
        }

        [Inspectable ("androidinject", "Inspector_Tooltip_androidinject", 6581, IsLocalised = false)] 
        public string androidinject
        {
            get { return objectModel.androidinject; }
            set { if (!objectModel.locked) objectModel.androidinject = value; }
        }

        [Inspectable ("androidmanifestinject", "Inspector_Tooltip_androidmanifestinject", 6591, IsLocalised = false)] 
        public string androidmanifestinject
        {
            get { return objectModel.androidmanifestinject; }
            set { if (!objectModel.locked) objectModel.androidmanifestinject = value; }
        }

        [Inspectable ("androidactivityinject", "Inspector_Tooltip_androidactivityinject", 6601, IsLocalised = false)] 
        public string androidactivityinject
        {
            get { return objectModel.androidactivityinject; }
            set { if (!objectModel.locked) objectModel.androidactivityinject = value; }
        }

        [Inspectable ("gradleinject", "Inspector_Tooltip_gradleinject", 6611, IsLocalised = false)] 
        public string gradleinject
        {
            get { return objectModel.gradleinject; }
            set { if (!objectModel.locked) objectModel.gradleinject = value; }
        }

        /// <summary>
        /// iOS system framework entries. This list and the three framework lists after it share the
        /// GMExtensionFrameworkEntry types and this exact get and set pattern, but each is stored
        /// in its own model field.
        /// </summary>
        [Inspectable ("iosSystemFrameworkEntries", "Inspector_Tooltip_iosSystemFrameworkEntries", 6621, IsLocalised = false)] 
        public List<GMExtensionFrameworkEntry_Controller> iosSystemFrameworkEntries
        {
            get
            {
                if (objectModel.iosSystemFrameworkEntries == null)
                    return null;
                var list = new List<GMExtensionFrameworkEntry_Controller>();
                foreach (GMExtensionFrameworkEntry_Model val in objectModel.iosSystemFrameworkEntries)
                    if (val != null)
                        list.Add(val.controller);

                return list;

            }
            set
            {
                if (!objectModel.locked)
                {
                    if (value == null)
                        objectModel.iosSystemFrameworkEntries = null;
                    else
                    {
                        var list = new List<GMExtensionFrameworkEntry_Model>();
                        foreach (var val in value)
                            list.Add(m_pObject.ModelManager.FindObject<GMExtensionFrameworkEntry_Model>(val.id));
                        objectModel.iosSystemFrameworkEntries = list;
                    }
                }

            }
        }

        /// <summary>
        /// Backed by the model's tvosSystemFrameworkEntries field; assigning it never changes the
        /// other framework lists.
        /// </summary>
        [Inspectable ("tvosSystemFrameworkEntries", "Inspector_Tooltip_tvosSystemFrameworkEntries", 6631, IsLocalised = false)] 
        public List<GMExtensionFrameworkEntry_Controller> tvosSystemFrameworkEntries
        {
            get
            {
                if (objectModel.tvosSystemFrameworkEntries == null)
                    return null;
                var list = new List<GMExtensionFrameworkEntry_Controller>();
                foreach (GMExtensionFrameworkEntry_Model val in objectModel.tvosSystemFrameworkEntries)
                    if (val != null)
                        list.Add(val.controller);

                return list;

            }
            set
            {
                if (!objectModel.locked)
                {
                    if (value == null)
                        objectModel.tvosSystemFrameworkEntries = null;
                    else
                    {
                        var list = new List<GMExtensionFrameworkEntry_Model>();
                        foreach (var val in value)
                            list.Add(m_pObject.ModelManager.FindObject<GMExtensionFrameworkEntry_Model>(val.id));
                        objectModel.tvosSystemFrameworkEntries = list;
                    }
                }

            }
        }

        /// <summary>
        /// Backed by iosThirdPartyFrameworkEntries, with the same id lookup as the system lists, so
        /// the ids must belong to GMExtensionFrameworkEntry_Model objects.
        /// </summary>
        [Inspectable ("iosThirdPartyFrameworkEntries", "Inspector_Tooltip_iosThirdPartyFrameworkEntries", 6641, IsLocalised = false)] 
        public List<GMExtensionFrameworkEntry_Controller> iosThirdPartyFrameworkEntries
        {
            get
            {
                if (objectModel.iosThirdPartyFrameworkEntries == null)
                    return null;
                var list = new List<GMExtensionFrameworkEntry_Controller>();
                foreach (GMExtensionFrameworkEntry_Model val in objectModel.iosThirdPartyFrameworkEntries)
                    if (val != null)
                        list.Add(val.controller);

                return list;

            }
            set
            {
                if (!objectModel.locked)
                {
                    if (value == null)
                        objectModel.iosThirdPartyFrameworkEntries = null;
                    else
                    {
                        var list = new List<GMExtensionFrameworkEntry_Model>();
                        foreach (var val in value)
                            list.Add(m_pObject.ModelManager.FindObject<GMExtensionFrameworkEntry_Model>(val.id));
                        objectModel.iosThirdPartyFrameworkEntries = list;
                    }
                }

            }
        }

        /// <summary>
        /// Backed by tvosThirdPartyFrameworkEntries; reading and assigning back drops any null
        /// entries, as with the other framework lists.
        /// </summary>
        [Inspectable ("tvosThirdPartyFrameworkEntries", "Inspector_Tooltip_tvosThirdPartyFrameworkEntries", 6651, IsLocalised = false)] 
        public List<GMExtensionFrameworkEntry_Controller> tvosThirdPartyFrameworkEntries
        {
            get
            {
                if (objectModel.tvosThirdPartyFrameworkEntries == null)
                    return null;
                var list = new List<GMExtensionFrameworkEntry_Controller>();
                foreach (GMExtensionFrameworkEntry_Model val in objectModel.tvosThirdPartyFrameworkEntries)
                    if (val != null)
                        list.Add(val.controller);

                return list;

            }
            set
            {
                if (!objectModel.locked)
                {
                    if (value == null)
                        objectModel.tvosThirdPartyFrameworkEntries = null;
                    else
                    {
                        var list = new List<GMExtensionFrameworkEntry_Model>();
                        foreach (var val in value)
                            list.Add(m_pObject.ModelManager.FindObject<GMExtensionFrameworkEntry_Model>(val.id));
                        objectModel.tvosThirdPartyFrameworkEntries = list;
                    }
                }

            }
        }

        /// <summary>
        /// A string list copied in both directions: the getter returns a copy, and the setter
        /// stores a copy of value, so later edits on either side do not reach the other.
        /// </summary>
        [Inspectable ("IncludedResources", "Inspector_Tooltip_IncludedResources", 6661, IsLocalised = false)] 
        public List<string> IncludedResources
        {
            get { return objectModel.IncludedResources == null ? null : new List<string>(objectModel.IncludedResources); }
            // Null is stored as null; only a non-null value is copied, and any null strings inside
            // it are copied along as they are.
            set { if (!objectModel.locked) { if (value == null) objectModel.IncludedResources = null; else objectModel.IncludedResources = new List<string>(value); } }
        }

        /// <summary>
        /// Same copying and locking rules as IncludedResources, on its own model field.
        /// </summary>
        [Inspectable ("androidPermissions", "Inspector_Tooltip_androidPermissions", 6671, IsLocalised = false)] 
        public List<string> androidPermissions
        {
            get { return objectModel.androidPermissions == null ? null : new List<string>(objectModel.androidPermissions); }
            set { if (!objectModel.locked) { if (value == null) objectModel.androidPermissions = null; else objectModel.androidPermissions = new List<string>(value); } }
        }

        /// <summary>
        /// Stored exactly as given, with no validation here, like supportedTargets.
        /// </summary>
        [Inspectable ("copyToTargets", "Inspector_Tooltip_copyToTargets", 6681, IsLocalised = false)] 
        public long copyToTargets
        {
            get { return objectModel.copyToTargets; }
            set { if (!objectModel.locked) objectModel.copyToTargets = value; }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Passes the model to the base constructor and does no setup of its own.
        /// </summary>
        public GMExtension_Controller (GMExtension_Model _model) : base (_model) { }
        #endregion

        #region Object Methods
        /// <summary>
        /// Hides the base Clone with a typed version; the explicit cast throws InvalidCastException
        /// if the base clone is not a GMExtension_Controller, and a null clone passes through as
        /// null.
        /// </summary>
        public new GMExtension_Controller Clone () { return (GMExtension_Controller)base.Clone (); }
        #endregion
        #region GMResource Overrides

        /// <summary>
        /// Returns whatever the model's own OnDeserialize returns, with no steps added before or
        /// after it.
        /// </summary>
        public override bool OnDeserialize()
        {
            return objectModel.OnDeserialize();
        }
        #endregion
    }
    
}
