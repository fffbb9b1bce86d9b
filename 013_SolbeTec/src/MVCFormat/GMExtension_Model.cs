/*
 * Holds the state of one extension asset: descriptive metadata, per-platform build settings and
 * injected text blocks, six lists of sub-models (options, files and four framework lists) and two
 * string lists. Each public property reads through GetConfigProperty and writes through
 * SetConfigProperty behind a lock-and-delete guard, then raises a change by name. The lifecycle
 * overrides walk the sub-model lists in one fixed order, act on each non-null entry, and then
 * defer to the base class. Finalise upgrades older data and loads saved user option values from a
 * JSON file; GetUserOptionsSaveRequest prepares the path and text for writing them back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

using Newtonsoft.Json;

using Core.CoreOS.FileAPI;

using SolbeTec.MVC;
using SolbeTec.MVCFormat;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.FileAPI;

namespace SolbeTec.MVCFormat
{

#region MVC code.

/// <summary>
/// Model containing all data in a single GM Extension asset
/// </summary>
[DataContract]
public class GMExtension_Model : GMResource_Model
{
  #region Model.

  /// <summary>
  /// The latest version of this MVC model.
  /// </summary>
  internal static MVCVersion LatestMVCVersion
  {
    // Parsed from text on every read, so each caller gets a fresh MVCVersion object. The
    // parameterless and id constructors stamp new models with this value.
    get { return MVCVersion.Parse("1.2"); }
  }

  /// <summary>
  /// The controller for this model object.
  /// </summary>
  public new GMExtension_Controller controller
  {
    // Filled lazily: the first read calls CreateController when m_controller is null. The as-cast
    // yields null if the stored controller is of some other type. Because the property is declared
    // with new, it is only reached when the caller's static type is this class.
    get
    {
      if (m_controller == null)
      {
        CreateController();
      }
      return m_controller as GMExtension_Controller;
    }
  }

  /// <summary>
  /// The view for this model object.
  /// </summary>
  public new GMExtension_View view
  {
    // Same lazy pattern as controller: CreateView fills m_view on the first read, and the as-cast
    // yields null for a view of another type.
    get
    {
      if (m_view == null)
      {
        CreateView();
      }
      return m_view as GMExtension_View;
    }
  }

  /// <summary>
  /// !Depreciated! The parent type for this model type (null if top level).
  /// </summary>
  public new Type parentType
  {
     get { return typeof(GMResource_Model); }
  }

  /// <summary>
  /// The parent model for this object (null if top level).
  /// </summary>
  public new GMResource_Model parent
  {
     get { return this; }
  }

  #region Properties
  /// <summary>
  /// File name, relative to the per-extension options directory, that LoadUserOptions reads and
  /// GetUserOptionsSaveRequest targets. Finalise puts this same default back when the property is
  /// found null.
  /// </summary>
  private string m_optionsFile = "options.json";

  /// <summary>
  /// Left null until assigned, unlike the other lists, so every walk over it checks for null first.
  /// LoadUserOptions and GetUserOptionsSaveRequest treat a null list and an empty list the same
  /// way.
  /// </summary>
  private List<GMExtensionOption_Model> m_options;

  private bool m_exportToGame = true;

  /// <summary>
  /// Starts at -1. Finalise copies copyToTargets into it for data older than version 1.1, and
  /// OnDeserialize resets it to -1.
  /// </summary>
  private long m_supportedTargets = -1;

  private string m_extensionName = "";

  private string m_version = "";

  private string m_packageID = "";

  private string m_productID = "";

  private string m_author = "";

  /// <summary>
  /// Initialised from the local clock when the instance is constructed.
  /// </summary>
  private DateTime m_date = DateTime.Now;

  private string m_license = "";

  private string m_description = "";

  private string m_helpfile = "";

  private bool m_iosProps;

  private bool m_tvosProps;

  private bool m_androidProps;

  private string m_installdir = "";

  private List<GMExtensionFile_Model> m_files = new List<GMExtensionFile_Model>();

  private string m_classname = "";

  private string m_tvosclassname = "";

  private string m_tvosdelegatename = "";

  private string m_iosdelegatename = "";

  private string m_androidclassname = "";

  private string m_sourcedir = "";

  private string m_androidsourcedir = "";

  private string m_macsourcedir = "";

  private string m_maccompilerflags = "";

  private string m_tvosmaccompilerflags = "";

  private string m_maclinkerflags = "";

  private string m_tvosmaclinkerflags = "";

  private string m_iosplistinject = "";

  private string m_tvosplistinject = "";

  private string m_androidinject = "";

  private string m_androidmanifestinject = "";

  private string m_androidactivityinject = "";

  private string m_gradleinject = "";

  /// <summary>
  /// The four framework lists start empty. FixDeprecatedValues also replaces a null list with an
  /// empty one and fills the two iOS lists from older tuple data.
  /// </summary>
  private List<GMExtensionFrameworkEntry_Model> m_iosSystemFrameworkEntries = new List<GMExtensionFrameworkEntry_Model>();

  private List<GMExtensionFrameworkEntry_Model> m_tvosSystemFrameworkEntries = new List<GMExtensionFrameworkEntry_Model>();

  private List<GMExtensionFrameworkEntry_Model> m_iosThirdPartyFrameworkEntries = new List<GMExtensionFrameworkEntry_Model>();

  private List<GMExtensionFrameworkEntry_Model> m_tvosThirdPartyFrameworkEntries = new List<GMExtensionFrameworkEntry_Model>();

  /// <summary>
  /// Plain string lists. They are shallow-copied, take part in config push and pop, and are left
  /// out of the sub-model walks such as AllSubMVCModels, CheckSubMVCDirty and
  /// CollectionsWithDeltaChanges.
  /// </summary>
  private List<string> m_IncludedResources = new List<string>();

  private List<string> m_androidPermissions = new List<string>();
  
  /// <summary>
  /// Starts at -1 and is reset to -1 by OnDeserialize. Finalise uses it as the source of
  /// supportedTargets when upgrading older data.
  /// </summary>
  private long m_copyToTargets = -1;
  #endregion

  #region Properties Access
  /// <summary>
  /// Output file for options
  /// </summary>
  [DataMember]
  public string optionsFile
  {
    // Passes the property name and the backing field to GetConfigProperty and casts the returned
    // object back to the property type. Every property below reads the same way.
    get
    {
      return (string)GetConfigProperty( "optionsFile" , m_optionsFile );
    }
    // The write is dropped silently while the model is locked or deleted. It is also dropped when
    // ComparePropertyValue finds the new value equal to the current one, so a no-op assignment
    // raises no change. Otherwise SetConfigProperty stores the value through the ref field, and
    // Throw_OnChange announces it by name.
    set
    {
      if( !m_locked && !m_deleted && !ComparePropertyValue( value , optionsFile ) )
      {
        SetConfigProperty( "optionsFile" , value , ref m_optionsFile );
        Throw_OnChange( "optionsFile" );
      }
    }
  }

  /// <summary>
  /// Options for extension
  /// </summary>
  [DataMember]
  public List<GMExtensionOption_Model> options
  {
    get
    {
      return (List<GMExtensionOption_Model>)GetConfigProperty( "options" , m_options );
    }
    // List setters skip the equality check. Assigning any list, even the same instance, stores it
    // and raises an options change unless the model is locked or deleted.
    set
    {
      if( !m_locked && !m_deleted )
      {
        SetConfigProperty( "options" , value , ref m_options );
        Throw_OnChange( "options" );
      }
    }
  }

  /// <summary>
  /// Boolean determining if this extension should be exported as a part of a bundle to GMS1
  /// </summary>
  [DataMember]
  [Configurable( "exportToGame" )]
  public bool exportToGame
  {
    get
    {
      return (bool)GetConfigProperty( "exportToGame" , m_exportToGame );
    }
    set
    {
      if( !m_locked && !m_deleted && !ComparePropertyValue( value , exportToGame ) )
      {
        SetConfigProperty( "exportToGame" , value , ref m_exportToGame );
        Throw_OnChange( "exportToGame" );
      }
    }
  }

  /// <summary>
  /// The supported targets for the GMS2 IDE. -1 is wildcard. -2 is none.
  /// </summary>
  [DataMember]
  [Configurable( "supportedTargets" )]
  public long supportedTargets
  {
    get
    {
      // The cast is an unboxing conversion, so GetConfigProperty must hand back a boxed long for
      // this name; a boxed int stored under it would throw InvalidCastException.
      return (long)GetConfigProperty( "supportedTargets" , m_supportedTargets );
    }
    set
    {
      if( !m_locked && !m_deleted && !ComparePropertyValue( value , supportedTargets ) )
      {
        SetConfigProperty( "supportedTargets" , value , ref m_supportedTargets );
        Throw_OnChange( "supportedTargets" );
      }
    }
  }

  /// <summary>
  /// The extension name
  /// </summary>
  [DataMember]
  public string extensionName
  {
    get
    {
      // This value is kept apart from the base model's name. GetOptionsName and the user options
      // path are built from that name, not from extensionName.
      return (string)GetConfigProperty( "extensionName" , m_extensionName );
    }
    set
    {
      if( !m_locked && !m_deleted && !ComparePropertyValue( value , extensionName ) )
      {
        SetConfigProperty( "extensionName" , value , ref m_extensionName );
        Throw_OnChange( "extensionName" );
      }
    }
  }

  /// <summary>
  /// The extension version string
  /// </summary>
  [DataMember]
  public string version
  {
    get
    {
      return (string)GetConfigProperty( "version" , m_version );
    }
    set
    {
      if( !m_locked && !m_deleted && !ComparePropertyValue( value , version ) )
      {
        SetConfigProperty( "version" , value , ref m_version );
        Throw_OnChange( "version" );
      }
    }
  }

  /// <summary>
  /// The extension package id
  /// </summary>
  [DataMember]
  public string packageID
  {
    get
    {
      return (string)GetConfigProperty( "packageID" , m_packageID );
    }
    set
    {
      if( !m_locked && !m_deleted && !ComparePropertyValue( value , packageID ) )
      {
        SetConfigProperty( "packageID" , value , ref m_packageID );
        Throw_OnChange( "packageID" );
      }
    }
  }

  /// <summary>
  /// The extension product id - eg. GUID for MarketPlace item
  /// </summary>
  [DataMember]
  public string productID
  {
    get
    {
      return (string)GetConfigProperty( "productID" , m_productID );
    }
    set
    {
      if( !m_locked && !m_deleted && !ComparePropertyValue( value , productID ) )
      {
        SetConfigProperty( "productID" , value , ref m_productID );
        Throw_OnChange( "productID" );
      }
    }
  }

  /// <summary>
  /// The extension author string
  /// </summary>
  [DataMember]
  public string author
  {
    get
    {
      return (string)GetConfigProperty( "author" , m_author );
    }
    set
    {
      if( !m_locked && !m_deleted && !ComparePropertyValue( value , author ) )
      {
        SetConfigProperty( "author" , value , ref m_author );
        Throw_OnChange( "author" );
      }
    }
  }

  /// <summary>
  /// The extension date
  /// </summary>
  [DataMember]
  public DateTime date
  {
    get
    {
      return (DateTime)GetConfigProperty( "date" , m_date );
    }
    set
    {
      if( !m_locked && !m_deleted && !ComparePropertyValue( value , date ) )
      {
        SetConfigProperty( "date" , value , ref m_date );
        Throw_OnChange( "date" );
      }
    }
  }

  /// <summary>
  /// The extension license string
  /// </summary>
  [DataMember]
  public string license
  {
    get
    {
      return (string)GetConfigProperty( "license" , m_license );
    }
    set
    {
      if( !m_locked && !m_deleted && !ComparePropertyValue( value , license ) )
      {
        SetConfigProperty( "license" , value , ref m_license );
        Throw_OnChange( "license" );
      }
    }
  }

  /// <summary>
  /// The extension description string
  /// </summary>
  [DataMember]
  public string description
  {
    get
    {
      return (string)GetConfigProperty( "description" , m_description );
    }
    set
    {
      if( !m_locked && !m_deleted && !ComparePropertyValue( value , description ) )
      {
        SetConfigProperty( "description" , value , ref m_description );
        Throw_OnChange( "description" );
      }
    }
  }

  /// <summary>
  /// The extension helpfile string
  /// </summary>
  [DataMember]
  public string helpfile
  {
    get
    {
      return (string)GetConfigProperty( "helpfile" , m_helpfile );
    }
    set
    {
      if( !m_locked && !m_deleted && !ComparePropertyValue( value , helpfile ) )
      {
        SetConfigProperty( "helpfile" , value , ref m_helpfile );
        Throw_OnChange( "helpfile" );
      }
    }
  }

  /// <summary>
  /// The extension iosProps boolean
  /// </summary>
  [DataMember]
  public bool iosProps
  {
    get
    {
      return (bool)GetConfigProperty( "iosProps" , m_iosProps );
    }
    set
    {
      if( !m_locked && !m_deleted && !ComparePropertyValue( value , iosProps ) )
      {
        SetConfigProperty( "iosProps" , value , ref m_iosProps );
        Throw_OnChange( "iosProps" );
      }
    }
  }

  /// <summary>
  /// The extension tvosProps boolean
  /// </summary>
  [DataMember]
  public bool tvosProps
  {
    get
    {
      return (bool)GetConfigProperty( "tvosProps" , m_tvosProps );
    }
    set
    {
      if( !m_locked && !m_deleted && !ComparePropertyValue( value , tvosProps ) )
      {
        SetConfigProperty( "tvosProps" , value , ref m_tvosProps );
        Throw_OnChange( "tvosProps" );
      }
    }
  }

  /// <summary>
  /// The extension androidProps boolean
  /// </summary>
  [DataMember]
  public bool androidProps
  {
    get
    {
      return (bool)GetConfigProperty( "androidProps" , m_androidProps );
    }
    set
    {
      if( !m_locked && !m_deleted && !ComparePropertyValue( value , androidProps ) )
      {
        SetConfigProperty( "androidProps" , value , ref m_androidProps );
        Throw_OnChange( "androidProps" );
      }
    }
  }

  /// <summary>
  /// The extension installdir string
  /// </summary>
  [DataMember]
  public string installdir
  {
    get
    {
      return (string)GetConfigProperty( "installdir" , m_installdir );
    }
    set
    {
      if( !m_locked && !m_deleted && !ComparePropertyValue( value , installdir ) )
      {
        SetConfigProperty( "installdir" , value , ref m_installdir );
        Throw_OnChange( "installdir" );
      }
    }
  }

  /// <summary>
  /// List of files with platforms, functions and constants
  /// </summary>
  [DataMember]
  public List<GMExtensionFile_Model> files
  {
    get
    {
      return (List<GMExtensionFile_Model>)GetConfigProperty( "files" , m_files );
    }
    // Like options, files has no ComparePropertyValue check. Every unlocked assignment stores the
    // list and raises a files change.
    set
    {
      if( !m_locked && !m_deleted )
      {
        SetConfigProperty( "files" , value , ref m_files );
        Throw_OnChange( "files" );
      }
    }
  }

  /// <summary>
  /// class functions are put into
  /// </summary>
  [DataMember]
  public string classname
  {
    get
    {
      return (string)GetConfigProperty( "classname" , m_classname );
    }
    set
    {
      if( !m_locked && !m_deleted && !ComparePropertyValue( value , classname ) )
      {
        SetConfigProperty( "classname" , value , ref m_classname );
        Throw_OnChange( "classname" );
      }
    }
  }

  /// <summary>
  /// tvos class functions are put into
  /// </summary>
  [DataMember]
  public string tvosclassname
  {
    get
    {
      return (string)GetConfigProperty( "tvosclassname" , m_tvosclassname );
    }
    set
    {
      if( !m_locked && !m_deleted && !ComparePropertyValue( value , tvosclassname ) )
      {
        SetConfigProperty( "tvosclassname" , value , ref m_tvosclassname );
        Throw_OnChange( "tvosclassname" );
      }
    }
  }

  /// <summary>
  /// tvos class delegate is put into
  /// </summary>
  [DataMember]
  public string tvosdelegatename
  {
    get
    {
      return (string)GetConfigProperty( "tvosdelegatename" , m_tvosdelegatename );
    }
    set
    {
      if( !m_locked && !m_deleted && !ComparePropertyValue( value , tvosdelegatename ) )
      {
        SetConfigProperty( "tvosdelegatename" , value , ref m_tvosdelegatename );
        Throw_OnChange( "tvosdelegatename" );
      }
    }
  }

  /// <summary>
  /// ios class delegate is put into
  /// </summary>
  [DataMember]
  public string iosdelegatename
  {
    get
    {
      return (string)GetConfigProperty( "iosdelegatename" , m_iosdelegatename );
    }
    set
    {
      if( !m_locked && !m_deleted && !ComparePropertyValue( value , iosdelegatename ) )
      {
        SetConfigProperty( "iosdelegatename" , value , ref m_iosdelegatename );
        Throw_OnChange( "iosdelegatename" );
      }
    }
  }

  /// <summary>
  /// android class functions are put into
  /// </summary>
  [DataMember]
  public string androidclassname
  {
    get
    {
      return (string)GetConfigProperty( "androidclassname" , m_androidclassname );
    }
    set
    {
      if( !m_locked && !m_deleted && !ComparePropertyValue( value , androidclassname ) )
      {
        SetConfigProperty( "androidclassname" , value , ref m_androidclassname );
        Throw_OnChange( "androidclassname" );
      }
    }
  }

  /// <summary>
  /// Filename for java source files
  /// </summary>
  [DataMember]
  public string sourcedir
  {
    get
    {
      return (string)GetConfigProperty( "sourcedir" , m_sourcedir );
    }
    set
    {
      if( !m_locked && !m_deleted && !ComparePropertyValue( value , sourcedir ) )
      {
        SetConfigProperty( "sourcedir" , value , ref m_sourcedir );
        Throw_OnChange( "sourcedir" );
      }
    }
  }

  /// <summary>
  /// cpp android wrapper filename
  /// </summary>
  [DataMember]
  public string androidsourcedir
  {
    get
    {
      return (string)GetConfigProperty( "androidsourcedir" , m_androidsourcedir );
    }
    set
    {
      if( !m_locked && !m_deleted && !ComparePropertyValue( value , androidsourcedir ) )
      {
        SetConfigProperty( "androidsourcedir" , value , ref m_androidsourcedir );
        Throw_OnChange( "androidsourcedir" );
      }
    }
  }

  /// <summary>
  /// mac source
  /// </summary>
  [DataMember]
  public string macsourcedir
  {
    get
    {
      return (string)GetConfigProperty( "macsourcedir" , m_macsourcedir );
    }
    set
    {
      if( !m_locked && !m_deleted && !ComparePropertyValue( value , macsourcedir ) )
      {
        SetConfigProperty( "macsourcedir" , value , ref m_macsourcedir );
        Throw_OnChange( "macsourcedir" );
      }
    }
  }

  /// <summary>
  /// mac compiler flags
  /// </summary>
  [DataMember]
  public string maccompilerflags
  {
    get
    {
      return (string)GetConfigProperty( "maccompilerflags" , m_maccompilerflags );
    }
    set
    {
      if( !m_locked && !m_deleted && !ComparePropertyValue( value , maccompilerflags ) )
      {
        SetConfigProperty( "maccompilerflags" , value , ref m_maccompilerflags );
        Throw_OnChange( "maccompilerflags" );
      }
    }
  }

  /// <summary>
  /// tvos mac compiler flags
  /// </summary>
  [DataMember]
  public string tvosmaccompilerflags
  {
    get
    {
      return (string)GetConfigProperty( "tvosmaccompilerflags" , m_tvosmaccompilerflags );
    }
    set
    {
      if( !m_locked && !m_deleted && !ComparePropertyValue( value , tvosmaccompilerflags ) )
      {
        SetConfigProperty( "tvosmaccompilerflags" , value , ref m_tvosmaccompilerflags );
        Throw_OnChange( "tvosmaccompilerflags" );
      }
    }
  }


  /// <summary>
  /// mac linker flags
  /// </summary>
  [DataMember]
  public string maclinkerflags
  {
    get
    {
      return (string)GetConfigProperty( "maclinkerflags" , m_maclinkerflags );
    }
    set
    {
      if( !m_locked && !m_deleted && !ComparePropertyValue( value , maclinkerflags ) )
      {
        SetConfigProperty( "maclinkerflags" , value , ref m_maclinkerflags );
        Throw_OnChange( "maclinkerflags" );
      }
    }
  }

  /// <summary>
  /// tvos mac linker flags
  /// </summary>
  [DataMember]
  public string tvosmaclinkerflags
  {
    get
    {
      return (string)GetConfigProperty( "tvosmaclinkerflags" , m_tvosmaclinkerflags );
    }
    set
    {
      if( !m_locked && !m_deleted && !ComparePropertyValue( value , tvosmaclinkerflags ) )
      {
        SetConfigProperty( "tvosmaclinkerflags" , value , ref m_tvosmaclinkerflags );
        Throw_OnChange( "tvosmaclinkerflags" );
      }
    }
  }


  /// <summary>
  /// ios plist to inject
  /// </summary>
  [DataMember]
  public string iosplistinject
  {
    get
    {
      string result = (string)GetConfigProperty( "iosplistinject" , m_iosplistinject );
      if( result != null && !m_serializing )
      {
        result = result.Replace( "\\u000d" , "\r" ).Replace( "\\u000a" , "\n" );
      }
      return result;
    }
    set
    {
      // The first comparison checks the raw value against the decoded current text. The value must
      // not be null here, because Replace is called on it.
      if( !m_locked && !m_deleted && !ComparePropertyValue( value , iosplistinject ) )
      {
        // This is a bit of a hack to work around a Microsoft bug in the way the creation code chops up basic XML strings in JSON files, and the property editor's
        // bad regexes when saving out strings with {} in them.
        string processed = value.Replace( "\r" , "\\u000d" ).Replace( "\n" , "\\u000a" );
        if( !m_locked && !m_deleted && !ComparePropertyValue( processed , iosplistinject ) )
        {
          SetConfigProperty( "iosplistinject" , processed , ref m_iosplistinject );
          Throw_OnChange( "iosplistinject" );
        }
      }
    }
  }

  /// <summary>
  /// tvos plist to inject
  /// </summary>
  [DataMember]
  public string tvosplistinject
  {
    get
    {
      // Same decoding as iosplistinject: the escape sequences become CR and LF, except while
      // m_serializing is set.
      string result = (string)GetConfigProperty( "tvosplistinject" , m_tvosplistinject );
      if( result != null && !m_serializing )
      {
        result = result.Replace( "\\u000d" , "\r" ).Replace( "\\u000a" , "\n" );
      }
      return result;
    }
    set
    {
      // Encodes CR and LF in the same way as iosplistinject before storing, so Copy and
      // OverwriteWithModel later move the encoded text from field to field.
      if( !m_locked && !m_deleted && !ComparePropertyValue( value , tvosplistinject ) )
      {
        // This is a bit of a hack to work around a Microsoft bug in the way the creation code chops up basic XML strings in JSON files, and the property editor's
        // bad regexes when saving out strings with {} in them.
        string processed = value.Replace( "\r" , "\\u000d" ).Replace( "\n" , "\\u000a" );
        if( !m_locked && !m_deleted && !ComparePropertyValue( processed , tvosplistinject ) )
        {
          SetConfigProperty( "tvosplistinject" , processed , ref m_tvosplistinject );
          Throw_OnChange( "tvosplistinject" );
        }
      }
    }
  }
  /// <summary>
  /// android code to inject (and wrap)
  /// </summary>
  [DataMember]
  public string androidinject
  {
    get
    {
      // Android code is decoded on read exactly like the plist texts, so callers always receive
      // real line breaks outside serialization.
      string result = (string)GetConfigProperty( "androidinject" , m_androidinject );
      if( result != null && !m_serializing )
      {
        result = result.Replace( "\\u000d" , "\r" ).Replace( "\\u000a" , "\n" );
      }
      return result;
    }
    set
    {
      if( !m_locked && !m_deleted && !ComparePropertyValue( value , androidinject ) )
      {
        // This is a bit of a hack to work around a Microsoft bug in the way the creation code chops up basic XML strings in JSON files, and the property editor's
        // bad regexes when saving out strings with {} in them.
        string processed = value.Replace( "\r" , "\\u000d" ).Replace( "\n" , "\\u000a" );
        if( !m_locked && !m_deleted && !ComparePropertyValue( processed , androidinject ) )
        {
          SetConfigProperty( "androidinject" , processed , ref m_androidinject );
          Throw_OnChange( "androidinject" );
        }
      }
    }
  }

  /// <summary>
  /// android manifest code to inject
  /// </summary>
  [DataMember]
  public string androidmanifestinject
  {
    get
    {
      // Decoded on read like the other inject texts.
      string result = (string)GetConfigProperty( "androidmanifestinject" , m_androidmanifestinject );
      if( result != null && !m_serializing )
      {
        result = result.Replace( "\\u000d" , "\r" ).Replace( "\\u000a" , "\n" );
      }
      return result;
    }
    set
    {
      // The manifest text is encoded the same way before storing; a null value is not accepted
      // here either, because Replace runs on it.
      if( !m_locked && !m_deleted && !ComparePropertyValue( value, androidmanifestinject ) )
      {
        // This is a bit of a hack to work around a Microsoft bug in the way the creation code chops up basic XML strings in JSON files, and the property editor's
        // bad regexes when saving out strings with {} in them.
        string processed = value.Replace( "\r" , "\\u000d" ).Replace( "\n" , "\\u000a" );
        if( !m_locked && !m_deleted && !ComparePropertyValue( processed , androidmanifestinject ) )
        {
          SetConfigProperty( "androidmanifestinject" , processed , ref m_androidmanifestinject );
          Throw_OnChange( "androidmanifestinject" );
        }
      }
    }
  }

  /// <summary>
  /// android acitvity code to inject
  /// </summary>
  [DataMember]
  public string androidactivityinject
  {
    get
    {
      // Activity code follows the same decode-on-read rule as the other inject texts.
      string result = (string)GetConfigProperty( "androidactivityinject" , m_androidactivityinject );
      if( result != null && !m_serializing )
      {
        result = result.Replace( "\\u000d" , "\r" ).Replace( "\\u000a" , "\n" );
      }
      return result;
    }
    set
    {
      if( !m_locked && !m_deleted && !ComparePropertyValue( value , androidactivityinject ) )
      {
        // This is a bit of a hack to work around a Microsoft bug in the way the creation code chops up basic XML strings in JSON files, and the property editor's
        // bad regexes when saving out strings with {} in them.
        string processed = value.Replace( "\r" , "\\u000d" ).Replace( "\n" , "\\u000a" );
        if( !m_locked && !m_deleted && !ComparePropertyValue( processed , androidactivityinject ) )
        {
          SetConfigProperty( "androidactivityinject" , processed , ref m_androidactivityinject );
          Throw_OnChange( "androidactivityinject" );
        }
      }
    }
  }

  /// <summary>
  /// gradle injection code
  /// </summary>
  [DataMember]
  public string gradleinject
  {
    get
    {
      // Gradle text is decoded on read like the other inject properties.
      string result = (string)GetConfigProperty( "gradleinject" , m_gradleinject );
      if( result != null && !m_serializing )
      {
        result = result.Replace( "\\u000d" , "\r" ).Replace( "\\u000a" , "\n" );
      }
      return result;
    }
    set
    {
      // Encoded before storing like the other inject texts, so the stored value of a multi-line
      // gradle block is a single line.
      if( !m_locked && !m_deleted && !ComparePropertyValue( value , gradleinject ) )
      {
        // This is a bit of a hack to work around a Microsoft bug in the way the creation code chops up basic XML strings in JSON files, and the property editor's
        // bad regexes when saving out strings with {} in them.
        string processed = value.Replace( "\r" , "\\u000d" ).Replace( "\n" , "\\u000a" );
        if( !m_locked && !m_deleted && !ComparePropertyValue( processed , gradleinject ) )
        {
          SetConfigProperty( "gradleinject" , processed , ref m_gradleinject );
          Throw_OnChange( "gradleinject" );
        }
      }
    }
  }

  /// <summary>
  /// The system framework entries.
  /// </summary>
  [DataMember]
  public List<GMExtensionFrameworkEntry_Model> iosSystemFrameworkEntries
  {
    get
    {
      // All four framework list properties use the unchecked list setter pattern described for
      // options.
      return (List<GMExtensionFrameworkEntry_Model>)GetConfigProperty( "iosSystemFrameworkEntries" , m_iosSystemFrameworkEntries );
    }
    set
    {
      if( !m_locked && !m_deleted )
      {
        SetConfigProperty( "iosSystemFrameworkEntries" , value , ref m_iosSystemFrameworkEntries );
        Throw_OnChange( "iosSystemFrameworkEntries" );
      }
    }
  }

  /// <summary>
  /// The system framework entries.
  /// </summary>
  [DataMember]
  public List<GMExtensionFrameworkEntry_Model> tvosSystemFrameworkEntries
  {
    get
    {
      return (List<GMExtensionFrameworkEntry_Model>)GetConfigProperty( "tvosSystemFrameworkEntries" , m_tvosSystemFrameworkEntries );
    }
    set
    {
      if( !m_locked && !m_deleted )
      {
        SetConfigProperty( "tvosSystemFrameworkEntries" , value , ref m_tvosSystemFrameworkEntries );
        Throw_OnChange( "tvosSystemFrameworkEntries" );
      }
    }
  }

  /// <summary>
  /// The 3rd party framework entries.
  /// </summary>
  [DataMember]
  public List<GMExtensionFrameworkEntry_Model> iosThirdPartyFrameworkEntries
  {
    get
    {
      return (List<GMExtensionFrameworkEntry_Model>)GetConfigProperty( "iosThirdPartyFrameworkEntries" , m_iosThirdPartyFrameworkEntries );
    }
    set
    {
      if( !m_locked && !m_deleted )
      {
        SetConfigProperty( "iosThirdPartyFrameworkEntries" , value , ref m_iosThirdPartyFrameworkEntries );
        Throw_OnChange( "iosThirdPartyFrameworkEntries" );
      }
    }
  }

  /// <summary>
  /// The 3rd party framework entries.
  /// </summary>
  [DataMember]
  public List<GMExtensionFrameworkEntry_Model> tvosThirdPartyFrameworkEntries
  {
    get
    {
      return (List<GMExtensionFrameworkEntry_Model>)GetConfigProperty( "tvosThirdPartyFrameworkEntries" , m_tvosThirdPartyFrameworkEntries );
    }
    set
    {
      if( !m_locked && !m_deleted )
      {
        SetConfigProperty( "tvosThirdPartyFrameworkEntries" , value , ref m_tvosThirdPartyFrameworkEntries );
        Throw_OnChange( "tvosThirdPartyFrameworkEntries" );
      }
    }
  }
  
  /// <summary>
  /// IncludedResources has no summary but follows the same list pattern. Config push and pop
  /// restore it alongside the sub-model lists, while the delta collection and the sub-model walks
  /// ignore it.
  /// </summary>
  [DataMember]
  public List<string> IncludedResources
  {
    get
    {
      return (List<string>)GetConfigProperty( "IncludedResources" , m_IncludedResources );
    }
    set
    {
      if( !m_locked && !m_deleted )
      {
        SetConfigProperty( "IncludedResources" , value , ref m_IncludedResources );
        Throw_OnChange( "IncludedResources" );
      }
    }
  }
    /// <summary>
    /// android permissions list
    /// </summary>
    [DataMember]
  public List<string> androidPermissions
  {
    get
    {
      // androidPermissions is handled like IncludedResources: string entries, shallow copies, and
      // no per-entry sub-model processing.
      return (List<string>)GetConfigProperty( "androidPermissions" , m_androidPermissions );
    }
    set
    {
      if( !m_locked && !m_deleted )
      {
        SetConfigProperty( "androidPermissions" , value , ref m_androidPermissions );
        Throw_OnChange( "androidPermissions" );
      }
    }
  }
  /// <summary>
  /// The targets to copy to, shell/extension builds.
  /// </summary>
  [DataMember]
  [Configurable( "copyToTargets" )]
  public long copyToTargets
  {
    get
    {
      return (long)GetConfigProperty( "copyToTargets" , m_copyToTargets );
    }
    set
    {
      if( !m_locked && !m_deleted && !ComparePropertyValue( value , copyToTargets ) )
      {
        SetConfigProperty( "copyToTargets" , value , ref m_copyToTargets );
        Throw_OnChange( "copyToTargets" );
      }
    }
  }
  #endregion

  #region Constructors.
  /// <summary>
  /// Empty constructor to preserve default constructor for deserialization.
  /// This constructor is called by the deserializer to create a new instance of a model in a serialized stream.
  /// </summary>
  public GMExtension_Model()
  : base()
  {
    // Both this and the id constructor set the model name and force the version to
    // LatestMVCVersion, so a model reports the newest format right after construction.
    m_modelName = "GMExtension";
    // Force everying to the latest version.
    m_mvcversion = LatestMVCVersion;
  }

  /// <summary>
  /// Constructor to pass instance specific ID and set up the object, always use this constructor.
  /// This constructor is called by the model manager to create a new instance of a model of this type where the model ID is required.
  /// </summary>
  public GMExtension_Model( Guid _id , ModelManager _pModelManager )
	: base( _id , _pModelManager )
  {
    // Same setup as the parameterless constructor, after the base has taken the id and the model
    // manager.
    m_modelName = "GMExtension";
    // Force everying to the latest version.
    m_mvcversion = LatestMVCVersion;
  }

  /// <summary>
  /// Constructor to pass instance specific ID and clone an existing object, always use this constructor.
  /// This constructor is called by the model manager to clone an existing model where the model ID is required.
  /// </summary>
  public GMExtension_Model( Guid _id , ModelManager _pModelManager , GMExtension_Model _cloneModel )
	: base( _id , _pModelManager , _cloneModel )
  {
    // Only the model name is set here. Unlike the other two constructors, the version is not
    // forced, so it stays whatever the base constructor left for the clone.
    m_modelName = "GMExtension";
  }
  #endregion

  #region Model Copying.
  /// <summary>
  /// Copies another model into this one.
  /// This is a base function for copying two models of the same type
  /// </summary>
  /// <param name="_copyModel">The model to copy.</param>
  /// <param name="_sendEvents">Whether to send change events on changing properties.</param>
  public override void Copy( ModelBase _copyModel , bool _sendEvents = true )
  {
    // Copy overwrites every field of this class with the source's value, after the base part has
    // been copied. List fields are always replaced. Scalar fields are replaced only when they
    // differ.
    base.Copy( _copyModel , _sendEvents );
    // If _copyModel is not a GMExtension_Model the cast yields null, nothing below runs, and only
    // the base copy takes effect.
    GMExtension_Model copy = _copyModel as GMExtension_Model;
    if( copy != null )
    {
      // Each scalar field is compared with the source before assignment, and its change is raised
      // only when it differs and _sendEvents is true. Example: copying from a model with the same
      // author raises no author change.
      if( m_optionsFile != copy.m_optionsFile )
      {
        m_optionsFile = copy.m_optionsFile;
        if( _sendEvents )
        {
          Throw_OnChange( "optionsFile" );
        }
      }
      // The list is rebuilt and each entry replaced by its Clone, so this model holds Clone
      // results rather than the source's option objects. A null source list makes this list null
      // too. Example: a source with two options ends with two newly cloned objects here.
      m_options = ( copy.m_options != null ) ? new List<GMExtensionOption_Model>( copy.m_options ) : null;
      if( m_options != null )
      {
        var list = new List<GMExtensionOption_Model>( m_options );
        for( int i = 0 ; i < list.Count ; ++i )
        {
          m_options[i] = m_options[i].Clone();
        }
      }
      // The options change is raised whenever _sendEvents is true, even if both lists held equal
      // entries, because the list is always rebuilt above.
      if( _sendEvents )
      {
        Throw_OnChange( "options" );
      }
      if( m_exportToGame != copy.m_exportToGame )
      {
        m_exportToGame = copy.m_exportToGame;
        if( _sendEvents )
        {
          Throw_OnChange( "exportToGame" );
        }
      }
      if( m_supportedTargets != copy.m_supportedTargets )
      {
        m_supportedTargets = copy.m_supportedTargets;
        if( _sendEvents )
        {
          Throw_OnChange( "supportedTargets" );
        }
      }
      if( m_extensionName != copy.m_extensionName )
      {
        m_extensionName = copy.m_extensionName;
        if( _sendEvents )
        {
          Throw_OnChange( "extensionName" );
        }
      }
      if( m_version != copy.m_version )
      {
        m_version = copy.m_version;
        if( _sendEvents )
        {
          Throw_OnChange( "version" );
        }
      }
      if( m_packageID != copy.m_packageID )
      {
        m_packageID = copy.m_packageID;
        if( _sendEvents )
        {
          Throw_OnChange( "packageID" );
        }
      }
      if( m_productID != copy.m_productID )
      {
        m_productID = copy.m_productID;
        if( _sendEvents )
        {
          Throw_OnChange( "productID" );
        }
      }
      if( m_author != copy.m_author )
      {
        m_author = copy.m_author;
        if( _sendEvents )
        {
          Throw_OnChange( "author" );
        }
      }
      // DateTime compares by value with !=, so equal instants count as unchanged and raise no date
      // change.
      if( m_date != copy.m_date )
      {
        m_date = copy.m_date;
        if( _sendEvents )
        {
          Throw_OnChange( "date" );
        }
      }
      if( m_license != copy.m_license )
      {
        m_license = copy.m_license;
        if( _sendEvents )
        {
          Throw_OnChange( "license" );
        }
      }
      if( m_description != copy.m_description )
      {
        m_description = copy.m_description;
        if( _sendEvents )
        {
          Throw_OnChange( "description" );
        }
      }
      if( m_helpfile != copy.m_helpfile )
      {
        m_helpfile = copy.m_helpfile;
        if( _sendEvents )
        {
          Throw_OnChange( "helpfile" );
        }
      }
      if( m_iosProps != copy.m_iosProps )
      {
        m_iosProps = copy.m_iosProps;
        if( _sendEvents )
        {
          Throw_OnChange( "iosProps" );
        }
      }
      if( m_tvosProps != copy.m_tvosProps )
      {
        m_tvosProps = copy.m_tvosProps;
        if( _sendEvents )
        {
          Throw_OnChange( "tvosProps" );
        }
      }
      if( m_androidProps != copy.m_androidProps )
      {
        m_androidProps = copy.m_androidProps;
        if( _sendEvents )
        {
          Throw_OnChange( "androidProps" );
        }
      }
      if( m_installdir != copy.m_installdir )
      {
        m_installdir = copy.m_installdir;
        if( _sendEvents )
        {
          Throw_OnChange( "installdir" );
        }
      }
      // Files get the same copy-then-clone treatment as options, so the entries here are Clone
      // results and not the source's objects.
      m_files = ( copy.m_files != null ) ? new List<GMExtensionFile_Model>( copy.m_files ) : null;
      if( m_files != null )
      {
        var list = new List<GMExtensionFile_Model>( m_files );
        for( int i = 0 ; i < list.Count ; ++i )
        {
          m_files[i] = m_files[i].Clone();
        }
      }
      if( _sendEvents )
      {
        Throw_OnChange( "files" );
      }
      if( m_classname != copy.m_classname )
      {
        m_classname = copy.m_classname;
        if( _sendEvents )
        {
          Throw_OnChange( "classname" );
        }
      }
      if( m_tvosclassname != copy.m_tvosclassname )
      {
        m_tvosclassname = copy.m_tvosclassname;
        if( _sendEvents )
        {
          Throw_OnChange( "tvosclassname" );
        }
      }
      if( m_tvosdelegatename != copy.m_tvosdelegatename )
      {
        m_tvosdelegatename = copy.m_tvosdelegatename;
        if( _sendEvents )
        {
          Throw_OnChange( "tvosdelegatename" );
        }
      }
      if( m_iosdelegatename != copy.m_iosdelegatename )
      {
        m_iosdelegatename = copy.m_iosdelegatename;
        if( _sendEvents )
        {
          Throw_OnChange( "iosdelegatename" );
        }
      }
      if( m_androidclassname != copy.m_androidclassname )
      {
        m_androidclassname = copy.m_androidclassname;
        if( _sendEvents )
        {
          Throw_OnChange( "androidclassname" );
        }
      }
      if( m_sourcedir != copy.m_sourcedir )
      {
        m_sourcedir = copy.m_sourcedir;
        if( _sendEvents )
        {
          Throw_OnChange( "sourcedir" );
        }
      }
      if( m_androidsourcedir != copy.m_androidsourcedir )
      {
        m_androidsourcedir = copy.m_androidsourcedir;
        if( _sendEvents )
        {
          Throw_OnChange( "androidsourcedir" );
        }
      }
      if( m_macsourcedir != copy.m_macsourcedir )
      {
        m_macsourcedir = copy.m_macsourcedir;
        if( _sendEvents )
        {
          Throw_OnChange( "macsourcedir" );
        }
      }
      if( m_maccompilerflags != copy.m_maccompilerflags )
      {
        m_maccompilerflags = copy.m_maccompilerflags;
        if( _sendEvents )
        {
          Throw_OnChange( "maccompilerflags" );
        }
      }
      if( m_tvosmaccompilerflags != copy.m_tvosmaccompilerflags )
      {
        m_tvosmaccompilerflags = copy.m_tvosmaccompilerflags;
        if( _sendEvents )
        {
          Throw_OnChange( "tvosmaccompilerflags" );
        }
      }
      if( m_maclinkerflags != copy.m_maclinkerflags )
      {
        m_maclinkerflags = copy.m_maclinkerflags;
        if( _sendEvents )
        {
          Throw_OnChange( "maclinkerflags" );
        }
      }
      if( m_tvosmaclinkerflags != copy.m_tvosmaclinkerflags )
      {
        m_tvosmaclinkerflags = copy.m_tvosmaclinkerflags;
        if( _sendEvents )
        {
          Throw_OnChange( "tvosmaclinkerflags" );
        }
      }
      // Inject fields are copied straight from field to field in their stored, encoded form,
      // bypassing both the getter's decoding and the setter's encoding.
      if( m_iosplistinject != copy.m_iosplistinject )
      {
        m_iosplistinject = copy.m_iosplistinject;
        if( _sendEvents )
        {
          Throw_OnChange( "iosplistinject" );
        }
      }
      if( m_tvosplistinject != copy.m_tvosplistinject )
      {
        m_tvosplistinject = copy.m_tvosplistinject;
        if( _sendEvents )
        {
          Throw_OnChange( "tvosplistinject" );
        }
      }
      if( m_androidinject != copy.m_androidinject )
      {
        m_androidinject = copy.m_androidinject;
        if( _sendEvents )
        {
          Throw_OnChange( "androidinject" );
        }
      }
      if( m_androidmanifestinject != copy.m_androidmanifestinject )
      {
        m_androidmanifestinject = copy.m_androidmanifestinject;
        if( _sendEvents )
        {
          Throw_OnChange( "androidmanifestinject" );
        }
      }
      if( m_androidactivityinject != copy.m_androidactivityinject )
      {
        m_androidactivityinject = copy.m_androidactivityinject;
        if( _sendEvents )
        {
          Throw_OnChange( "androidactivityinject" );
        }
      }
      if( m_gradleinject != copy.m_gradleinject )
      {
        m_gradleinject = copy.m_gradleinject;
        if( _sendEvents )
        {
          Throw_OnChange( "gradleinject" );
        }
      }
      // Each of the four framework lists is handled the same way: a new list of cloned entries, or
      // null when the source list is null, followed by an unconditional change when events are on.
      m_iosSystemFrameworkEntries = ( copy.m_iosSystemFrameworkEntries != null ) ? new List<GMExtensionFrameworkEntry_Model>( copy.m_iosSystemFrameworkEntries ) : null;
      if( m_iosSystemFrameworkEntries != null )
      {
        var list = new List<GMExtensionFrameworkEntry_Model>( m_iosSystemFrameworkEntries );
        for( int i = 0 ; i < list.Count ; ++i )
        {
          m_iosSystemFrameworkEntries[i] = m_iosSystemFrameworkEntries[i].Clone();
        }
      }
      if( _sendEvents )
      {
        Throw_OnChange( "iosSystemFrameworkEntries" );
      }
      m_tvosSystemFrameworkEntries = ( copy.m_tvosSystemFrameworkEntries != null ) ? new List<GMExtensionFrameworkEntry_Model>( copy.m_tvosSystemFrameworkEntries ) : null;
      if( m_tvosSystemFrameworkEntries != null )
      {
        var list = new List<GMExtensionFrameworkEntry_Model>( m_tvosSystemFrameworkEntries );
        for( int i = 0 ; i < list.Count ; ++i )
        {
          m_tvosSystemFrameworkEntries[i] = m_tvosSystemFrameworkEntries[i].Clone();
        }
      }
      if( _sendEvents )
      {
        Throw_OnChange( "tvosSystemFrameworkEntries" );
      }
      m_iosThirdPartyFrameworkEntries = ( copy.m_iosThirdPartyFrameworkEntries != null ) ? new List<GMExtensionFrameworkEntry_Model>( copy.m_iosThirdPartyFrameworkEntries ) : null;
      if( m_iosThirdPartyFrameworkEntries != null )
      {
        var list = new List<GMExtensionFrameworkEntry_Model>( m_iosThirdPartyFrameworkEntries );
        for( int i = 0 ; i < list.Count ; ++i )
        {
          m_iosThirdPartyFrameworkEntries[i] = m_iosThirdPartyFrameworkEntries[i].Clone();
        }
      }
      if( _sendEvents )
      {
        Throw_OnChange( "iosThirdPartyFrameworkEntries" );
      }
      m_tvosThirdPartyFrameworkEntries = ( copy.m_tvosThirdPartyFrameworkEntries != null ) ? new List<GMExtensionFrameworkEntry_Model>( copy.m_tvosThirdPartyFrameworkEntries ) : null;
      if( m_tvosThirdPartyFrameworkEntries != null )
      {
        var list = new List<GMExtensionFrameworkEntry_Model>( m_tvosThirdPartyFrameworkEntries );
        for( int i = 0 ; i < list.Count ; ++i )
        {
          m_tvosThirdPartyFrameworkEntries[i] = m_tvosThirdPartyFrameworkEntries[i].Clone();
        }
      }
      if( _sendEvents )
      {
        Throw_OnChange( "tvosThirdPartyFrameworkEntries" );
      }
      // String lists need only a shallow copy because strings are immutable. Creating a new List
      // still keeps later additions or removals on either model apart.
      m_IncludedResources = ( copy.m_IncludedResources != null ) ? new List<string>( copy.m_IncludedResources ) : null;
      if( _sendEvents )
      {
        Throw_OnChange( "IncludedResources" );
      }
      m_androidPermissions = ( copy.m_androidPermissions != null ) ? new List<string>( copy.m_androidPermissions ) : null;
      if( _sendEvents )
      {
        Throw_OnChange( "androidPermissions" );
      }
      if( m_copyToTargets != copy.m_copyToTargets )
      {
        m_copyToTargets = copy.m_copyToTargets;
        if( _sendEvents )
        {
          Throw_OnChange( "copyToTargets" );
        }
      }
    }
  }

  /// <summary>
  /// Copies another model into this one, and add any resulting changes to a change list.
  /// This is a base function for copying two models of the same type
  /// </summary>
  /// <param name="_copyModel">The model to copy.</param>
  /// <param name="_changeList">The change list to store the changes in.</param>
  internal override void OverwriteWithModel( ModelBase _copyModel , List<ModelPropertyChange> _changeList )
  {
    // Unlike Copy, this records each change in _changeList instead of raising events, and it
    // merges sub-model lists by id instead of cloning them.
    base.OverwriteWithModel( _copyModel , _changeList );
    GMExtension_Model copy = _copyModel as GMExtension_Model;
    if( copy != null )
    {
      // Scalar fields are assigned and recorded only when they differ from the source, with one
      // ModelPropertyChange per field.
      if( m_optionsFile != copy.m_optionsFile )
      {
        m_optionsFile = copy.m_optionsFile;
        _changeList.Add( new ModelPropertyChange( this , "optionsFile" ) );
      }
      // Merge rule used for every sub-model list: walk the source in order, reuse an existing
      // entry with the same id after overwriting it recursively, otherwise adopt the source's
      // object itself. Example: here [A id1, B id2], source [B2 id2, C id3] gives [B updated from
      // B2, C]; A is dropped from the list but not deleted.
      if( copy.m_options == null )
      {
        m_options = null;
      }
      else
      {
        var list = new List<GMExtensionOption_Model>( copy.m_options.Count );
        foreach( var newModel in copy.m_options )
        {
          // m_options may be null. In that case the null-conditional Find yields null, and every
          // source entry is adopted as it is.
          var model = m_options?.Find( _model => ( _model.id == newModel.id ) );
          if( model != null )
          {
            model.OverwriteWithModel( newModel , _changeList );
            list.Add( model );
          }
          else
          {
            list.Add( newModel );
          }
        }
        m_options = list;
      }
      // A change for the collection is recorded on every call, even when nothing in it differs.
      _changeList.Add( new ModelPropertyChange( this , "options" ) );
      if( m_exportToGame != copy.m_exportToGame )
      {
        m_exportToGame = copy.m_exportToGame;
        _changeList.Add( new ModelPropertyChange( this , "exportToGame" ) );
      }
      if( m_supportedTargets != copy.m_supportedTargets )
      {
        m_supportedTargets = copy.m_supportedTargets;
        _changeList.Add( new ModelPropertyChange( this , "supportedTargets" ) );
      }
      if( m_extensionName != copy.m_extensionName )
      {
        m_extensionName = copy.m_extensionName;
        _changeList.Add( new ModelPropertyChange( this , "extensionName" ) );
      }
      if( m_version != copy.m_version )
      {
        m_version = copy.m_version;
        _changeList.Add( new ModelPropertyChange( this , "version" ) );
      }
      if( m_packageID != copy.m_packageID )
      {
        m_packageID = copy.m_packageID;
        _changeList.Add( new ModelPropertyChange( this , "packageID" ) );
      }
      if( m_productID != copy.m_productID )
      {
        m_productID = copy.m_productID;
        _changeList.Add( new ModelPropertyChange( this , "productID" ) );
      }
      if( m_author != copy.m_author )
      {
        m_author = copy.m_author;
        _changeList.Add( new ModelPropertyChange( this , "author" ) );
      }
      if( m_date != copy.m_date )
      {
        m_date = copy.m_date;
        _changeList.Add( new ModelPropertyChange( this , "date" ) );
      }
      if( m_license != copy.m_license )
      {
        m_license = copy.m_license;
        _changeList.Add( new ModelPropertyChange( this , "license" ) );
      }
      if( m_description != copy.m_description )
      {
        m_description = copy.m_description;
        _changeList.Add( new ModelPropertyChange( this , "description" ) );
      }
      if( m_helpfile != copy.m_helpfile )
      {
        m_helpfile = copy.m_helpfile;
        _changeList.Add( new ModelPropertyChange( this , "helpfile" ) );
      }
      if( m_iosProps != copy.m_iosProps )
      {
        m_iosProps = copy.m_iosProps;
        _changeList.Add( new ModelPropertyChange( this , "iosProps" ) );
      }
      if( m_tvosProps != copy.m_tvosProps )
      {
        m_tvosProps = copy.m_tvosProps;
        _changeList.Add( new ModelPropertyChange( this , "tvosProps" ) );
      }
      if( m_androidProps != copy.m_androidProps )
      {
        m_androidProps = copy.m_androidProps;
        _changeList.Add( new ModelPropertyChange( this , "androidProps" ) );
      }
      if( m_installdir != copy.m_installdir )
      {
        m_installdir = copy.m_installdir;
        _changeList.Add( new ModelPropertyChange( this , "installdir" ) );
      }
      // Files use the same id merge. A file entry kept here keeps its object identity, and its
      // nested changes are added to _changeList by its own OverwriteWithModel.
      if( copy.m_files == null )
      {
        m_files = null;
      }
      else
      {
        var list = new List<GMExtensionFile_Model>( copy.m_files.Count );
        foreach( var newModel in copy.m_files )
        {
          var model = m_files?.Find( _model => ( _model.id == newModel.id ) );
          if( model != null )
          {
            model.OverwriteWithModel( newModel , _changeList );
            list.Add( model );
          }
          else
          {
            list.Add( newModel );
          }
        }
        m_files = list;
      }
      _changeList.Add( new ModelPropertyChange( this , "files" ) );
      if( m_classname != copy.m_classname )
      {
        m_classname = copy.m_classname;
        _changeList.Add( new ModelPropertyChange( this , "classname" ) );
      }
      if( m_tvosclassname != copy.m_tvosclassname )
      {
        m_tvosclassname = copy.m_tvosclassname;
        _changeList.Add( new ModelPropertyChange( this , "tvosclassname" ) );
      }
      if( m_tvosdelegatename != copy.m_tvosdelegatename )
      {
        m_tvosdelegatename = copy.m_tvosdelegatename;
        _changeList.Add( new ModelPropertyChange( this , "tvosdelegatename" ) );
      }
      if( m_iosdelegatename != copy.m_iosdelegatename )
      {
        m_iosdelegatename = copy.m_iosdelegatename;
        _changeList.Add( new ModelPropertyChange( this , "iosdelegatename" ) );
      }
      if( m_androidclassname != copy.m_androidclassname )
      {
        m_androidclassname = copy.m_androidclassname;
        _changeList.Add( new ModelPropertyChange( this , "androidclassname" ) );
      }
      if( m_sourcedir != copy.m_sourcedir )
      {
        m_sourcedir = copy.m_sourcedir;
        _changeList.Add( new ModelPropertyChange( this , "sourcedir" ) );
      }
      if( m_androidsourcedir != copy.m_androidsourcedir )
      {
        m_androidsourcedir = copy.m_androidsourcedir;
        _changeList.Add( new ModelPropertyChange( this , "androidsourcedir" ) );
      }
      if( m_macsourcedir != copy.m_macsourcedir )
      {
        m_macsourcedir = copy.m_macsourcedir;
        _changeList.Add( new ModelPropertyChange( this , "macsourcedir" ) );
      }
      if( m_maccompilerflags != copy.m_maccompilerflags )
      {
        m_maccompilerflags = copy.m_maccompilerflags;
        _changeList.Add( new ModelPropertyChange( this , "maccompilerflags" ) );
      }
      if( m_tvosmaccompilerflags != copy.m_tvosmaccompilerflags )
      {
        m_tvosmaccompilerflags = copy.m_tvosmaccompilerflags;
        _changeList.Add( new ModelPropertyChange( this , "tvosmaccompilerflags" ) );
      }
      if( m_maclinkerflags != copy.m_maclinkerflags )
      {
        m_maclinkerflags = copy.m_maclinkerflags;
        _changeList.Add( new ModelPropertyChange( this , "maclinkerflags" ) );
      }
      if( m_tvosmaclinkerflags != copy.m_tvosmaclinkerflags )
      {
        m_tvosmaclinkerflags = copy.m_tvosmaclinkerflags;
        _changeList.Add( new ModelPropertyChange( this , "tvosmaclinkerflags" ) );
      }
      // Inject texts are compared and copied in encoded form. A source holding the same text
      // therefore yields no change entry.
      if( m_iosplistinject != copy.m_iosplistinject )
      {
        m_iosplistinject = copy.m_iosplistinject;
        _changeList.Add( new ModelPropertyChange( this , "iosplistinject" ) );
      }
      if( m_tvosplistinject != copy.m_tvosplistinject )
      {
        m_tvosplistinject = copy.m_tvosplistinject;
        _changeList.Add( new ModelPropertyChange( this , "tvosplistinject" ) );
      }
      if( m_androidinject != copy.m_androidinject )
      {
        m_androidinject = copy.m_androidinject;
        _changeList.Add( new ModelPropertyChange( this , "androidinject" ) );
      }
      if( m_androidmanifestinject != copy.m_androidmanifestinject )
      {
        m_androidmanifestinject = copy.m_androidmanifestinject;
        _changeList.Add( new ModelPropertyChange( this , "androidmanifestinject" ) );
      }
      if( m_androidactivityinject != copy.m_androidactivityinject )
      {
        m_androidactivityinject = copy.m_androidactivityinject;
        _changeList.Add( new ModelPropertyChange( this , "androidactivityinject" ) );
      }
      if( m_gradleinject != copy.m_gradleinject )
      {
        m_gradleinject = copy.m_gradleinject;
        _changeList.Add( new ModelPropertyChange( this , "gradleinject" ) );
      }
      {
        // The four framework lists go through the same id merge as options and files, each
        // followed by an unconditional change entry.
        if( copy.m_iosSystemFrameworkEntries == null )
        {
          m_iosSystemFrameworkEntries = null;
        }
        else
        {
          var list = new List<GMExtensionFrameworkEntry_Model>( copy.m_iosSystemFrameworkEntries.Count );
          foreach( var newModel in copy.m_iosSystemFrameworkEntries )
          {
            var model = m_iosSystemFrameworkEntries?.Find( _model => ( _model.id == newModel.id ) );
            if( model != null )
            {
              model.OverwriteWithModel( newModel , _changeList );
              list.Add( model );
            }
            else
            {
              list.Add( newModel );
            }
          }
          m_iosSystemFrameworkEntries = list;
        }
        _changeList.Add( new ModelPropertyChange( this , "iosSystemFrameworkEntries" ) );
        if( copy.m_tvosSystemFrameworkEntries == null )
        {
          m_tvosSystemFrameworkEntries = null;
        }
        else
        {
          var list = new List<GMExtensionFrameworkEntry_Model>( copy.m_tvosSystemFrameworkEntries.Count );
          foreach( var newModel in copy.m_tvosSystemFrameworkEntries )
          {
            var model = m_tvosSystemFrameworkEntries?.Find( _model => ( _model.id == newModel.id ) );
            if( model != null )
            {
              model.OverwriteWithModel( newModel , _changeList );
              list.Add( model );
            }
            else
            {
              list.Add( newModel );
            }
          }
          m_tvosSystemFrameworkEntries = list;
        }
        _changeList.Add( new ModelPropertyChange( this , "tvosSystemFrameworkEntries" ) );
        if( copy.m_iosThirdPartyFrameworkEntries == null )
        {
          m_iosThirdPartyFrameworkEntries = null;
        }
        else
        {
          var list = new List<GMExtensionFrameworkEntry_Model>( copy.m_iosThirdPartyFrameworkEntries.Count );
          foreach( var newModel in copy.m_iosThirdPartyFrameworkEntries )
          {
            var model = m_iosThirdPartyFrameworkEntries?.Find( _model => ( _model.id == newModel.id ) );
            if( model != null )
            {
              model.OverwriteWithModel( newModel , _changeList );
              list.Add( model );
            }
            else
            {
              list.Add( newModel );
            }
          }
          m_iosThirdPartyFrameworkEntries = list;
        }
        _changeList.Add( new ModelPropertyChange( this , "iosThirdPartyFrameworkEntries" ) );
        if( copy.m_tvosThirdPartyFrameworkEntries == null )
        {
          m_tvosThirdPartyFrameworkEntries = null;
        }
        else
        {
          var list = new List<GMExtensionFrameworkEntry_Model>( copy.m_tvosThirdPartyFrameworkEntries.Count );
          foreach( var newModel in copy.m_tvosThirdPartyFrameworkEntries )
          {
            var model = m_tvosThirdPartyFrameworkEntries?.Find( _model => ( _model.id == newModel.id ) );
            if( model != null )
            {
              model.OverwriteWithModel( newModel , _changeList );
              list.Add( model );
            }
            else
            {
              list.Add( newModel );
            }
          }
          m_tvosThirdPartyFrameworkEntries = list;
        }
        _changeList.Add( new ModelPropertyChange( this , "tvosThirdPartyFrameworkEntries" ) );
        // String lists have no ids, so they are replaced by a shallow copy and always recorded as
        // changed.
        m_IncludedResources = ( copy.m_IncludedResources != null ) ? new List<string>( copy.m_IncludedResources ) : null;
        _changeList.Add( new ModelPropertyChange( this , "IncludedResources" ) );
        m_androidPermissions = ( copy.m_androidPermissions != null ) ? new List<string>( copy.m_androidPermissions ) : null;
        _changeList.Add( new ModelPropertyChange( this , "androidPermissions" ) );
        if( m_copyToTargets != copy.m_copyToTargets )
        {
          m_copyToTargets = copy.m_copyToTargets;
          _changeList.Add( new ModelPropertyChange( this , "copyToTargets" ) );
        }
      }
    }
  }

  /// <summary>
  /// Gets a list of all mvc models used as submodels.
  /// </summary>
  public override List<ModelBase> AllSubMVCModels()
  {
    // Starts from the base class's list and appends, depth-first, each non-null sub-model followed
    // by all of its own descendants, in the order options, files, iOS system, tvOS system, iOS
    // third-party, tvOS third-party. Example: one option without children and one file with two
    // children give option, file, child, child after the base entries.
    List<ModelBase> result = base.AllSubMVCModels();
    if( m_options != null )
    {
      foreach( var subObj in m_options )
      {
        if( subObj != null )
        {
          result.Add( subObj );
          result.AddRange( subObj.AllSubMVCModels() );
        }
      }
    }
    if( m_files != null )
    {
      foreach( var subObj in m_files )
      {
        if( subObj != null )
        {
          result.Add( subObj );
          result.AddRange( subObj.AllSubMVCModels() );
        }
      }
    }
    if( m_iosSystemFrameworkEntries != null )
    {
      foreach( var subObj in m_iosSystemFrameworkEntries )
      {
        if( subObj != null )
        {
          result.Add( subObj );
          result.AddRange( subObj.AllSubMVCModels() );
        }
      }
    }
    if( m_tvosSystemFrameworkEntries != null )
    {
      foreach( var subObj in m_tvosSystemFrameworkEntries )
      {
        if( subObj != null )
        {
          result.Add( subObj );
          result.AddRange( subObj.AllSubMVCModels() );
        }
      }
    }
    if( m_iosThirdPartyFrameworkEntries != null )
    {
      foreach( var subObj in m_iosThirdPartyFrameworkEntries )
      {
        if( subObj != null )
        {
          result.Add( subObj );
          result.AddRange( subObj.AllSubMVCModels() );
        }
      }
    }
    if( m_tvosThirdPartyFrameworkEntries != null )
    {
      foreach( var subObj in m_tvosThirdPartyFrameworkEntries )
      {
        if( subObj != null )
        {
          result.Add( subObj );
          result.AddRange( subObj.AllSubMVCModels() );
        }
      }
    }
    return result;
  }
  #endregion

  #region MVC Functions.
  /// <summary>
  /// Create the controller for this model object.
  /// </summary>
  protected override void CreateController()
  {
    // CreateAccess builds the controller object. The controller property calls this method
    // whenever m_controller is still null.
    m_controller = CreateAccess( typeof( GMExtension_Controller ) );
  }

  /// <summary>
  /// Create the view for this model object.
  /// </summary>
  protected override void CreateView()
  {
    // The view is built the same way, on the first read of the view property.
    m_view = CreateAccess( typeof( GMExtension_View ) );
  }
  #endregion

  #region Deleting Handlers.
  /// <summary>
  /// Called when the model is deleted.
  /// </summary>
  internal override void DeleteMVCObjectReferences()
  {
    // Every non-null sub-model in the six lists is deleted before the base handles this model's
    // own references. The two string lists hold no models and are left alone.
    if( m_options != null )
    {
      foreach( var subObj in m_options )
      {
        if( subObj != null )
        {
          subObj.Delete();
        }
      }
    }
    if( m_files != null )
    {
      foreach( var subObj in m_files )
      {
        if( subObj != null )
        {
          subObj.Delete();
        }
      }
    }
    if( m_iosSystemFrameworkEntries != null )
    {
      foreach( var subObj in m_iosSystemFrameworkEntries )
      {
        if( subObj != null )
        {
          subObj.Delete();
        }
      }
    }
    if( m_tvosSystemFrameworkEntries != null )
    {
      foreach( var subObj in m_tvosSystemFrameworkEntries )
      {
        if( subObj != null )
        {
          subObj.Delete();
        }
      }
    }
    if( m_iosThirdPartyFrameworkEntries != null )
    {
      foreach( var subObj in m_iosThirdPartyFrameworkEntries )
      {
        if( subObj != null )
        {
          subObj.Delete();
        }
      }
    }
    if( m_tvosThirdPartyFrameworkEntries != null )
    {
      foreach( var subObj in m_tvosThirdPartyFrameworkEntries )
      {
        if( subObj != null )
        {
          subObj.Delete();
        }
      }
    }
    // Base cleanup runs only after all sub-models have been told to delete.
    base.DeleteMVCObjectReferences();
  }

  /// <summary>
  /// Called when the model is destroyed.
  /// </summary>
  internal override void DestroyMVCObjectReferences()
  {
    // Destroy walks a snapshot of each list. If destroying an entry removes it from the live list,
    // the enumeration is not invalidated.
    if( m_options != null )
    {
      foreach( var subObj in new List<GMExtensionOption_Model>( m_options ) )
      {
        if( subObj != null )
        {
          subObj.Destroy();
        }
      }
    }
    if( m_files != null )
    {
      foreach( var subObj in new List<GMExtensionFile_Model>( m_files ) )
      {
        if( subObj != null )
        {
          subObj.Destroy();
        }
      }
    }
    if( m_iosSystemFrameworkEntries != null )
    {
      foreach( var subObj in new List<GMExtensionFrameworkEntry_Model>( m_iosSystemFrameworkEntries ) )
      {
        if( subObj != null )
        {
          subObj.Destroy();
        }
      }
    }
    if( m_tvosSystemFrameworkEntries != null )
    {
      foreach( var subObj in new List<GMExtensionFrameworkEntry_Model>( m_tvosSystemFrameworkEntries ) )
      {
        if( subObj != null )
        {
          subObj.Destroy();
        }
      }
    }
    if( m_iosThirdPartyFrameworkEntries != null )
    {
      foreach( var subObj in new List<GMExtensionFrameworkEntry_Model>( m_iosThirdPartyFrameworkEntries ) )
      {
        if( subObj != null )
        {
          subObj.Destroy();
        }
      }
    }
    if( m_tvosThirdPartyFrameworkEntries != null )
    {
      foreach( var subObj in new List<GMExtensionFrameworkEntry_Model>( m_tvosThirdPartyFrameworkEntries ) )
      {
        if( subObj != null )
        {
          subObj.Destroy();
        }
      }
    }
    base.DestroyMVCObjectReferences();
  }

  /// <summary>
  /// Dispose any referenced Sub-MVC objects.
  /// </summary>
  internal override void DisposeMVCObjectReferences()
  {
    // Dispose uses the same snapshot pattern as Destroy, and finishes with the base class.
    if( m_options != null )
    {
      foreach( var subObj in new List<GMExtensionOption_Model>( m_options ) )
      {
        if( subObj != null )
        {
          subObj.Dispose();
        }
      }
    }
    if( m_files != null )
    {
      foreach( var subObj in new List<GMExtensionFile_Model>( m_files ) )
      {
        if( subObj != null )
        {
          subObj.Dispose();
        }
      }
    }
    if( m_iosSystemFrameworkEntries != null )
    {
      foreach( var subObj in new List<GMExtensionFrameworkEntry_Model>( m_iosSystemFrameworkEntries ) )
      {
        if( subObj != null )
        {
          subObj.Dispose();
        }
      }
    }
    if( m_tvosSystemFrameworkEntries != null )
    {
      foreach( var subObj in new List<GMExtensionFrameworkEntry_Model>( m_tvosSystemFrameworkEntries ) )
      {
        if( subObj != null )
        {
          subObj.Dispose();
        }
      }
    }
    if( m_iosThirdPartyFrameworkEntries != null )
    {
      foreach( var subObj in new List<GMExtensionFrameworkEntry_Model>( m_iosThirdPartyFrameworkEntries ) )
      {
        if( subObj != null )
        {
          subObj.Dispose();
        }
      }
    }
    if( m_tvosThirdPartyFrameworkEntries != null )
    {
      foreach( var subObj in new List<GMExtensionFrameworkEntry_Model>( m_tvosThirdPartyFrameworkEntries ) )
      {
        if( subObj != null )
        {
          subObj.Dispose();
        }
      }
    }
    base.DisposeMVCObjectReferences();
  }
  #endregion

  #region Config Handlers
  /// <summary>
  /// Collects the collection property names that have delta changes for an alternate config.
  /// </summary>
  /// <param name="_configName">The name of the config we are generating deltas for.</param>
  protected override List<String> CollectionsWithDeltaChanges( String _configName )
  {
    // Reads the lists through their properties, that is through GetConfigProperty, rather than the
    // fields. Only the six sub-model lists are tested, and each name returned matches the property
    // name used by push and pop.
    List<String> changes = new List<String>();
    if( ListHasDeltaChanges( options , _configName ) )
    {
      changes.Add("options");
    }
    if( ListHasDeltaChanges( files , _configName ) )
    {
      changes.Add("files");
    }
    if( ListHasDeltaChanges( iosSystemFrameworkEntries , _configName ) )
    {
      changes.Add("iosSystemFrameworkEntries");
    }
    if( ListHasDeltaChanges( tvosSystemFrameworkEntries , _configName ) )
    {
      changes.Add("tvosSystemFrameworkEntries");
    }
    if( ListHasDeltaChanges( iosThirdPartyFrameworkEntries , _configName ) )
    {
      changes.Add("iosThirdPartyFrameworkEntries");
    }
    if( ListHasDeltaChanges( tvosThirdPartyFrameworkEntries , _configName ) )
    {
      changes.Add("tvosThirdPartyFrameworkEntries");
    }
    return changes;
  }

  /// <summary>
  /// Restore the state associated with the current configuration for all collections on this model.
  /// </summary>
  /// <param name="_configName">The name of the config to restore collections for.</param>
  internal override void PushConfig_Collections( String _configName )
  {
    ConfigDelta delta;
    // When no delta is stored for _configName, nothing is restored here and only the base runs.
    // Otherwise all eight lists, including the two string lists, are restored from the delta by
    // property name.
    if( ConfigDeltas.TryGetValue( _configName , out delta ) )
    {
      delta.RestoreListChanges( options , "options" );
      delta.RestoreListChanges( files , "files" );
      delta.RestoreListChanges( iosSystemFrameworkEntries , "iosSystemFrameworkEntries" );
      delta.RestoreListChanges( tvosSystemFrameworkEntries , "tvosSystemFrameworkEntries" );
      delta.RestoreListChanges( iosThirdPartyFrameworkEntries , "iosThirdPartyFrameworkEntries" );
      delta.RestoreListChanges( tvosThirdPartyFrameworkEntries , "tvosThirdPartyFrameworkEntries" );
      delta.RestoreListChanges( IncludedResources , "IncludedResources" );
      delta.RestoreListChanges( androidPermissions , "androidPermissions" );
    }
    // Need to do sub models first.
    base.PushConfig_Collections( _configName );
  }

  /// <summary>
  /// Store the state associated with the current configuration for all collections on this model, and restore the saved state.
  /// </summary>
  internal override void PopConfig_Collections()
  {
    // An empty ConfigStack ends the call at once, and the base's pop is skipped as well.
    if( ConfigStack.Count == 0 )
    {
      return;
    }
    // The top delta is popped, filled with the current state of all eight lists, and pushed back.
    // The stack depth is unchanged, and the same delta object stays on top.
    var delta = ConfigStack.Pop();
    delta.EnumerateListChanges( options , "options" );
    delta.EnumerateListChanges( files , "files" );
    delta.EnumerateListChanges( iosSystemFrameworkEntries , "iosSystemFrameworkEntries" );
    delta.EnumerateListChanges( tvosSystemFrameworkEntries , "tvosSystemFrameworkEntries" );
    delta.EnumerateListChanges( iosThirdPartyFrameworkEntries , "iosThirdPartyFrameworkEntries" );
    delta.EnumerateListChanges( tvosThirdPartyFrameworkEntries , "tvosThirdPartyFrameworkEntries" );
    delta.EnumerateListChanges( IncludedResources , "IncludedResources" );
    delta.EnumerateListChanges( androidPermissions , "androidPermissions" );
    ConfigStack.Push( delta );

    // Need to do sub models first.
    base.PopConfig_Collections();
  }

  /// <summary>
  /// Invoke an action on any sub MVC model within the receiving model.
  /// </summary>
  /// <param name="_method">The method to invoke.</param>
  /// <param name="_params">The params to use for the invoke.</param>
  protected override void MVCConfigsFunction( System.Reflection.MethodBase _method , object[] _params )
  {
    // Invokes the reflected method on each non-null sub-model, list by list. An exception inside a
    // target comes back wrapped in TargetInvocationException and stops the remaining calls.
    if( options != null )
    {
      foreach( var subObj in options )
      {
        if( subObj != null )
        {
          _method.Invoke( subObj , _params );
        }
      }
    }
    if( files != null )
    {
      foreach( var subObj in files )
      {
        if( subObj != null )
        {
          _method.Invoke( subObj , _params );
        }
      }
    }
    if( iosSystemFrameworkEntries != null )
    {
      foreach( var subObj in iosSystemFrameworkEntries )
      {
        if( subObj != null )
        {
          _method.Invoke( subObj , _params );
        }
      }
    }
    if( tvosSystemFrameworkEntries != null )
    {
      foreach( var subObj in tvosSystemFrameworkEntries )
      {
        if( subObj != null )
        {
          _method.Invoke( subObj , _params );
        }
      }
    }
    if( iosThirdPartyFrameworkEntries != null )
    {
      foreach( var subObj in iosThirdPartyFrameworkEntries )
      {
        if( subObj != null )
        {
          _method.Invoke( subObj , _params );
        }
      }
    }
    if( tvosThirdPartyFrameworkEntries != null )
    {
      foreach( var subObj in tvosThirdPartyFrameworkEntries )
      {
        if( subObj != null )
        {
          _method.Invoke( subObj , _params );
        }
      }
    }
  }

  /// <summary>
  /// Adds the deltas from submodels to the current deltas.
  /// This only applies to collection of submodels, since primitive properties are handled on their owning models.
  /// </summary>
  /// <param name="_configDeltas">The deltas to add to.</param>
  protected override void AddSubMVCDeltas( Dictionary<String , Dictionary<Guid , ConfigDelta>> _configDeltas )
  {
    // Each sub-model adds its own deltas into the shared dictionary, which is keyed first by
    // config name and then by model id.
    if( options != null )
    {
      foreach( var subObj in options )
      {
        if( subObj != null )
        {
          subObj.AbsorbConfigDeltas( _configDeltas );
        }
      }
    }
    if( files != null )
    {
      foreach( var subObj in files )
      {
        if( subObj != null )
        {
          subObj.AbsorbConfigDeltas( _configDeltas );
        }
      }
    }
    if( iosSystemFrameworkEntries != null )
    {
      foreach( var subObj in iosSystemFrameworkEntries )
      {
        if( subObj != null )
        {
          subObj.AbsorbConfigDeltas( _configDeltas );
        }
      }
    }
    if( tvosSystemFrameworkEntries != null )
    {
      foreach( var subObj in tvosSystemFrameworkEntries )
      {
        if( subObj != null )
        {
          subObj.AbsorbConfigDeltas( _configDeltas );
        }
      }
    }
    if( iosThirdPartyFrameworkEntries != null )
    {
      foreach( var subObj in iosThirdPartyFrameworkEntries )
      {
        if( subObj != null )
        {
          subObj.AbsorbConfigDeltas( _configDeltas );
        }
      }
    }
    if( tvosThirdPartyFrameworkEntries != null )
    {
      foreach( var subObj in tvosThirdPartyFrameworkEntries )
      {
        if( subObj != null )
        {
          subObj.AbsorbConfigDeltas( _configDeltas );
        }
      }
    }
  }
  #endregion

  #region Change Tracking
  /// <summary>
  /// The the dirty flag of any sub MVC models.
  /// </summary>
  protected override bool CheckSubMVCDirty()
  {
    // Returns true at the first dirty sub-model found, so later lists and the base check are
    // skipped. The base decides only when no sub-model is dirty.
    if( m_options != null )
    {
      foreach( var subObj in m_options )
      {
        if( subObj != null && subObj.CheckDirty() )
        {
          return true;
        }
      }
    }
    if( m_files != null )
    {
      foreach( var subObj in m_files )
      {
        if( subObj != null && subObj.CheckDirty() )
        {
          return true;
        }
      }
    }
    if( m_iosSystemFrameworkEntries != null )
    {
      foreach( var subObj in m_iosSystemFrameworkEntries )
      {
        if( subObj != null && subObj.CheckDirty() )
        {
          return true;
        }
      }
    }
    if( m_tvosSystemFrameworkEntries != null )
    {
      foreach( var subObj in m_tvosSystemFrameworkEntries )
      {
        if( subObj != null && subObj.CheckDirty() )
        {
          return true;
        }
      }
    }
    if( m_iosThirdPartyFrameworkEntries != null )
    {
      foreach( var subObj in m_iosThirdPartyFrameworkEntries )
      {
        if( subObj != null && subObj.CheckDirty() )
        {
          return true;
        }
      }
    }
    if( m_tvosThirdPartyFrameworkEntries != null )
    {
      foreach( var subObj in m_tvosThirdPartyFrameworkEntries )
      {
        if( subObj != null && subObj.CheckDirty() )
        {
          return true;
        }
      }
    }
    return base.CheckSubMVCDirty();
  }

  /// <summary>
  /// Set the dirty flag on any sub MVC objects.
  /// </summary>
  protected override void SetSubMVCDirty( bool _dirty )
  {
    // Passes _dirty down to every non-null sub-model, with true as the second argument, and then
    // lets the base apply it.
    if( m_options != null )
    {
      foreach( var subObj in m_options )
      {
        if( subObj != null )
        {
          subObj.SetDirty( _dirty , true );
        }
      }
    }
    if( m_files != null )
    {
      foreach( var subObj in m_files )
      {
        if( subObj != null )
        {
          subObj.SetDirty( _dirty , true );
        }
      }
    }
    if( m_iosSystemFrameworkEntries != null )
    {
      foreach( var subObj in m_iosSystemFrameworkEntries )
      {
        if( subObj != null )
        {
          subObj.SetDirty( _dirty , true );
        }
      }
    }
    if( m_tvosSystemFrameworkEntries != null )
    {
      foreach( var subObj in m_tvosSystemFrameworkEntries )
      {
        if( subObj != null )
        {
          subObj.SetDirty( _dirty , true );
        }
      }
    }
    if( m_iosThirdPartyFrameworkEntries != null )
    {
      foreach( var subObj in m_iosThirdPartyFrameworkEntries )
      {
        if( subObj != null )
        {
          subObj.SetDirty( _dirty , true );
        }
      }
    }
    if( m_tvosThirdPartyFrameworkEntries != null )
    {
      foreach( var subObj in m_tvosThirdPartyFrameworkEntries )
      {
        if( subObj != null )
        {
          subObj.SetDirty( _dirty , true );
        }
      }
    }
    base.SetSubMVCDirty( _dirty );
  }
  #endregion

  #region Model Registration
  /// <summary>
  /// Register any submodels with the model manager.
  /// </summary>
  public override void RegisterSubMVCModels()
  {
    // Each sub-model is registered before its own children, so registration runs top-down: an
    // entry, then whatever its RegisterSubMVCModels adds, then the next entry. The base runs last.
    if( m_options != null )
    {
      foreach( var subObj in m_options )
      {
        if( subObj != null )
        {
          ModelManager.RegisterObject( subObj );
          subObj.RegisterSubMVCModels();
        }
      }
    }
    if( m_files != null )
    {
      foreach( var subObj in m_files )
      {
        if( subObj != null )
        {
          ModelManager.RegisterObject( subObj );
          subObj.RegisterSubMVCModels();
        }
      }
    }
    if( m_iosSystemFrameworkEntries != null )
    {
      foreach( var subObj in m_iosSystemFrameworkEntries )
      {
        if( subObj != null )
        {
          ModelManager.RegisterObject( subObj );
          subObj.RegisterSubMVCModels();
        }
      }
    }
    if( m_tvosSystemFrameworkEntries != null )
    {
      foreach( var subObj in m_tvosSystemFrameworkEntries )
      {
        if( subObj != null )
        {
          ModelManager.RegisterObject( subObj );
          subObj.RegisterSubMVCModels();
        }
      }
    }
    if( m_iosThirdPartyFrameworkEntries != null )
    {
      foreach( var subObj in m_iosThirdPartyFrameworkEntries )
      {
        if( subObj != null )
        {
          ModelManager.RegisterObject( subObj );
          subObj.RegisterSubMVCModels();
        }
      }
    }
    if( m_tvosThirdPartyFrameworkEntries != null )
    {
      foreach( var subObj in m_tvosThirdPartyFrameworkEntries )
      {
        if( subObj != null )
        {
          ModelManager.RegisterObject( subObj );
          subObj.RegisterSubMVCModels();
        }
      }
    }
    base.RegisterSubMVCModels();
  }

  /// <summary>
  /// Force the re-registration of any submodels with the model manager.
  /// </summary>
  internal override void ReregisterSubMVCModels()
  {
    // Same top-down walk as RegisterSubMVCModels, but using ReregisterObject to force registration
    // again.
    if( m_options != null )
    {
      foreach( var subObj in m_options )
      {
        if( subObj != null )
        {
          ModelManager.ReregisterObject( subObj );
          subObj.ReregisterSubMVCModels();
        }
      }
    }
    if( m_files != null )
    {
      foreach( var subObj in m_files )
      {
        if( subObj != null )
        {
          ModelManager.ReregisterObject( subObj );
          subObj.ReregisterSubMVCModels();
        }
      }
    }
    if( m_iosSystemFrameworkEntries != null )
    {
      foreach( var subObj in m_iosSystemFrameworkEntries )
      {
        if( subObj != null )
        {
          ModelManager.ReregisterObject( subObj );
          subObj.ReregisterSubMVCModels();
        }
      }
    }
    if( m_tvosSystemFrameworkEntries != null )
    {
      foreach( var subObj in m_tvosSystemFrameworkEntries )
      {
        if( subObj != null )
        {
          ModelManager.ReregisterObject( subObj );
          subObj.ReregisterSubMVCModels();
        }
      }
    }
    if( m_iosThirdPartyFrameworkEntries != null )
    {
      foreach( var subObj in m_iosThirdPartyFrameworkEntries )
      {
        if( subObj != null )
        {
          ModelManager.ReregisterObject( subObj );
          subObj.ReregisterSubMVCModels();
        }
      }
    }
    if( m_tvosThirdPartyFrameworkEntries != null )
    {
      foreach( var subObj in m_tvosThirdPartyFrameworkEntries )
      {
        if( subObj != null )
        {
          ModelManager.ReregisterObject( subObj );
          subObj.ReregisterSubMVCModels();
        }
      }
    }
    base.ReregisterSubMVCModels();
  }
  #endregion

  #region Misc.

  /// <summary>
  /// Clears the delta for _config on every non-null sub-model in the six lists, reached through the
  /// list properties, before the base clears its own.
  /// </summary>
  protected override void ClearSubMVCConfigDeltas( string _config )
  {
    if( options != null )
    {
      foreach( var subObj in options )
      {
        if( subObj != null )
        {
          subObj.ClearConfigDelta( _config );
        }
      }
    }
    if( files != null )
    {
      foreach( var subObj in files )
      {
        if( subObj != null )
        {
          subObj.ClearConfigDelta( _config );
        }
      }
    }
    if( iosSystemFrameworkEntries != null )
    {
      foreach( var subObj in iosSystemFrameworkEntries )
      {
        if( subObj != null )
        {
          subObj.ClearConfigDelta( _config );
        }
      }
    }
    if( tvosSystemFrameworkEntries != null )
    {
      foreach( var subObj in tvosSystemFrameworkEntries )
      {
        if( subObj != null )
        {
          subObj.ClearConfigDelta( _config );
        }
      }
    }
    if( iosThirdPartyFrameworkEntries != null )
    {
      foreach( var subObj in iosThirdPartyFrameworkEntries )
      {
        if( subObj != null )
        {
          subObj.ClearConfigDelta( _config );
        }
      }
    }
    if( tvosThirdPartyFrameworkEntries != null )
    {
      foreach( var subObj in tvosThirdPartyFrameworkEntries )
      {
        if( subObj != null )
        {
          subObj.ClearConfigDelta( _config );
        }
      }
    }
    base.ClearSubMVCConfigDeltas( _config );
  }
  /// <summary>
  /// Finalise the model for writing to disk.
  /// </summary>
  public override void Finalise()
  {
    // A null optionsFile is restored to the default through the setter. The restore is skipped
    // while the model is locked or deleted, and otherwise raises a change.
    if( optionsFile == null )
    {
      optionsFile = "options.json";
    }
    // Data with no version, or with a version below 1.1, is upgraded: the extension is marked for
    // export, and supportedTargets takes the value of copyToTargets. Example: a 1.0 model with
    // copyToTargets 5 ends with supportedTargets 5.
    if( m_mvcversion is null || m_mvcversion < "1.1" )
    {
      exportToGame = true;
      supportedTargets = copyToTargets;
    }
    // User option values are loaded before the options themselves are finalised, and before any
    // other sub-model or the base.
    LoadUserOptions();
    // Every non-null sub-model in the six lists is then finalised in the fixed order, options
    // first.
    if( m_options != null )
    {
      foreach( var subObj in m_options )
      {
        if( subObj != null )
        {
          subObj.Finalise();
        }
      }
    }
    if( m_files != null )
    {
      foreach( var subObj in m_files )
      {
        if( subObj != null )
        {
          subObj.Finalise();
        }
      }
    }
    if( m_iosSystemFrameworkEntries != null )
    {
      foreach( var subObj in m_iosSystemFrameworkEntries )
      {
        if( subObj != null )
        {
          subObj.Finalise();
        }
      }
    }
    if( m_tvosSystemFrameworkEntries != null )
    {
      foreach( var subObj in m_tvosSystemFrameworkEntries )
      {
        if( subObj != null )
        {
          subObj.Finalise();
        }
      }
    }
    if( m_iosThirdPartyFrameworkEntries != null )
    {
      foreach( var subObj in m_iosThirdPartyFrameworkEntries )
      {
        if( subObj != null )
        {
          subObj.Finalise();
        }
      }
    }
    if( m_tvosThirdPartyFrameworkEntries != null )
    {
      foreach( var subObj in m_tvosThirdPartyFrameworkEntries )
      {
        if( subObj != null )
        {
          subObj.Finalise();
        }
      }
    }
    // Base finalisation runs last, after every sub-model.
    base.Finalise();
  }

  /// <summary>
  /// Handles the replacing of data with expectations on this type that will be unpacked later.
  /// </summary>
  public override void FixDeprecatedValues()
  {
    // ef is parsed from the extension data at most once and shared by both iOS branches, because
    // both older fields live in the same OriginalFormat object.
    OriginalFormat ef = null;
    // A null list is replaced with an empty one first, so the conversion below can append to it.
    if( m_iosSystemFrameworkEntries == null )
    {
      m_iosSystemFrameworkEntries = new List<GMExtensionFrameworkEntry_Model>();
    }
    if( HasExtensionData( "iosSystemFrameworks" ) )
    {
      if( ef == null )
      {
        ef = ParseExtensionData( typeof( OriginalFormat ) , GetType() ) as OriginalFormat;
      }
      // Each tuple becomes a new framework entry created through IDE.ModelManager: Item1 is the
      // framework name and Item2 the weak-reference flag. New entries are appended after any
      // already present.
      foreach( var x in ef.iosSystemFrameworks )
      {
        var fw = IDE.ModelManager.CreateObject<GMExtensionFrameworkEntry_Model>( "GMExtensionFrameworkEntry" );
        fw.frameworkName = x.Item1;
        fw.weakReference = x.Item2;
        m_iosSystemFrameworkEntries.Add( fw );
      }
    }
    if( m_iosThirdPartyFrameworkEntries == null )
    {
      m_iosThirdPartyFrameworkEntries = new List<GMExtensionFrameworkEntry_Model>();
    }
    if( HasExtensionData( "iosThirdPartyFrameworks" ) )
    {
      if( ef == null )
      {
        ef = ParseExtensionData( typeof( OriginalFormat ) , GetType() ) as OriginalFormat;
      }
      foreach( var x in ef.iosThirdPartyFrameworks )
      {
        var fw = IDE.ModelManager.CreateObject<GMExtensionFrameworkEntry_Model>( "GMExtensionFrameworkEntry" );
        fw.frameworkName = x.Item1;
        fw.weakReference = x.Item2;
        m_iosThirdPartyFrameworkEntries.Add( fw );
      }
    }
    // The tvOS lists have no older tuple form to convert, so they are only made non-null.
    if( m_tvosSystemFrameworkEntries == null )
    {
      m_tvosSystemFrameworkEntries = new List<GMExtensionFrameworkEntry_Model>();
    }
    if( m_tvosThirdPartyFrameworkEntries == null )
    {
      m_tvosThirdPartyFrameworkEntries = new List<GMExtensionFrameworkEntry_Model>();
    }
    base.FixDeprecatedValues();
  }

  /// <summary>
  /// Clone this model.
  /// </summary>
  public new GMExtension_Model Clone()
  {
    // Hides the base Clone to return the derived type. The cast throws if the base returns an
    // object of another type.
    return (GMExtension_Model)base.Clone();
  }

  /// <summary>
  /// Called when a non-config agnostic property is changed on the model, and we therefore need to handle anything selected accordingly.
  /// </summary>
  public void PropChanged( Object _sender , string _propertyName )
  {
    switch( _propertyName )
    {
    case "options":
      break;
    }
  }

  /// <summary>
  /// Called when the model has been deserialized from a file, to setup any defaults as necessary.
	/// ! note Encoding MVC versions in the folder, could use this to load the latest version from a file.
  /// </summary>
  public override bool OnDeserialize()
  {
    // Both target values are reset to -1 through their setters before the base finishes
    // deserialization. Any loaded value is replaced and, when it differed and the model is not
    // locked or deleted, a change is raised.
    copyToTargets = -1;
    supportedTargets = -1;
  
  	return base.OnDeserialize();
  }
  #endregion

  #region Useful stuff

  /// <summary>
  /// Returns the local save name for a specified option.
  /// </summary>
  /// <param name="_option">The option to fetch the local save name for.</param>
  public string GetOptionsName( GMExtensionOption_Controller _option )
  {
    // Builds game.Extensions.<extension name>.<option name>; for an extension named Ads and an
    // option named Key this gives game.Extensions.Ads.Key.
    return string.Format( "game.Extensions.{0}.{1}" , name , _option.name );
  }

  /// <summary>
  /// Load user options from the user directory
  /// </summary>
  public void LoadUserOptions()
  {
    // outpath is declared outside the try so that the lambda below can capture it once it has been
    // built.
    String outpath = null;
    try
    {
      // Nothing is loaded when there are no options or no options file name.
      if( options == null || options.Count == 0 )
      {
        return;
      }
      if( optionsFile == null )
      {
        return;
      }
      // Make sure any empty value is marked as populated.
      foreach( var option in options )
      {
        // An option with an empty value takes its default_value before the file is read, so
        // options absent from the file still end up populated. Example: an empty value with
        // default_value 10 becomes 10.
        if( option.value.Length == 0 && option.default_value.Length != 0 )
        {
          option.value = option.default_value;
        }
      }
      // Load the user options
      var dirpath = ResourceManager.GetOptionsPath( id , name , (ConfigTree.ActiveConfigName() == "default") ? null : ConfigTree.ActiveConfigName() );
      // The options directory depends on the active config. The default config passes null and any
      // other config passes its name, so each config has its own options file.
      outpath = Path.Combine( dirpath , optionsFile );
      // Expand any macros
      outpath = MacroExpansion.Expand( outpath );

      // Get the file info (only load up if it exists).
      FileAPI.FileSystem.FileExists( outpath , ( _result , _data ) =>
      {
        // FileExists reports through this callback, and wait() blocks until the returned operation
        // completes. A missing file or any other non-OK result leaves the values set above.
        if( (FileError)_result == FileError.OK )
        {
          // The stream is opened on the expanded path and is closed by the using block whether or
          // not reading succeeds.
          using( var inStream = new StreamReader( MacroExpansion.Expand( outpath ) ) )
          {
            // The file is read with DataContractJsonSerializer, while GetUserOptionsSaveRequest
            // writes it with JsonConvert, so GMExtensionOptionOutput has to map to the same JSON
            // names under both.
            DataContractJsonSerializer ser = new DataContractJsonSerializer( typeof( GMExtensionOptionOutput ) , new DataContractJsonSerializerSettings() );
            GMExtensionOptionOutput output = ser.ReadObject( inStream.BaseStream ) as GMExtensionOptionOutput;
            // A file that does not deserialize to a GMExtensionOptionOutput is ignored, and the
            // current values stay.
            if( output == null )
            {
              return;
            }
            var loadedOptions = options;
            foreach( var x in output.entries )
            {
              // Entries are matched to options by name, and the first match wins. Entries with no
              // matching option are ignored, and options the file does not mention keep their
              // current value.
              var option = loadedOptions.FirstOrDefault( _o => _o.name == x.name );
              if( option != null )
              {
                option.value = x.value;
              }
            }
          }
        }
      } , null ).wait();
    }
    catch( Exception e )
    {
      // Any exception caught here is printed together with the extension's name and then
      // swallowed, so Finalise carries on with whatever values were set before the failure.
      NorraVio.PrintException( String.Format( "Failed to load user options for extension '{0}'" , name ) , e );
    }
  }

  /// <summary>
  /// Request user options be saved.
  /// </summary>
  /// <returns>The file path to be written to and the data to write in a tuple.</returns>
  public Tuple<String , String> GetUserOptionsSaveRequest()
  {
    // Without an options file name there is nothing to save, and null is returned instead of a
    // tuple.
    if( optionsFile == null )
    {
      return null;
    }
    // Builds the same macro-expanded path as LoadUserOptions, so saving and loading use one file
    // per extension and config.
    var useroptionspath = Path.Combine( ResourceManager.GetOptionsPath( id , name , (ConfigTree.ActiveConfigName() == "default") ? null : ConfigTree.ActiveConfigName() ) , optionsFile );
    useroptionspath = MacroExpansion.Expand( useroptionspath );
    if( options == null || options.Count == 0 )
    {
      // With no options the path is still returned, paired with null data rather than an empty
      // document.
      return new Tuple<String , String>( useroptionspath , null );
    }
    GMExtensionOptionOutput output = new GMExtensionOptionOutput();
    // The output is labelled with the base model's name, the same name that appears in the options
    // path.
    output.name = name;
    // One entry per option, in list order, keyed by the option's name.
    foreach( var xopt in options )
    {
      var entry = new GMExtensionOptionOutputEntry();
      entry.name = xopt.name;
      // A null value falls back to default_value, but an empty string is written as it is.
      // LoadUserOptions later turns an empty value back into the default when one exists.
      entry.value = ( xopt.value != null ) ? xopt.value : xopt.default_value;
      output.entries.Add( entry );
    }
    // Serialized with Json.NET and passed through FormatJson with true before being returned. This
    // method writes no file; the caller gets the path and the text.
    var optionJson = JsonConvert.SerializeObject( output );
    return new Tuple<String , String>( useroptionspath , SolbeTec.Core.Utils.FileAPI.JsonHelper.FormatJson( optionJson, true ) );
  }
  #endregion

  /// <summary>
	/// The original extension format.
  /// </summary>
  [DataContract]
  internal class OriginalFormat
	{
  	/// <summary>
  	/// iOS system frameworks.
  	/// </summary>
    [DataMember]
    internal List<Tuple<String,bool>> iosSystemFrameworks { get; set; }

  	/// <summary>
  	/// iOS 3rd party frameworks.
  	/// </summary>
    [DataMember]
    internal List<Tuple<String,bool>> iosThirdPartyFrameworks { get; set; }
  }

  #endregion
}
#endregion

}
