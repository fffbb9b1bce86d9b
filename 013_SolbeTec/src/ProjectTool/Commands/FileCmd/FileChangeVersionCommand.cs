/*
 * Changes the format version of a single project or resource file. Execute first sets up the
 * default file and message I/O, resource discovery and licence modules, then calls InternalExec
 * with the resources-list path from CommandGlobals. InternalExec checks its inputs, reads the
 * source bytes and the version list, and converts the bytes with the upgrade functions it finds.
 * It writes the result to the destination, then applies the resource-folder changes the conversion
 * requested. Those changes are applied to the source file's folder only when source and
 * destination are the same file; otherwise a warning reports how many were skipped.
 */
using GMSCJsonLibrary.Versioning;
using GMSCJsonLibrary.Versioning.Converting;
using GMTool.Commands;

using Console = System.Console;

namespace ProjectTool.Commands.FileCmd;

// Change the version of an individual YY or YYP file, in a VERSIONED file format (0 and above).

internal class FileChangeVersionCommand : ICommand
{
    private static readonly Dictionary<string, CommandArg> mArgs = new(StringComparer.OrdinalIgnoreCase)
    {
        { "SOURCE", CommandArg.Mandatory("Path to source YY or YYP file") },
        { "DESTINATION", CommandArg.Optional("Path to save updated file, or omit to save back over source file") },
    };

    public string Description => "Change the version of an individual VERSIONED-format YY or YYP file";

    public bool Parse(string[] _params) => false;

    public Dictionary<string, ICommand> Commands => null;

    public Dictionary<string, CommandArg> Args => mArgs;
    
    public Task<bool> Execute()
    {
        // These global setups happen here rather than inside InternalExec, which relies on FileIO
        // for every read and write.
        SolbeTec.Resources.FileIO.SetDefaultFileFunctions();
        SolbeTec.Resources.MessageIO.SetDefaultMessageFunctions();
        SolbeTec.Resources.ResourceInfo.FindAllResources();
        SolbeTec.Resources.GMProject.LicenseModules = new SolbeTec.Resources.AllOptionsList();

        string source = mArgs["SOURCE"].Value;
        string destination = mArgs["DESTINATION"].Value;
        // The versions list path comes from CommandGlobals and not from an argument of this
        // command.
        string resourcesListPath = CommandGlobals.ResourcesListJson;

        return Task.FromResult(InternalExec(source, destination, resourcesListPath));
    }

