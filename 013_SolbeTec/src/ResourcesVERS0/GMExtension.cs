/*
 * Models an extension resource as a set of change-tracked, serialisable properties. Each property
 * reads through GetValue with its backing field and name, and writes through
 * SetValueAndThrowChange, or through SetValueAndAlwaysThrowChange for the lists edited in place.
 * After a project loads, PostDeserialise links every file and option back to this extension, and
 * SetIChangeableOwners makes the files and options lists owned by it. CreateOption, RemoveOption
 * and GetUniqueOptionName manage the options, always assigning a new list through the setter
 * instead of editing the stored one. GetDirectory and GetFullExtensionDirectory turn the name into
 * its folder, both relative and under the project.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace SolbeTec.Resources
{
    /// <summary>
    /// An extension resource (GMExtensionOption names it as the extension that owns it). Stored as
    /// extensions/NAME/NAME.yy.
    /// </summary>
    [DataContract]
    public class GMExtension : ResourceBase
    {
        /// <summary>
        /// The string settings start as empty strings, not null. Each getter gives GetValue the
        /// backing field and the property's name. Each setter gives SetValueAndThrowChange the
        /// value, a ref to the field and that same name, so the name strings have to be kept equal
        /// to the property names.
        /// </summary>
        private string mAndroidactivityinject = string.Empty;
        [DataMember]
        public string androidactivityinject
        {
            get { return this.GetValue(this.mAndroidactivityinject, "androidactivityinject"); }
            set { this.SetValueAndThrowChange(value, ref this.mAndroidactivityinject, "androidactivityinject"); }
        }

        private string mAndroidclassname = string.Empty;
        [DataMember]
        public string androidclassname
        {
            get { return this.GetValue(this.mAndroidclassname, "androidclassname"); }
            set { this.SetValueAndThrowChange(value, ref this.mAndroidclassname, "androidclassname"); }
        }

        private string mAndroidcodeinjection = string.Empty;
        [DataMember]
        public string androidcodeinjection
        {
            get { return this.GetValue(this.mAndroidcodeinjection, "androidcodeinjection"); }
            set { this.SetValueAndThrowChange(value, ref this.mAndroidcodeinjection, "androidcodeinjection"); }
        }

        private string mAndroidinject = string.Empty;
        [DataMember]
        public string androidinject
        {
            get { return this.GetValue(this.mAndroidinject, "androidinject"); }
            set { this.SetValueAndThrowChange(value, ref this.mAndroidinject, "androidinject"); }
        }

        private string mAndroidmanifestinject = string.Empty;
        [DataMember]
        public string androidmanifestinject
        {
            get { return this.GetValue(this.mAndroidmanifestinject, "androidmanifestinject"); }
            set { this.SetValueAndThrowChange(value, ref this.mAndroidmanifestinject, "androidmanifestinject"); }
        }

        // The platform pages change these lists in place and set them back: setting one raises its change even when it is
        // the same list.
        private ResourceList<string> mAndroidPermissions = new ResourceList<string>();
        [DataMember]
        public ResourceList<string> androidPermissions
        {
            // Casts GetValue's result back to ResourceList<string>; the explicit cast throws if
            // anything else comes back.
            get { return (ResourceList<string>)this.GetValue(this.mAndroidPermissions, "androidPermissions"); }
            set { this.SetValueAndAlwaysThrowChange(value, ref this.mAndroidPermissions, "androidPermissions"); }
        }

        /// <summary>
        /// The boolean flags start false.
        /// </summary>
        private bool mAndroidProps;
        [DataMember]
        public bool androidProps
        {
            get { return this.GetValue(this.mAndroidProps, "androidProps"); }
            set { this.SetValueAndThrowChange(value, ref this.mAndroidProps, "androidProps"); }
        }

        private string mAndroidsourcedir = string.Empty;
        [DataMember]
        public string androidsourcedir
        {
            get { return this.GetValue(this.mAndroidsourcedir, "androidsourcedir"); }
            set { this.SetValueAndThrowChange(value, ref this.mAndroidsourcedir, "androidsourcedir"); }
        }

        private string mAuthor = string.Empty;
        [DataMember]
        public string author
        {
            get { return this.GetValue(this.mAuthor, "author"); }
            set { this.SetValueAndThrowChange(value, ref this.mAuthor, "author"); }
        }

        private string mClassname = string.Empty;
        [DataMember]
        public string classname
        {
            get { return this.GetValue(this.mClassname, "classname"); }
            set { this.SetValueAndThrowChange(value, ref this.mClassname, "classname"); }
        }

        /// <summary>
        /// A long that starts at 0, like supportedTargets; this class only stores it.
        /// </summary>
        private long mCopyToTargets;
        [DataMember]
        public long copyToTargets
        {
            get { return this.GetValue(this.mCopyToTargets, "copyToTargets"); }
            set { this.SetValueAndThrowChange(value, ref this.mCopyToTargets, "copyToTargets"); }
        }

        private string mDescription = string.Empty;
        [DataMember]
        public string description
        {
            get { return this.GetValue(this.mDescription, "description"); }
            set { this.SetValueAndThrowChange(value, ref this.mDescription, "description"); }
        }

        private bool mExportToGame;
        [DataMember]
        public bool exportToGame
        {
            get { return this.GetValue(this.mExportToGame, "exportToGame"); }
            set { this.SetValueAndThrowChange(value, ref this.mExportToGame, "exportToGame"); }
        }

        /// <summary>
        /// Kept as a plain string; this class never parses it.
        /// </summary>
        private string mExtensionVersion = string.Empty;
        [DataMember]
        public string extensionVersion
        {
            get { return this.GetValue(this.mExtensionVersion, "extensionVersion"); }
            set { this.SetValueAndThrowChange(value, ref this.mExtensionVersion, "extensionVersion"); }
        }

        /// <summary>
        /// Starts null, unlike the lists that start empty. PostDeserialise, SetIChangeableOwners
        /// and the option methods therefore guard the files and options lists against null. It uses
        /// the ordinary SetValueAndThrowChange setter, not the always-raise one.
        /// </summary>
        private ResourceList<GMExtensionFile> mFiles;
        [DataMember]
        public ResourceList<GMExtensionFile> files
        {
            get { return (ResourceList<GMExtensionFile>)this.GetValue(this.mFiles, "files"); }
            set { this.SetValueAndThrowChange(value, ref this.mFiles, "files"); }
        }

        private string mGradleinject = string.Empty;
        [DataMember]
        public string gradleinject
        {
            get { return this.GetValue(this.mGradleinject, "gradleinject"); }
            set { this.SetValueAndThrowChange(value, ref this.mGradleinject, "gradleinject"); }
        }

        private string mHelpfile = string.Empty;
        [DataMember]
        public string helpfile
        {
            get { return this.GetValue(this.mHelpfile, "helpfile"); }
            set { this.SetValueAndThrowChange(value, ref this.mHelpfile, "helpfile"); }
        }

        private string mHtml5codeinjection = string.Empty;
        [DataMember]
        public string html5codeinjection
        {
            get { return this.GetValue(this.mHtml5codeinjection, "html5codeinjection"); }
            set { this.SetValueAndThrowChange(value, ref this.mHtml5codeinjection, "html5codeinjection"); }
        }

        /// <summary>
        /// Also starts null and uses the ordinary setter.
        /// </summary>
        private ResourceList<string> mIncludedResources;
        [DataMember]
        public ResourceList<string> IncludedResources
        {
            get { return (ResourceList<string>)this.GetValue(this.mIncludedResources, "IncludedResources"); }
            set { this.SetValueAndThrowChange(value, ref this.mIncludedResources, "IncludedResources"); }
        }

        private string mInstalldir = string.Empty;
        [DataMember]
        public string installdir
        {
            get { return this.GetValue(this.mInstalldir, "installdir"); }
            set { this.SetValueAndThrowChange(value, ref this.mInstalldir, "installdir"); }
        }

        private string mIoscodeinjection = string.Empty;
        [DataMember]
        public string ioscodeinjection
        {
            get { return this.GetValue(this.mIoscodeinjection, "ioscodeinjection"); }
            set { this.SetValueAndThrowChange(value, ref this.mIoscodeinjection, "ioscodeinjection"); }
        }

        private string mIosdelegatename = string.Empty;
        [DataMember]
        public string iosdelegatename
        {
            get { return this.GetValue(this.mIosdelegatename, "iosdelegatename"); }
            set { this.SetValueAndThrowChange(value, ref this.mIosdelegatename, "iosdelegatename"); }
        }

        private string mIosplistinject = string.Empty;
        [DataMember]
        public string iosplistinject
        {
            get { return this.GetValue(this.mIosplistinject, "iosplistinject"); }
            set { this.SetValueAndThrowChange(value, ref this.mIosplistinject, "iosplistinject"); }
        }

        private bool mIosProps;
        [DataMember]
        public bool iosProps
        {
            get { return this.GetValue(this.mIosProps, "iosProps"); }
            set { this.SetValueAndThrowChange(value, ref this.mIosProps, "iosProps"); }
        }

        /// <summary>
        /// The four framework entry lists start empty and use the always-raise setter, the same as
        /// androidPermissions.
        /// </summary>
        private ResourceList<GMExtensionFrameworkEntry> mIosSystemFrameworkEntries = new ResourceList<GMExtensionFrameworkEntry>();
        [DataMember]
        public ResourceList<GMExtensionFrameworkEntry> iosSystemFrameworkEntries
        {
            get { return (ResourceList<GMExtensionFrameworkEntry>)this.GetValue(this.mIosSystemFrameworkEntries, "iosSystemFrameworkEntries"); }
            set { this.SetValueAndAlwaysThrowChange(value, ref this.mIosSystemFrameworkEntries, "iosSystemFrameworkEntries"); }
        }

        private ResourceList<GMExtensionFrameworkEntry> mIosThirdPartyFrameworkEntries = new ResourceList<GMExtensionFrameworkEntry>();
        [DataMember]
        public ResourceList<GMExtensionFrameworkEntry> iosThirdPartyFrameworkEntries
        {
            get { return (ResourceList<GMExtensionFrameworkEntry>)this.GetValue(this.mIosThirdPartyFrameworkEntries, "iosThirdPartyFrameworkEntries"); }
            set { this.SetValueAndAlwaysThrowChange(value, ref this.mIosThirdPartyFrameworkEntries, "iosThirdPartyFrameworkEntries"); }
        }

        private string mLicense = string.Empty;
        [DataMember]
        public string license
        {
            get { return this.GetValue(this.mLicense, "license"); }
            set { this.SetValueAndThrowChange(value, ref this.mLicense, "license"); }
        }

        private string mMaccodeinjection = string.Empty;
        [DataMember]
        public string maccodeinjection
        {
            get { return this.GetValue(this.mMaccodeinjection, "maccodeinjection"); }
            set { this.SetValueAndThrowChange(value, ref this.mMaccodeinjection, "maccodeinjection"); }
        }

        private string mMaccompilerflags = string.Empty;
        [DataMember]
        public string maccompilerflags
        {
            get { return this.GetValue(this.mMaccompilerflags, "maccompilerflags"); }
            set { this.SetValueAndThrowChange(value, ref this.mMaccompilerflags, "maccompilerflags"); }
        }

        private string mMaclinkerflags = string.Empty;
        [DataMember]
        public string maclinkerflags
        {
            get { return this.GetValue(this.mMaclinkerflags, "maclinkerflags"); }
            set { this.SetValueAndThrowChange(value, ref this.mMaclinkerflags, "maclinkerflags"); }
        }

        private string mMacsourcedir = string.Empty;
        [DataMember]
        public string macsourcedir
        {
            get { return this.GetValue(this.mMacsourcedir, "macsourcedir"); }
            set { this.SetValueAndThrowChange(value, ref this.mMacsourcedir, "macsourcedir"); }
        }

        /// <summary>
        /// Starts null; CreateOption, RemoveOption and GetUniqueOptionName read a null list as an
        /// empty one. The first CreateOption or RemoveOption replaces it with a real list.
        /// </summary>
        private ResourceList<GMExtensionOption> mOptions;
        [DataMember]
        public ResourceList<GMExtensionOption> options
        {
            get { return (ResourceList<GMExtensionOption>)this.GetValue(this.mOptions, "options"); }
            set { this.SetValueAndThrowChange(value, ref this.mOptions, "options"); }
        }

        private string mOptionsFile = string.Empty;
        [DataMember]
        public string optionsFile
        {
            get { return this.GetValue(this.mOptionsFile, "optionsFile"); }
            set { this.SetValueAndThrowChange(value, ref this.mOptionsFile, "optionsFile"); }
        }

        private string mPackageId = string.Empty;
        [DataMember]
        public string packageId
        {
            get { return this.GetValue(this.mPackageId, "packageId"); }
            set { this.SetValueAndThrowChange(value, ref this.mPackageId, "packageId"); }
        }

        private string mProductId = string.Empty;
        [DataMember]
        public string productId
        {
            get { return this.GetValue(this.mProductId, "productId"); }
            set { this.SetValueAndThrowChange(value, ref this.mProductId, "productId"); }
        }

        private string mSourcedir = string.Empty;
        [DataMember]
        public string sourcedir
        {
            get { return this.GetValue(this.mSourcedir, "sourcedir"); }
            set { this.SetValueAndThrowChange(value, ref this.mSourcedir, "sourcedir"); }
        }

        /// <summary>
        /// Another long starting at 0, stored as given.
        /// </summary>
        private long mSupportedTargets;
        [DataMember]
        public long supportedTargets
        {
            get { return this.GetValue(this.mSupportedTargets, "supportedTargets"); }
            set { this.SetValueAndThrowChange(value, ref this.mSupportedTargets, "supportedTargets"); }
        }

        private string mTvosclassname = string.Empty;
        [DataMember]
        public string tvosclassname
        {
            get { return this.GetValue(this.mTvosclassname, "tvosclassname"); }
            set { this.SetValueAndThrowChange(value, ref this.mTvosclassname, "tvosclassname"); }
        }

        private string mTvoscodeinjection = string.Empty;
        [DataMember]
        public string tvoscodeinjection
        {
            get { return this.GetValue(this.mTvoscodeinjection, "tvoscodeinjection"); }
            set { this.SetValueAndThrowChange(value, ref this.mTvoscodeinjection, "tvoscodeinjection"); }
        }

        private string mTvosdelegatename = string.Empty;
        [DataMember]
        public string tvosdelegatename
        {
            get { return this.GetValue(this.mTvosdelegatename, "tvosdelegatename"); }
            set { this.SetValueAndThrowChange(value, ref this.mTvosdelegatename, "tvosdelegatename"); }
        }

        private string mTvosmaccompilerflags = string.Empty;
        [DataMember]
        public string tvosmaccompilerflags
        {
            get { return this.GetValue(this.mTvosmaccompilerflags, "tvosmaccompilerflags"); }
            set { this.SetValueAndThrowChange(value, ref this.mTvosmaccompilerflags, "tvosmaccompilerflags"); }
        }

        private string mTvosmaclinkerflags = string.Empty;
        [DataMember]
        public string tvosmaclinkerflags
        {
            get { return this.GetValue(this.mTvosmaclinkerflags, "tvosmaclinkerflags"); }
            set { this.SetValueAndThrowChange(value, ref this.mTvosmaclinkerflags, "tvosmaclinkerflags"); }
        }

        private string mTvosplistinject = string.Empty;
        [DataMember]
        public string tvosplistinject
        {
            get { return this.GetValue(this.mTvosplistinject, "tvosplistinject"); }
            set { this.SetValueAndThrowChange(value, ref this.mTvosplistinject, "tvosplistinject"); }
        }

        private bool mTvosProps;
        [DataMember]
        public bool tvosProps
        {
            get { return this.GetValue(this.mTvosProps, "tvosProps"); }
            set { this.SetValueAndThrowChange(value, ref this.mTvosProps, "tvosProps"); }
        }

        /// <summary>
        /// Same empty start and always-raise setter as the iOS framework lists.
        /// </summary>
        private ResourceList<GMExtensionFrameworkEntry> mTvosSystemFrameworkEntries = new ResourceList<GMExtensionFrameworkEntry>();
        [DataMember]
        public ResourceList<GMExtensionFrameworkEntry> tvosSystemFrameworkEntries
        {
            get { return (ResourceList<GMExtensionFrameworkEntry>)this.GetValue(this.mTvosSystemFrameworkEntries, "tvosSystemFrameworkEntries"); }
            set { this.SetValueAndAlwaysThrowChange(value, ref this.mTvosSystemFrameworkEntries, "tvosSystemFrameworkEntries"); }
        }

        private ResourceList<GMExtensionFrameworkEntry> mTvosThirdPartyFrameworkEntries = new ResourceList<GMExtensionFrameworkEntry>();
        [DataMember]
        public ResourceList<GMExtensionFrameworkEntry> tvosThirdPartyFrameworkEntries
        {
            get { return (ResourceList<GMExtensionFrameworkEntry>)this.GetValue(this.mTvosThirdPartyFrameworkEntries, "tvosThirdPartyFrameworkEntries"); }
            set { this.SetValueAndAlwaysThrowChange(value, ref this.mTvosThirdPartyFrameworkEntries, "tvosThirdPartyFrameworkEntries"); }
        }

        public override string GetDirectory(string _name = null)
        {
            // Joins extensions with _name, falling back to the resource's name and then to an
            // empty string. For the name Foo it gives extensions and Foo combined by
            // FileIO.PathCombine. With both null, extensions is combined with an empty part.
            return FileIO.PathCombine("extensions", _name ?? name ?? string.Empty);
        }

        /// <summary>Its files and options are its own: their changes are the extension's (a save writes its .yy).</summary>
        public override void PostDeserialise(GMProject _project)
        {
            // The base work runs first. Then each file gets this extension as parent before its
            // own PostDeserialise runs, so that call already finds its parent set.
            base.PostDeserialise(_project);
            // A null files list is walked as an empty one, so an extension loaded without files
            // passes through without error.
            foreach (var file in files ?? new ResourceList<GMExtensionFile>())
            {
                file.parent = this;
                file.PostDeserialise(_project);
            }
            // Options only get their parent; no PostDeserialise is called on them.
            foreach (var option in options ?? new ResourceList<GMExtensionOption>())
                option.parent = this;
        }

        protected override void SetIChangeableOwners()
        {
            // Only the files and options lists get this resource as Owner, and either is skipped
            // when null; androidPermissions and the framework lists get no owner here.
            if (files != null) files.Owner = this;
            if (options != null) options.Owner = this;
        }

        /// <summary>The full path of the extension's folder in its project (PROJECT/extensions/NAME).</summary>
        public string GetFullExtensionDirectory()
        {
            // A missing project gives an empty prefix, so the result is then just the relative
            // folder. GetDirectory is called without a name, so the resource's own name is used.
            return FileIO.PathCombine(project?.pathToProjectFolder ?? string.Empty, GetDirectory());
        }

        /// <summary>Adds a new option (a number, named uniquely) at the end of the options.</summary>
        public GMExtensionOption CreateOption()
        {
            // Builds the option fully before it joins the list: parent, extensionId and name are
            // set first. The option itself is passed to GetUniqueOptionName, so it is left out of
            // the comparison.
            var option = new GMExtensionOption();
            option.parent = this;
            // extensionId is set to the extension object itself, the same object as parent.
            option.extensionId = this;
            option.name = GetUniqueOptionName("option", option);
            // Copies the current options, or none when the list is null, into a new list with the
            // new option at the end. For example, if the other options have the optName values
            // option and option1, the new option is named option2.
            var list = new ResourceList<GMExtensionOption>(options ?? new ResourceList<GMExtensionOption>()) { option };
            // Assigns through the options setter, so the stored list is replaced rather than
            // edited, and the change goes through SetValueAndThrowChange under options.
            options = list;
            return option;
        }

        public void RemoveOption(GMExtensionOption _option)
        {
            // Keeps every option except _option, compared by reference, in a new list assigned
            // through the setter. If _option is absent, the new list holds the same options; a
            // null options list becomes an empty one.
            options = (options ?? new ResourceList<GMExtensionOption>()).Where(o => o != _option).ToResourceList();
        }

        /// <summary>
        /// The name, if no other option than _option has it; else the name with the lowest number from 1 appended that
        /// none has (option, option1, option2...).
        /// </summary>
        public string GetUniqueOptionName(string _name, GMExtensionOption _option)
        {
            // Collects the optName of every option other than _option. Duplicates among them do
            // not matter, since the set holds each name once.
            var taken = new HashSet<string>((options ?? new ResourceList<GMExtensionOption>()).Where(o => o != _option).Select(o => o.optName));
            string unique = _name;
            // Tries _name first, then _name with 1, 2, 3 and so on appended until one is free.
            // With option and option1 taken it returns option2; with only option1 taken it returns
            // option itself. A null or empty options list returns _name unchanged.
            for (int n = 1; taken.Contains(unique); n++)
                unique = _name + n;
            return unique;
        }
    }
}
