namespace SolbeTec.Plugins.PackageManagerUI
{
    using System.Collections.Generic;
    using System.Linq;
    using SolbeTec.Core.Utils;
    using SolbeTec.GUI;
    using SolbeTec.GUI.Gadgets;
    using SolbeTec.Plugins.PackageManager;
    using DependencyResolver;

    /// <summary>
    /// Logic for uninstalling packages within the package manager
    /// </summary>
    public static class Uninstalling
    {
        const string RemoveSingleDependencyLocalisation = "PackageMan_ConfirmRemoveSingleDependency";
        const string RemoveFewDependenciesLocalisation = "PackageMan_ConfirmRemoveFewDependencies";
        const string RemoveManyDependenciesLocalisation = "PackageMan_ConfirmRemoveManyDependencies";
        const int FewCountCutoff = 4;

        /// <summary>
        /// Try to uninstall a package from the global queue
        /// </summary>
        /// <param name="source">
        /// Where the package is installed from
        /// </param>
        /// <param name="package">
        /// The package to uninstall
        /// </param>
        /// <param name="removeDependencies">
        /// Whether to remove dependencies that are now orphaned
        /// </param>
        public static void QueueUninstall(PackageSource source, InstalledPackage package, bool removeDependencies = false)
        {
            PackageMan.QueuePackageUninstall(new PackageUninstallRequest(source, package, removeDependencies));
        }

        /// <summary>
        /// Begin uninstallation of a package in the global queue, if there is only one valid
        /// interpretation of the uninstall request. If the uninstall request could be dispatched
        /// in multiple ways, a dialog will be used to determine how to uninstall the package.
        /// </summary>
        /// <param name="source">
        /// Where the package is installed from
        /// </param>
        /// <param name="package">
        /// The package to uninstall
        /// </param>
        public static void QueueUninstallWithDialog(PackageSource source, InstalledPackage package)
        {
            DecideAndUninstall(source, package, (source, package, dependencies) =>
            {
                QueueUninstall(source, package, dependencies);
                // Queuing is reported as success, so with queued dispatch the Always loop never
                // reports a failure.
                return true;
            });
        }

        /// <summary>
        /// Uninstall a package synchronously, showing a dialog if the uninstall option is
        /// ambiguous
        /// </summary>
        /// <param name="source">
        /// Where the package is installed from
        /// </param>
        /// <param name="package">
        /// The metadata of the package to uninstall
        /// </param>
        /// <returns>
        /// Whether the package was uninstalled as chosen by the user. The contents of the dialog
        /// can have multiple paths through it that use uninstall
        /// </returns>
        public static bool UninstallPackageWithDialog(PackageSource source, InstalledPackage package) =>
            DecideAndUninstall(source, package, UninstallPackageNow);

        /// <summary>
        /// Whether to uninstall immediately, or show a dialog if dependency removal options are
        /// ambiguous
        /// </summary>
        /// <param name="source">
        /// The source to uninstall from
        /// </param>
        /// <param name="package">
        /// The package to uninstall
        /// </param>
        /// <param name="dispatch">
        /// The function to use when performing an uninstall
        /// </param>
        /// <returns>
        /// Whether the uninstall succeeded.
        /// </returns>
        private static bool DecideAndUninstall(
            PackageSource source,
            InstalledPackage package,
            UninstallDispatch dispatch)
        {
            if (source is null)
                return false;

            if (package is null)
                return false;

            // When the graph is valid and contains the package, the list starts with the package
            // itself. An empty list therefore means the graph failed or the package was not found.
            var dependenciesThatAreOrphanedIfPackageIsRemoved = FindUninstallablePackages(source, package);
            if (dependenciesThatAreOrphanedIfPackageIsRemoved.Count == 0)
            {
                // Deferred to the main thread, since this may be called from elsewhere.
                WindowManager.DoLaterOnMainThread(() => MessageDialog.ShowError(
                    "PackageMan_UninstallFailure", null, package.DisplayName));
                return false;
            }

            // A package without config, or without this option, defaults to removing dependencies
            // without asking.
            var dependencyRemovalOption = package.GmPackageConfig?.RemoveDependenciesOnUninstall
                ?? DependencyRemovalOption.Always;

            // if there are no dependencies to remove, or dependencies are never removed, uninstall only the package
            if (dependenciesThatAreOrphanedIfPackageIsRemoved.Count == 1 || dependencyRemovalOption == DependencyRemovalOption.Never)
                return dispatch(source, package, false);

            var uninstallAllowed = true;
            switch (dependencyRemovalOption)
            {
                case DependencyRemovalOption.Always:
                    // Dispatches every listed package, the main one included, and keeps going
                    // after a failure. The result is false if any single dispatch failed.
                    foreach (var orphanedPackage in dependenciesThatAreOrphanedIfPackageIsRemoved)
                    {
                        if (!dispatch(source, orphanedPackage, false))
                            uninstallAllowed = false;
                    }

                    break;
                case DependencyRemovalOption.Confirm:
                    // The dialog callbacks do the uninstalls later. True is returned once the
                    // dialog is shown, whatever the user picks.
                    ConfirmDependencyUninstallWithUser(
                        source,
                        dependenciesThatAreOrphanedIfPackageIsRemoved,
                        dispatch);
                    break;
            }

            return uninstallAllowed;
        }

