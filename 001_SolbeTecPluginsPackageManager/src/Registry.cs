/*
 * Describes a package registry by its address and search path, plus a flag saying whether it needs
 * a license. Equality and hashing compare Url and UrlSearchPath while ignoring letter case.
 * RequiresLicense is left out of both, so two registries that differ only in that flag or in
 * casing count as the same.
 */
using System;
using System.Diagnostics;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using Semver;

namespace SolbeTec.Plugins.PackageManager;

[DebuggerDisplay("{" + nameof(Url) + ",nq}")]
public class Registry
{
	public string Url { get; }
	public string UrlSearchPath { get; }
    public bool RequiresLicense { get; } = false;
	
	public Registry(string url, string urlSearchPath, bool requiresLicense = false)
	{
		Url = url;
		UrlSearchPath = urlSearchPath;
        RequiresLicense = requiresLicense;
	}

	// Implement Equals and GetHashCode so we never have a duplicate registry in our list
	public override int GetHashCode() => HashCode.Combine(StringComparer.OrdinalIgnoreCase.GetHashCode(Url), 
		StringComparer.OrdinalIgnoreCase.GetHashCode(UrlSearchPath));

	public override bool Equals(object obj)
	{
		if (obj is null)
		{
			return false;
		}

		if (ReferenceEquals(this, obj))
		{
			return true;
		}

		// An exact type match is required, so an instance of a derived type never equals a plain
		// Registry with the same fields.
		return obj.GetType() == this.GetType() && Equals((Registry)obj);
	}

	private bool Equals(Registry other)
	{
		return string.Equals(Url, other.Url, StringComparison.OrdinalIgnoreCase)
		       && string.Equals(UrlSearchPath, other.UrlSearchPath, StringComparison.OrdinalIgnoreCase);
	}
}
