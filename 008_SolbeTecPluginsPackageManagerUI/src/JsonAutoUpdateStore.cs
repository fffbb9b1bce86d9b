/*
 * Keeps the user's chosen set of (source, package) pairs that should update automatically, stored
 * as JSON at a file path given to the constructor. The set is read from disk only on first use,
 * and each enable, disable or pruning rewrites the whole file. The constructor subscribes to
 * package-source changes so entries whose source id no longer exists are dropped, and `Dispose`
 * unsubscribes. `GetAutomaticPackageUpdates` turns the entries into update requests that accept
 * any version, skipping any whose source cannot be found.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using SolbeTec.Core.Utils;
using SolbeTec.Plugins.PackageManager;

namespace SolbeTec.Plugins.PackageManagerUI;

public class UserSpecifiedPackageUpdateProvider : IAutomaticPackageUpdateProvider, IToggleableAutomaticPackageUpdates, IDisposable
{
	private string AutoUpdateFile { get; }

	private HashSet<UserAutoUpdate>? autoUpdates;
	/// <summary>
	/// A missing or unreadable file yields an empty set that is cached like a loaded one, so the
	/// file is not read again.
	/// </summary>
	private HashSet<UserAutoUpdate> AutoUpdates => autoUpdates ??= LoadAutoUpdatesFromFile(AutoUpdateFile);

	public UserSpecifiedPackageUpdateProvider(string autoUpdateFile)
	{
		AutoUpdateFile = autoUpdateFile;
		// Registers the pruning handler for source updates; `Dispose` removes the same delegate.
		PackageMan.OnPackageSourcesUpdated.DoEveryTime(RemoveDanglingAutoUpdates);
	}


	public IReadOnlyList<PackageToUpdateAutomatically> GetAutomaticPackageUpdates()
	{
		var result = new List<PackageToUpdateAutomatically>();

		foreach (var autoUpdate in AutoUpdates)
		{
			var update = autoUpdate.ToAutomaticPackageUpdate();
			// Null means no current package source has the entry's source id; the entry stays
			// stored but is skipped here.
			if (update is null)
			{
				Log.WriteLine(eLog.Error, $"Error creating automatic package update for {autoUpdate}");
				continue;
			}

			result.Add(update);
		}

		return result;
	}

	public bool AreAutomaticUpdatesEnabled(PackageSource source, PackageName name)
	{
		// A fresh key is built for the lookup, so the match depends on `UserAutoUpdate` equality,
		// not on reference identity.
		var autoUpdate = new UserAutoUpdate(source, name);
		return AutoUpdates.Contains(autoUpdate);
	}


	public void EnableAutomaticUpdates(PackageSource source, PackageName name)
	{
		var autoUpdate = new UserAutoUpdate(source, name);
		// Adding a pair already present leaves the set unchanged, but the file is still rewritten.
		AutoUpdates.Add(autoUpdate);

		SaveAutoUpdatesToFile(AutoUpdateFile, AutoUpdates);
	}

	public void DisableAutomaticUpdates(PackageSource source, PackageName name)
	{
		var autoUpdate = new UserAutoUpdate(source, name);
		AutoUpdates.Remove(autoUpdate);

		SaveAutoUpdatesToFile(AutoUpdateFile, AutoUpdates);
	}


	private static HashSet<UserAutoUpdate> LoadAutoUpdatesFromFile(string path)
	{
		try
		{
			// The `?? new()` covers a file whose JSON is the literal `null`.
			return JsonSerializer.Deserialize<HashSet<UserAutoUpdate>>(File.ReadAllText(path)) ?? new();
		}
		catch (Exception ex)
		{
			Log.WriteLine(eLog.Error, $"Error loading auto updates from {path} - {ex.Message}");
			return new();
		}
	}

	private static void SaveAutoUpdatesToFile(string path, HashSet<UserAutoUpdate> autoUpdates)
	{
		try
		{
			string json = JsonSerializer.Serialize(autoUpdates);
			File.WriteAllText(path, json);
		}
		catch (Exception ex)
		{
			Log.WriteLine(eLog.Error, $"Error saving auto updates to {path} - {ex.Message}");
		}
	}

	private void RemoveDanglingAutoUpdates()
	{
		var packageManSourceIds = PackageMan.PackageSources.Select(p => p.Id).ToHashSet();

		// Example: with sources {A, B}, entries for A, C and B leave A and B, and `removed` is 1.
		int removed = AutoUpdates.RemoveWhere(au => !packageManSourceIds.Contains(au.SourceId));

		// The file is written only when something was pruned.
		if (removed > 0)
		{
			SaveAutoUpdatesToFile(AutoUpdateFile, AutoUpdates);
		}
	}

	public void Dispose()
	{
		PackageMan.OnPackageSourcesUpdated.Remove(RemoveDanglingAutoUpdates);
	}
}

public static class AutomaticPackageUpdateExtensions
{
	public static PackageToUpdateAutomatically? ToAutomaticPackageUpdate(this UserAutoUpdate autoUpdate)
	{
		var source = PackageMan.PackageSources.FirstOrDefault(source => source.Id == autoUpdate.SourceId);
		if (source is null)
		{
			return null;
		}

		var name = PackageName.Parse(autoUpdate.Package);

		// `SemVersionRange.All` lets any version satisfy the automatic update.
		return new PackageToUpdateAutomatically(name, Semver.SemVersionRange.All) { Source = source };
	}
}