        delegate bool UninstallDispatch(
            PackageSource source,
            InstalledPackage package,
            bool removeDependencies);

        /// <summary>
        /// Ask the user to confirm whether they would like to remove any now orphaned dependencies
        /// </summary>
        /// <param name="source">
        /// The source to uninstall from
        /// </param>
        /// <param name="packagesToUninstall">
        /// The set of packages to uninstall, includes the main package, then dependencies, starting
        /// with the immediate dependencies
        /// </param>
        /// <param name="dispatch">
        /// The function to use when performing an uninstall. Called multiple times.
        /// </param>
        /// <returns>
        /// True if a dialog was shown. With only the main package to uninstall, the result of
        /// that uninstall. False if there is nothing to uninstall.
        /// </returns>
        static bool ConfirmDependencyUninstallWithUser(
            PackageSource source,
            IReadOnlyList<InstalledPackage> packagesToUninstall,
            UninstallDispatch dispatch)
        {
            if (packagesToUninstall.Count == 0)
                return false;

            // 1 dependency will relate to 'dependency is now orphaned, uninstall it?'
            // 2-3 dependencies will relate to 'dependency superceded by dependencies, also uninstall those?'
            // 4+ dependencies will relate to 'dependency superceded by many dependencies, also uninstall those?'

            if (packagesToUninstall.Count == 1)
            {
                return dispatch(
                    source, packagesToUninstall[0],
                    true);
            }

            void RunDialog(string localisation, string[] args)
            {
                MessageDialog.ShowYesNoDialog(
                    localisation,
                    () =>
                    {
                        // Yes removes every listed package with removeDependencies false, because
                        // the list already names each orphaned dependency. No removes only the
                        // main package at index 0.
                        foreach (var package in packagesToUninstall)
                            dispatch(source, package, false);
                    },
                    () => dispatch(
                        source, packagesToUninstall[0],
                        false),
                    "",
                    null,
                    args);
            }

            var dependencyDialogArgCount = packagesToUninstall.Count;
            // Counts include the main package. A list of 2 means one dependency and uses the
            // single text. 3 or 4 means two or three dependencies and uses the few text. 5 or more
            // uses the many text.
            const int dependencyCountCutoff = FewCountCutoff + 1;

            if (dependencyDialogArgCount < dependencyCountCutoff)
            {
                if (dependencyDialogArgCount == 2)
                {
                    var displayArgs = new[]
                    {
                        packagesToUninstall[0].DisplayName,
                        packagesToUninstall[1].DisplayName,
                    };
                    RunDialog(RemoveSingleDependencyLocalisation, displayArgs);
                }
                else
                {
                    var packageCommaSeparated = Formatting.ConcatenatePackageNames(packagesToUninstall.Skip(1).Select(p => p.DisplayName).ToArray());
                    var displayArgs = new[]
                    {
                        packagesToUninstall[0].DisplayName,
                        packageCommaSeparated,
                    };
                    RunDialog(RemoveFewDependenciesLocalisation, displayArgs);
                }
            }
            else
            {
                var displayArgs = new[] { packagesToUninstall[0].DisplayName };
                RunDialog(RemoveManyDependenciesLocalisation, displayArgs);
            }

            return true;
        }

