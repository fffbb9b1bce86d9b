using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GMSCJsonLibrary.Versioning;
using GMSCJsonLibrary.Versioning.Converting;

namespace SolbeTec.Resources.YYPSerialiser.Versioning
{
    /// <summary>The files of a project conversion that changed, and how many were looked at.</summary>
    public class DynamicProjectConvertResult
    {
        public List<ConvertedJsonFileInfo> ConvertedFiles { get; } = new();

        public int TotalFilesScanned { get; set; }

        public void ApplyAnyFileSystemChanges(VersionChangeApplyMode _mode)
        {
            foreach (var file in ConvertedFiles)
                file.ApplyFileSystemChanges(_mode);
        }
    }

    /// <summary>Changes the class versions of a VERSIONED project's files (its .yyp and every .yy below its folder,
    /// the local prefab libraries included).</summary>
    public static class DynamicVersionConverter
    {
        /// <summary>
        /// The version steps of this model's classes. Every class of this model is at its first version (its "$Type"
        /// key is ""), so there is no step yet: files already at these versions pass unchanged, others are reported.
        /// </summary>
        public static FileConversionFunctionDictionary FindResourceUpgradeFunctions() => new FileConversionFunctionDictionary();

        public static DynamicProjectConvertResult ConvertProjectFilesAndPrefabLibrariesToVersionGiven(string _pathToYYP,
            SerialiserFilePathProvider _paths, int _threads, TypeVersionList _target, IVersionStepFunctionLocator _versioner,
            VersionChangeApplyMode _applyMode)
        {
            string folder = _paths.Project.Folder;
            var files = new List<string> { _pathToYYP };
            if (Directory.Exists(folder))
                files.AddRange(Directory.EnumerateFiles(folder, "*.yy", SearchOption.AllDirectories).OrderBy(_f => _f, StringComparer.Ordinal));

            var converted = new ConcurrentDictionary<string, ConvertedJsonFileInfo>();
            var errors = new ConcurrentQueue<Exception>();
            Parallel.ForEach(files, new ParallelOptions { MaxDegreeOfParallelism = Math.Max(1, _threads) }, _file =>
            {
                try
                {
                    byte[] image = _paths.FileIO.ReadDataFile(_file) ?? throw new FileNotFoundException("Cannot read " + _file, _file);
                    var (result, changed, newImage) = DynamicFileConversion.ConvertFileImageWithVersioningHelper(image, _file, _target, _versioner, _applyMode);
                    if (changed)
                        converted[_file] = new ConvertedJsonFileInfo(_file, newImage, Path.GetDirectoryName(_file), result.FileSystemChanges);
                }
                catch (Exception e)
                {
                    errors.Enqueue(e);
                }
            });
            if (!errors.IsEmpty)
                throw new YYPSerialiser.ExceptionTypes.YYPSerialiserLoadingAggregateException(
                    $"{errors.Count} file(s) of '{_pathToYYP}' cannot be converted: " + string.Join("; ", errors.Select(_e => _e.Message)), errors.ToList());

            var ret = new DynamicProjectConvertResult { TotalFilesScanned = files.Count };
            ret.ConvertedFiles.AddRange(files.Where(converted.ContainsKey).Select(_f => converted[_f]));
            return ret;
        }
    }
}
