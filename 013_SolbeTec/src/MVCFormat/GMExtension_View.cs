/*
 * Read-only counterpart of the extension controller: it exposes the same GMExtension_Model values
 * but has no setters, so nothing here reads or depends on the locked flag. Scalars are returned
 * straight from the model, child lists are mapped from model objects to their views with null
 * entries skipped, and string lists come back as copies. Each list read builds a new list, so a
 * caller cannot change the model through what it gets back.
 */
using System;
using System.Collections.Generic;
using SolbeTec.Core;
using SolbeTec.Resources;
using SolbeTec.Inspector;
using Newtonsoft.Json;

namespace SolbeTec.MVCFormat
{
    /// <summary>
    /// View for one extension resource; it declares no fields and reads everything from the wrapped
    /// model each time a property is read.
    /// </summary>
    public class GMExtension_View : GMResource_View
    {
        #region Model objects

        /// <summary>
        /// As in the controller, the as cast yields null for any other model type, and every
        /// property below would then throw NullReferenceException.
        /// </summary>
        private GMExtension_Model objectModel { get { return m_pObject as GMExtension_Model; } }
        #endregion

        #region Model/View/Controller Registering
        /// <summary>
        /// Names the model type this view is paired with, overriding the base registration member.
        /// </summary>
        internal override Type ModelType { get { return typeof(GMExtension_Model); } }
        #endregion

        #region Inheritence Properties
        /// <summary>
        /// Always returns typeof(GMResource_View), whatever the instance.
        /// </summary>
        public System.Type parentType { get { return typeof(GMResource_View); } }
        /// <summary>
        /// Returns this same instance typed as its base class, not another object.
        /// </summary>
        public GMResource_View parent { get { return this; } }
        #endregion

        #region Properties
        /// <summary>
        /// Pass-through to the model with nothing cached here, so each read reflects the model's
        /// current value.
        /// </summary>
        public string optionsFile { get { return objectModel.optionsFile; } }
        public List<GMExtensionOption_View> options
        {
            get
            {
                // A null model list gives null, not an empty list.
                if (objectModel.options == null)
                    return null;
                var list = new List<GMExtensionOption_View>();
                // Only non-null entries are mapped, in model order: a model list of [A, null, B]
                // gives [A.view, B.view].
                foreach (GMExtensionOption_Model val in objectModel.options)
                    if (val != null)
                        list.Add(val.view);

                return list;

            }
        }

        /// <summary>
        /// Value-type results such as bool, long and DateTime are copies, so changing them does not
        /// touch the model.
        /// </summary>
        public bool exportToGame { get { return objectModel.exportToGame; } }
        public long supportedTargets { get { return objectModel.supportedTargets; } }
        public string extensionName { get { return objectModel.extensionName; } }
        public string version { get { return objectModel.version; } }
        public string packageID { get { return objectModel.packageID; } }
        public string productID { get { return objectModel.productID; } }
        public string author { get { return objectModel.author; } }
        public System.DateTime date { get { return objectModel.date; } }
        public string license { get { return objectModel.license; } }
        public string description { get { return objectModel.description; } }
        public string helpfile { get { return objectModel.helpfile; } }
        public bool iosProps { get { return objectModel.iosProps; } }
        public bool tvosProps { get { return objectModel.tvosProps; } }
        public bool androidProps { get { return objectModel.androidProps; } }
        public string installdir { get { return objectModel.installdir; } }
        /// <summary>
        /// Files are mapped the same way as options, using each GMExtensionFile_Model's view.
        /// </summary>
        public List<GMExtensionFile_View> files
        {
            get
            {
                if (objectModel.files == null)
                    return null;
                var list = new List<GMExtensionFile_View>();
                foreach (GMExtensionFile_Model val in objectModel.files)
                    if (val != null)
                        list.Add(val.view);

                return list;

            }
        }