        /// <summary>
        /// Given a source and package, find a list of all installed packages that would be removed if
        /// the package were to be removed.
        /// </summary>
        /// <param name="source">
        /// The source to look for installed packages from
        /// </param>
        /// <param name="package">
        /// The package to remove
        /// </param>
        /// <returns>
        /// A list of installed packages to uninstall if package is uninstalled, starting with package
        /// itself, then its dependencies. If no valid dependency graph can be built or package is not
        /// found in it, returns an empty list.
        /// </returns>
        static IReadOnlyList<InstalledPackage> FindUninstallablePackages(
            PackageSource source,
            PackageInfo package)
        {
            var results = new List<InstalledPackage>();

            var packages = PackageMan.GetCachedPackagesFromSource(source)
                .Packages;
            // Cached packages that are not installed are left out. Only installed entries can be
            // returned.
            var installedPackages = packages
                .Select(pkg => PackageMan.GetInstalledPackage(source, pkg.PackageName))
                .Where(installedPackage => installedPackage != null)
                .ToList();

            var graph = DependencyResolving.TryBuildDependencyGraphFromPackages(packages);
            // The walk below keeps no visited set. Rejecting cyclic graphs is what lets it end.
            if (graph is null || graph.IsCyclic)
            {
                Log.WriteLine(eLog.Error,
                    "Could not create a valid dependency graph from packages installed " +
                    $"in the {source.Name} source");
                return results;
            }

            var nodeToUninstall = graph.FindNode(package.PackageName.ScopedName, package.Version);
            if (nodeToUninstall is null)
            {
                Log.WriteLine(eLog.Error,
                    $"Could not find package {package.DisplayName} in the dependency graph");
                return results;
            }

            var workQueue = new Queue<ConnectedNode>();
            var orderedListOfRemovedNodes = new List<ConnectedNode>();

            // Walk the dependencies breadth-first, starting with the node to uninstall, so that removed
            // dependencies are ordered starting with the immediate dependencies. Use this order in the UI
            // to display the dependencies which will be removed.
            workQueue.Enqueue(nodeToUninstall);
            while (workQueue.Count > 0)
            {
                var currentNode = workQueue.Dequeue();
                orderedListOfRemovedNodes.Add(currentNode);

                foreach (var connectedDependency in currentNode.Dependencies)
                {
                    // Detaches the node being removed from each dependency's list of dependents
                    // while walking.
                    connectedDependency.Dependents.Remove(currentNode);

                    // Only dependencies left with no other installed dependents become orphaned.
                    if (!connectedDependency.Dependents.Any(d => installedPackages.Any(p => p.PackageName.ScopedName == d.Name)))
                        workQueue.Enqueue(connectedDependency);
                }
            }

            foreach (var nodeToMatch in orderedListOfRemovedNodes)
            {
                // Nodes are matched by scoped name and version. Nodes with no installed match are
                // dropped, so the result can be shorter than the walk.
                var matchingInstalledPackage = installedPackages.FirstOrDefault(p =>
                    p.PackageName.ScopedName == nodeToMatch.Name && p.Version == nodeToMatch.Version);
                if (matchingInstalledPackage != null)
                    results.Add(matchingInstalledPackage);
            }

            return results;
        }

        static bool UninstallPackageNow(
            PackageSource source,
            InstalledPackage package,
            bool removeDependencies)
        {

            var status = PackageMan.UninstallPackage(
                source, package, removeDependencies, out var failureReason);

            // A failure without a reason shows no dialog. The caller still receives false.
            if (!status && !string.IsNullOrEmpty(failureReason))
            {
                MessageDialog.ShowError(
                    "PackageMan_UninstallExceptionArg", null,
                    failureReason);
            }

            return status;
        }
    }
}
