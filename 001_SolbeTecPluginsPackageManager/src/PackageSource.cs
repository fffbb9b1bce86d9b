/*
 * Describes one package registry source, with its URL, search path, scopes, optional credentials,
 * install subdirectory and flags. FromJson builds a source through the JsonConstructor and rejects
 * results that lack required text. Instead of throwing, it logs each failure and returns null.
 * IsValid and ValidReleaseStage decide from the current user and the release stage whether a
 * default source may be used.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using SolbeTec.Core.Utils;

namespace SolbeTec.Plugins.PackageManager;

[System.Diagnostics.DebuggerDisplay( "{Name,nq}" )]
public class PackageSource
{
    /// <summary>
    /// Get-only and set only by the constructors, so each source created by code gets a fresh GUID.
    /// </summary>
    public string Id { get; }

    [JsonRequired]
    public string Name { get; set; }
    
    [JsonRequired]
    public string URL { get; set; }

    /// <summary>
    /// FromJson restores the same default when the JSON gives an empty or null search path.
    /// </summary>
    public string URLSearchPath { get; set; } = "-/verdaccio/data/packages";

    public string ReleaseStage { get; set; }

    [JsonRequired]
    public string Scopes { get; set; }
    
    public string Username { get; set; }
    
    public string Password { get; set; }
    
    [JsonRequired]
    public string InstallSubdirectory { get; set; }
    
    public bool IsDefault { get; set; }
    
    public bool ForceAllPackagesVisible { get; set; }
    
    public bool RequiresLicense { get; set; }

    public PackageSource( string name, string url, string scopes, string installSubdirectory )
    {
        Id = Guid.NewGuid().ToString();
        Name = name;
        URL = url;
        Scopes = scopes;
        InstallSubdirectory = installSubdirectory;
    }

    /// <summary>
    /// System.Text.Json binds these parameters to properties by name. A missing urlSearchPath
    /// arrives as null and overrides the property initializer, and a missing or empty id gets a new
    /// GUID on every load.
    /// </summary>
    [JsonConstructor]
    public PackageSource( string id, string name, string url, string urlSearchPath, string scopes, string installSubdirectory )
    {
        Id = string.IsNullOrEmpty( id ) ? Guid.NewGuid().ToString() : id;
        Name = name;
        URL = url;
        URLSearchPath = urlSearchPath;
        Scopes = scopes;
        InstallSubdirectory = installSubdirectory;
    }

    public static PackageSource FromJson( string json )
    {
        try
        {
            var source = JsonSerializer.Deserialize<PackageSource>( json );
            // Deserialize returns null when the JSON is the literal null.
            if( source == null )
            {
                Log.WriteLine( eLog.Error, "Error deserializing PackageSource - returned null value" );
                return null;
            }

            // JsonRequired only checks that the keys are present, so present-but-empty or null
            // strings are caught here. Scopes is not checked and may be empty.
            if ( source.IsMissingRequiredProperties() )
            {
                Log.WriteLine( eLog.Error, "Error deserializing PackageSource - source is missing required properties" );
                return null;
            }

            if ( String.IsNullOrEmpty( source.URLSearchPath ) )
                source.URLSearchPath = "-/verdaccio/data/packages";
            
            return source;
        }
        catch( Exception ex )
        {
            Log.WriteLine( eLog.Error, "Error deserializing PackageSource - " + ex.Message );
            return null;
        }
    }

    public PackageSource Copy()
    {
	    // Makes a shallow copy, and the copy keeps the same Id as the original.
	    return ( PackageSource )MemberwiseClone();
    }

    /// <summary>
    /// Non-default sources are always valid. Example: a default source with ReleaseStage "Beta" is
    /// invalid for a user who is not an internal developer.
    /// </summary>
    public bool IsValid() => !IsDefault || ValidReleaseStage();

    /// <summary>
    /// The comparison is exact and case-sensitive, so a null or "release" stage passes only for
    /// internal developers.
    /// </summary>
    public bool ValidReleaseStage() => IDE.CurrentUser.InternalDeveloper || ReleaseStage == "Release";

    private bool IsMissingRequiredProperties()
    {
        if ( String.IsNullOrEmpty( Name ) )
            return true;
        
        if ( String.IsNullOrEmpty( URL ) )
            return true;

        if ( String.IsNullOrEmpty( InstallSubdirectory ) )
            return true;

        return false;
    }
}
