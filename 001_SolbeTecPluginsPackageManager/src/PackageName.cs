/*
 * Parses package names of the form [@scope/]name[@versionOrTag] with a single anchored regex into
 * three string parts, each of which is empty when absent. Parse throws on invalid input and
 * TryParse returns false instead, and both go through TryValidateString. The ScopedName properties
 * rebuild the text form from those parts, and GetHashCode combines the same three values.
 */
using System;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace SolbeTec.Plugins.PackageManager;

// https://learn.microsoft.com/en-us/uwp/schemas/appxpackage/uapmanifestschema/element-identity
// https://github.com/npm/validate-npm-package-name

public record PackageName
{
    public string Scope { get; }

    public string UnscopedName { get; }
    
    // Commonly the version for packages being installed
    // May be empty if no version is set
    public string VersionOrTag { get; }

    // The full name for the package, including its scope
    public string ScopedName => ( String.IsNullOrEmpty( Scope ) ? "" : Scope + '/' ) + UnscopedName;

    // Similar to ScopedName but includes the @VersionOrTag suffix if it is not empty
    public string ScopedNameWithVersionOrTag => ScopedName + ( String.IsNullOrEmpty( VersionOrTag ) ? "" : "@" + VersionOrTag );

    /// <summary>
    /// Protected, so outside code obtains instances only through Parse or TryParse.
    /// </summary>
    protected PackageName( string scope, string name, string versionOrTag )
    {
        Scope = scope;
        UnscopedName = name;
        VersionOrTag = versionOrTag;
    }

    public static PackageName Parse( string value )
    {
        if ( TryValidateString( value, out string scope, out string name, out string versionOrTag ) )
            return new PackageName( scope, name, versionOrTag );

        // Throws a plain Exception that quotes the rejected input.
        throw new Exception( "Invalid package name: '" + value + '\'' );
    }

    public static bool TryParse( string value, out PackageName packageName )
    {
        packageName = null;
        if ( !TryValidateString( value, out string scope, out string name, out string versionOrTag ) )
            return false;
        
        packageName = new PackageName( scope, name, versionOrTag );
        return true;
    }

    protected static bool TryValidateString( string value, out string scope, out string name, out string versionOrTag )
    {
        scope = "";
        name = "";
        versionOrTag = "";

        // { "@scope/package-name@version", "scope", "package-name", "version" }
        var regex = new Regex( @"^(?:(@(?:[a-zA-Z0-9-~]|\{\$[A-Z_]+\})(?:[a-zA-Z0-9-._~]|\{\$[A-Z_]+\})*)\/)?((?:[a-zA-Z0-9-~]|\{\$[A-Z_]+\})(?:[a-zA-Z0-9-._~]|\{\$[A-Z_]+\})*)(?:@((?:[a-zA-Z0-9]|\.|\-|\^|\~|\||\*| |<|>|=|\{\$[A-Z_]+\})+)?)?$" );
        // A null value makes Regex.Matches throw ArgumentNullException. A trailing "@" with no
        // version still matches and leaves versionOrTag empty.
        var matches = regex.Matches( value );
        // The ^...$ anchors allow at most one match, and the pattern always reports four groups
        // (the whole match plus three captures), so this effectively tests whether the input
        // matched; optional groups that did not take part yield "".
        if ( matches.Count == 1 && matches[0].Groups.Count == 4 )
        {
            scope = matches[0].Groups[1].Value;
            name = matches[0].Groups[2].Value;
            versionOrTag = matches[0].Groups[3].Value;
            return true;
        }

        return false;
    }
    
    public override int GetHashCode()
    {
	    // The hash uses the same three parts that the record's generated equality compares, so
	    // names that are equal also hash alike.
	    return HashCode.Combine( Scope, UnscopedName, VersionOrTag );
    }
}
