namespace SolbeTec.Resources;

/// <summary>The prefab libraries of an exported project: bundled into the package, or left out of it.</summary>
public partial class PackageExporter
{
    /// <summary>Copies every prefab library the project needs (also through other libraries) into pkgDir/prefabs.</summary>
    public void BundleAllPrefabs(GMProject exportProject, string pkgDir)
    {
        foreach (GMProject library in exportProject.PrefabsTransitivelyNeeded())
        {
            string bundled = FileIO.PathCombine(pkgDir, "prefabs", library.PackageIdAndVersionLink);
            if (!FileIO.CheckFolderExists(bundled))
            {
                FileIO.CopyFolder(library.pathToProjectFolder, bundled);
            }
        }
    }

    /// <summary>Deletes the package folder's prefabs folder, so no library is nested in the package.</summary>
    public void RemovingPrefabs(string pkgDir)
    {
        string prefabs = FileIO.PathCombine(pkgDir, "prefabs");
        if (FileIO.CheckFolderExists(prefabs))
        {
            FileIO.DeleteFolder(prefabs);
        }
    }
}
