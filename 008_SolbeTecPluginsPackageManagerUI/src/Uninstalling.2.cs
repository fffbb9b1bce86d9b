/*
 * Removes an installed package from a source, together with the dependencies that no other
 * installed package still needs. FindUninstallablePackages builds a dependency graph of the
 * source's installed packages and walks outward from the package. UninstallPackageWithDialog then
 * follows the package's RemoveDependenciesOnUninstall setting: No, or a single result, removes
 * only the package; Yes removes every package found; Ask passes the list to a yes/no dialog. Each
 * removal goes through UninstallPackage, which shows an error dialog when PackageMan reports a
 * failure reason.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Plugins.PackageManager;
using DependencyResolver;

namespace SolbeTec.Plugins.PackageManagerUI;

public static class Uninstalling
{
    private const string RemoveSingleDependencyLocalisation = "PackageMan_ConfirmRemoveSingleDependency";
    private const string RemoveFewDependenciesLocalisation = "PackageMan_ConfirmRemoveFewDependencies";
    private const string RemoveManyDependenciesLocalisation = "PackageMan_ConfirmRemoveManyDependencies";
    /// <summary>
    /// Up to this many packages, the dependency names are listed in the prompt; above it, only the
    /// package being removed is named.
    /// </summary>
    private const int FewCountCutoff = 4;
    
    /// <summary>
    /// Returns PackageMan's result. An error dialog appears only when the failure comes with a
    /// non-empty reason, so a failure without one just returns false.
    /// </summary>
    public static bool UninstallPackage(PackageSource source, InstalledPackage package, bool removeDependencies)
    {
        bool success = PackageMan.UninstallPackage(source, package, removeDependencies, out string failureReason);
        if (!success && !string.IsNullOrEmpty(failureReason))
        {
            MessageDialog.ShowError("PackageMan_UninstallExceptionArg", null, failureReason);
        }

        return success;
    }

    public static bool UninstallPackageWithDialog(PackageSource source, InstalledPackage package)
    {
        if (source == null)
        {
            return false;
        }

        if (package == null)
        {
            return false;
        }

        // The list is empty when the graph can't be built, when the package isn't in it, or when
        // another installed package still depends on it. Otherwise the package itself comes first.
        IReadOnlyList<InstalledPackage> uninstallablePackages = FindUninstallablePackages(source, package);
        if (uninstallablePackages.Count == 0)
        {
            WindowManager.DoLaterOnMainThread(delegate()
            {
                MessageDialog.ShowError("PackageMan_UninstallFailure", null, package.DisplayName);
            });

            return false;
        }
        
        // A missing config counts as Yes. A count of 1 means no dependency would be left unused,
        // so only the package is removed.
        DependencyRemovalOption shouldRemoveDependencies = package.GmPackageConfig?.RemoveDependenciesOnUninstall ?? DependencyRemovalOption.Yes;
        if (uninstallablePackages.Count == 1 || shouldRemoveDependencies == DependencyRemovalOption.No)
        {
            return UninstallPackage(source, package, false);
        }

        bool success = true;
        DependencyRemovalOption removeDependenciesOption = package.GmPackageConfig?.RemoveDependenciesOnUninstall ?? DependencyRemovalOption.Yes;
        switch (removeDependenciesOption)
        {
            // Removes packages in list order, starting with the package itself, and keeps going
            // after a failure; any failure makes the result false.
            case DependencyRemovalOption.Yes:
                foreach (InstalledPackage installedPackage in uninstallablePackages)
                {
                    if (!UninstallPackage(source, installedPackage, false))
                    {
                        success = false;
                    }
                }

                break;
            // The removal happens later, in the dialog callbacks, so the value returned here stays
            // true.
            case DependencyRemovalOption.Ask:
                ConfirmDependencyUninstallWithUser(source, uninstallablePackages);
                break;
        }

        return success;
    }

    private static bool ConfirmDependencyUninstallWithUser(PackageSource source, IReadOnlyList<InstalledPackage> packagesToUninstall)
    {
        if (packagesToUninstall.Count == 0)
        {
            return false;
        }
        
        if (packagesToUninstall.Count == 1)
        {
            return UninstallPackage(source, packagesToUninstall[0], true);
        }

        string[] args;
        int count = packagesToUninstall.Count;
        // Two packages use the single-dependency message with both names. Three or four pass the
        // first name plus the rest joined by Formatting.ConcatenatePackageNames. Five or more pass
        // only the first name.
        if (count <= FewCountCutoff)
        {
            if (count == 2)
            {
                // special case, to keep string simple
                args = new[] { packagesToUninstall[0].DisplayName, packagesToUninstall[1].DisplayName };
                ShowPromptDialog(RemoveSingleDependencyLocalisation, args);
            }
            else
            {
                // one uncommon package and N common/few packages
                args = new[]
                {
                    packagesToUninstall[0].DisplayName,
                    Formatting.ConcatenatePackageNames(packagesToUninstall.Skip(1).Select(p => p.DisplayName)
                        .ToArray())
                };
                ShowPromptDialog(RemoveFewDependenciesLocalisation, args);
            }
        }
        else
        {
            // one uncommon package and N many dependencies
            args = new[]
            {
                packagesToUninstall[0].DisplayName,
            };
            ShowPromptDialog(RemoveManyDependenciesLocalisation, args);
        }

        return true;

        // Yes removes every listed package in order, while No removes only the first, which is the
        // package the user asked to uninstall. Individual results are not reported back.
        void ShowPromptDialog(string localisation, string[] args)
        {
            MessageDialog.ShowYesNoDialog(localisation, delegate
            {
                foreach (InstalledPackage installedPackage in packagesToUninstall)
                {
                    UninstallPackage(source, installedPackage, false);
                }
            }, delegate
            {
                UninstallPackage(source, packagesToUninstall[0], false);
            }, "", null, args);
        }
    }

    /// <summary>
    /// The walk edits the Dependents lists of the graph built during this call.
    /// </summary>
    private static IReadOnlyList<InstalledPackage> FindUninstallablePackages(PackageSource source, PackageInfo package)
    {
        List<InstalledPackage> packagesToUninstall = new();
        
        // Every package in the source's cached listing is looked up as installed, and those not
        // installed are dropped.
        List<InstalledPackage> installedPackages = PackageMan.GetCachedPackagesFromSource(source)
            .Packages
            .Select(pkg => PackageMan.GetInstalledPackage(source, pkg.PackageName))
            .Where(installedPackage => installedPackage != null)
            .ToList();
        DependencyGraph graph = DependencyResolving.TryBuildDependencyGraphFromPackages(installedPackages);
        if (graph == null || graph.IsCyclic)
        {
            Log.WriteLine(eLog.eLog_Error, "Could not create a valid dependency graph from packages installed in the " + source.Name + " source");
            return packagesToUninstall;
        }

        ConnectedNode rootNode = graph.FindNode(package.PackageName.ScopedName, package.Version);
        if (rootNode == null)
        {
            Log.WriteLine(eLog.eLog_Error, "Could not find package " + package.DisplayName + " in the dependency graph");
            return packagesToUninstall;
        }

        // perform a BFS over nodes
        // we expect cyclic dependencies to be handled, so shouldn't need any special consideration there
        Queue<ConnectedNode> queue = new();
        List<ConnectedNode> removedNodes = new();
        
        queue.Enqueue(rootNode);
        // A node is removed once it has no dependents left. Its dependencies then drop it from
        // their dependents and are queued, and a node queued twice is removed only once. Example:
        // A uses B and C, and D also uses C. Removing A frees B, but C keeps D as a dependent,
        // giving [A, B]. If the root itself still has dependents, nothing is removed.
        while (queue.Count > 0)
        {
            ConnectedNode currentNode = queue.Dequeue();
            // if we are the last dependent of our node, all dependents will now be removed, so can uninstall this node
            if (currentNode.Dependents.Count <= 0 && !removedNodes.Contains(currentNode))
            {
                removedNodes.Add(currentNode);
                // remove links to nodes we use, and add to the queue
                foreach (ConnectedNode node in currentNode.Dependencies)
                {
                    node.Dependents.Remove(currentNode);
                    queue.Enqueue(node);
                }
            }
        }
        
        // generate list of packages to uninstall
        foreach (var nodeToUninstall in removedNodes)
        {
            InstalledPackage packageToUninstall = installedPackages.FirstOrDefault(p =>
                p.PackageName.ScopedName == nodeToUninstall.Name && p.Version == nodeToUninstall.Version);
            if (packageToUninstall != null)
            {
                packagesToUninstall.Add(packageToUninstall);
            }
        }

        return packagesToUninstall;
    }
}