    /// <summary>
    /// The return value is false on any failed check, read or exception, and true only after the
    /// file is written and the folder changes have been applied.
    /// </summary>
    public static bool InternalExec(string source, string destination, string resourcesListJsonPath)
    {
        // First some argument checking:
        if (string.IsNullOrWhiteSpace(source))
        {
            Console.WriteLine("Could not create project!");
            return false;
        }

        // Omitting DESTINATION means converting in place, which later makes SameFile true and
        // selects InPlace mode.
        if (string.IsNullOrWhiteSpace(destination))
        {
            destination = source;
        }

        // The versions list is required before the source is even read, because conversion cannot
        // proceed without it.
        if (!SolbeTec.Resources.FileIO.CheckFileExists(resourcesListJsonPath))
        {
            Console.WriteLine("RESOURCETYPESPATH file path missing.");
            return false;
        }

        Console.WriteLine($"Converting individual file '{source}', saving to '{destination}'.");

        // Read the file:
        byte[] sourceBuffer = SolbeTec.Resources.FileIO.ReadDataFile(source);
        // A null buffer is how a failed read shows up here.
        bool gotSource = sourceBuffer != null;

        if (!gotSource)
        {
            Console.WriteLine("Failed to open source file '" + source + "'.");
            return false;
        }

        // Next load the versions list JSON:
        TypeVersionList resourceVersions;

        // Any exception while reading or parsing the versions list ends the command with false and
        // prints the exception message.
        try
        {
            if (!GMTool.GMTool.Quiet)
            {
                Console.WriteLine("Harvesting resource versions from: " + resourcesListJsonPath);
            }
            byte[] sourceResourcesBuffer = SolbeTec.Resources.FileIO.ReadDataFile(resourcesListJsonPath);

            if (sourceResourcesBuffer == null)
            {
                Console.WriteLine("Failed to open RESOURCETYPESPATH file '" + resourcesListJsonPath + "'.");
                return false;
            }

            resourceVersions = TypeVersionList.LoadFromFileImage(sourceResourcesBuffer, resourcesListJsonPath);
        }
        catch (Exception ex)
        {
            Console.WriteLine("Failed to harvest resource classes and versions from " + resourcesListJsonPath);
            Console.WriteLine(ex.Message);
            return false;
        }

        // Now, find the version change conversion functions for both YY and YYP

        try
        {
            GMSCJsonLibrary.Versioning.FileConversionFunctionDictionary functionLocator = SolbeTec.Resources.YYPSerialiser.Versioning.DynamicVersionConverter.FindResourceUpgradeFunctions();

            // The mode depends on a full-path comparison, so "a/b.yy" and "./a/B.yy" count as the
            // same file.
            VersionChangeApplyMode applyMode =
                SameFile(source, destination)
                ? VersionChangeApplyMode.InPlace       // converting a file in its own folder: fix up that folder too
                : VersionChangeApplyMode.TargetChange; // converting to another file: leave the source folder alone

            // The result is a tuple: Item1 holds the conversion result with its folder changes,
            // and Item3 holds the bytes to save. Item2 is not used here.
            var saveResult = DynamicFileConversion.ConvertFileImageWithVersioningHelper(sourceBuffer, source, resourceVersions, functionLocator, applyMode: applyMode);

            DynamicVersionConvertResult convertResult = saveResult.Item1;
            byte[] saveBuffer = saveResult.Item3;

            if (!GMTool.GMTool.Quiet)
            {
                Console.WriteLine("Saving converted individual file to '" + destination + "'.");
            }
            // The file is written before the folder changes are applied. If applying them throws,
            // the written file remains but the command returns false.
            SolbeTec.Resources.FileIO.WriteDataFile(destination, saveBuffer);

            // Now, we need to do the file system changes from the output (indicates
            //  resource folder changes applied by the version change converter).

            ConvertedJsonFileInfo convertedFile =
                new(destination, saveBuffer, SolbeTec.Resources.FileIO.FolderName(source), convertResult.FileSystemChanges);

            // The changes are tied to the source file's folder, not the destination's, which is
            // why TargetChange mode holds some of them back.
            convertedFile.ApplyFileSystemChanges(applyMode);
            ReportAnySkippedFileSystemChanges(convertedFile, applyMode, source);
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Paths are resolved to full form and compared ignoring case. Any exception from GetFullPath,
    /// such as one caused by an invalid path, yields false, which selects TargetChange mode.
    /// </summary>
    private static bool SameFile(string source, string destination)
    {
        try
        {
            return string.Compare(
                System.IO.Path.GetFullPath(source),
                System.IO.Path.GetFullPath(destination),
                StringComparison.OrdinalIgnoreCase) == 0;
        }
        catch (Exception)
        {
            return false;
        }
    }

    private static void ReportAnySkippedFileSystemChanges(ConvertedJsonFileInfo convertedFile, VersionChangeApplyMode applyMode, string source)
    {
        // This counts the requested changes that ShouldInvokeIn rejected for the chosen mode. If
        // none were rejected, nothing is printed.
        int skipped = convertedFile.FileSystemChanges.Count(change => !change.ShouldInvokeIn(applyMode));

        if (skipped == 0)
        {
            return;
        }

        Console.WriteLine($"WARNING: {skipped} resource folder change(s) requested by the version-change functions were NOT applied to '{SolbeTec.Resources.FileIO.FolderName(source)}'.");
        Console.WriteLine($"         The converted JSON was written to a different file ('{convertedFile.FilePath}'), so changing the source resource folder would leave it inconsistent with the YY file still sitting in it.");
        Console.WriteLine("         If you are converting a file in place, omit DESTINATION (or set it equal to SOURCE) and these changes will be applied.");
    }
}