        public string classname { get { return objectModel.classname; } }
        public string tvosclassname { get { return objectModel.tvosclassname; } }
        public string tvosdelegatename { get { return objectModel.tvosdelegatename; } }
        public string iosdelegatename { get { return objectModel.iosdelegatename; } }
        public string androidclassname { get { return objectModel.androidclassname; } }
        public string sourcedir { get { return objectModel.sourcedir; } }
        public string androidsourcedir { get { return objectModel.androidsourcedir; } }
        public string macsourcedir { get { return objectModel.macsourcedir; } }
        public string maccompilerflags { get { return objectModel.maccompilerflags; } }
        public string tvosmaccompilerflags { get { return objectModel.tvosmaccompilerflags; } }
        public string maclinkerflags { get { return objectModel.maclinkerflags; } }
        public string tvosmaclinkerflags { get { return objectModel.tvosmaclinkerflags; } }
        public string iosplistinject { get { return objectModel.iosplistinject; } }
        public string tvosplistinject { get { return objectModel.tvosplistinject; } }
        public string androidinject { get { return objectModel.androidinject; } }
        public string androidmanifestinject { get { return objectModel.androidmanifestinject; } }
        public string androidactivityinject { get { return objectModel.androidactivityinject; } }
        public string gradleinject { get { return objectModel.gradleinject; } }
        /// <summary>
        /// This list and the three framework lists after it use the same mapping, each reading its
        /// own model field.
        /// </summary>
        public List<GMExtensionFrameworkEntry_View> iosSystemFrameworkEntries
        {
            get
            {
                if (objectModel.iosSystemFrameworkEntries == null)
                    return null;
                var list = new List<GMExtensionFrameworkEntry_View>();
                foreach (GMExtensionFrameworkEntry_Model val in objectModel.iosSystemFrameworkEntries)
                    if (val != null)
                        list.Add(val.view);

                return list;

            }
        }

        /// <summary>
        /// Reads tvosSystemFrameworkEntries; null stays null and null entries are skipped.
        /// </summary>
        public List<GMExtensionFrameworkEntry_View> tvosSystemFrameworkEntries
        {
            get
            {
                if (objectModel.tvosSystemFrameworkEntries == null)
                    return null;
                var list = new List<GMExtensionFrameworkEntry_View>();
                foreach (GMExtensionFrameworkEntry_Model val in objectModel.tvosSystemFrameworkEntries)
                    if (val != null)
                        list.Add(val.view);

                return list;

            }
        }

        /// <summary>
        /// Reads iosThirdPartyFrameworkEntries with the same null handling as the lists above.
        /// </summary>
        public List<GMExtensionFrameworkEntry_View> iosThirdPartyFrameworkEntries
        {
            get
            {
                if (objectModel.iosThirdPartyFrameworkEntries == null)
                    return null;
                var list = new List<GMExtensionFrameworkEntry_View>();
                foreach (GMExtensionFrameworkEntry_Model val in objectModel.iosThirdPartyFrameworkEntries)
                    if (val != null)
                        list.Add(val.view);

                return list;

            }
        }

        /// <summary>
        /// Reads tvosThirdPartyFrameworkEntries with the same null handling as the lists above.
        /// </summary>
        public List<GMExtensionFrameworkEntry_View> tvosThirdPartyFrameworkEntries
        {
            get
            {
                if (objectModel.tvosThirdPartyFrameworkEntries == null)
                    return null;
                var list = new List<GMExtensionFrameworkEntry_View>();
                foreach (GMExtensionFrameworkEntry_Model val in objectModel.tvosThirdPartyFrameworkEntries)
                    if (val != null)
                        list.Add(val.view);

                return list;

            }
        }

        /// <summary>
        /// Returns a shallow copy: the strings are shared, but adding or removing items in the
        /// result leaves the model list unchanged.
        /// </summary>
        public List<string> IncludedResources { get { return objectModel.IncludedResources == null ? null : new List<string>(objectModel.IncludedResources); } }
        /// <summary>
        /// Same null and copy rules as IncludedResources.
        /// </summary>
        public List<string> androidPermissions { get { return objectModel.androidPermissions == null ? null : new List<string>(objectModel.androidPermissions); } }
        /// <summary>
        /// Returned as stored, with no interpretation of the value here.
        /// </summary>
        public long copyToTargets { get { return objectModel.copyToTargets; } }
        #endregion

        #region Constructors
        /// <summary>
        /// Passes the model to the base constructor and does nothing else.
        /// </summary>
        public GMExtension_View (GMExtension_Model _model) : base (_model) { }
        #endregion

        #region Object Methods
        /// <summary>
        /// Typed Clone hiding the base one; the explicit cast throws InvalidCastException if the
        /// base clone has another type, and a null clone stays null.
        /// </summary>
        public new GMExtension_View Clone () { return (GMExtension_View)base.Clone (); }
        #endregion
    }
}
