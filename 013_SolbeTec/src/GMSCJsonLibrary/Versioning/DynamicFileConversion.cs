using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using GMSCJsonLibrary.Versioning.Converting;

namespace GMSCJsonLibrary.Versioning
{
    /// <summary>How the results of a version change are applied.</summary>
    public enum VersionChangeApplyMode
    {
        /// <summary>A single file converted in its own folder: the folder's changes apply too.</summary>
        InPlace,
        /// <summary>A single file converted to another file: the source folder is left alone.</summary>
        TargetChange,
        /// <summary>A project converted in memory only (read only): nothing is written.</summary>
        ModifyFilesInMemoryOnly,
        /// <summary>A project converted and its files saved.</summary>
        ModifyAndSaveFilesOnDisk,
    }

    /// <summary>A change to a resource's folder (beside its .yy file) that a version step asks for.</summary>
    public abstract class FileSystemChange
    {
        /// <summary>Folder changes apply only where the converted file is written back into its own folder.</summary>
        public bool ShouldInvokeIn(VersionChangeApplyMode _mode) =>
            _mode == VersionChangeApplyMode.InPlace || _mode == VersionChangeApplyMode.ModifyAndSaveFilesOnDisk;

        public abstract void Apply(string _folder);
    }

    /// <summary>Converts one record (a JSON object of a class) from one version of its class to the next or previous.</summary>
    public delegate void VersionStepFunction(JsonObject _record, List<FileSystemChange> _fileSystemChanges);

    public interface IVersionStepFunctionLocator
    {
        /// <summary>The step that takes records of the class from version _from to _to (one apart), or null.</summary>
        VersionStepFunction Find(string _typeName, int _from, int _to);
    }

    /// <summary>The version steps known for each class.</summary>
    public class FileConversionFunctionDictionary : IVersionStepFunctionLocator
    {
        private readonly Dictionary<(string type, int from, int to), VersionStepFunction> mSteps = new();

        public int Count => mSteps.Count;

        public void Add(string _typeName, int _from, int _to, VersionStepFunction _step) => mSteps[(_typeName, _from, _to)] = _step;

        public VersionStepFunction Find(string _typeName, int _from, int _to) =>
            mSteps.TryGetValue((_typeName, _from, _to), out var step) ? step : null;
    }

    public class DynamicVersionConvertResult
    {
        /// <summary>The class records whose version was changed.</summary>
        public int RecordsChanged { get; set; }

        public List<FileSystemChange> FileSystemChanges { get; } = new();
    }

    public static class DynamicFileConversion
    {
        private static readonly JsonDocumentOptions ReadOptions = new() { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };

        /// <summary>
        /// Changes every class record of a .yy/.yyp file image (an object whose first key is "$ClassName") to the
        /// version of its class in _target, one step at a time, through the steps _locator knows. Classes not in
        /// _target are left as they are. Returns the result, whether anything changed, and the new file image
        /// (the tidier's formatting; the image itself when nothing changed).
        /// </summary>
        public static (DynamicVersionConvertResult, bool, byte[]) ConvertFileImageWithVersioningHelper(byte[] _image, string _path,
            TypeVersionList _target, IVersionStepFunctionLocator _locator, VersionChangeApplyMode applyMode = VersionChangeApplyMode.InPlace)
        {
            var result = new DynamicVersionConvertResult();
            JsonNode root;
            try
            {
                root = JsonNode.Parse(_image, documentOptions: ReadOptions);
            }
            catch (JsonException e)
            {
                throw new FormatException($"'{_path}' is not valid JSON: {e.Message}", e);
            }

            Convert(root, _path, _target, _locator, result);
            if (result.RecordsChanged == 0)
                return (result, false, _image);

            byte[] json = Encoding.UTF8.GetBytes(root.ToJsonString());
            return (result, true, GMSCJsonTidier.Format(json, _path, true));
        }

        private static void Convert(JsonNode _node, string _path, TypeVersionList _target, IVersionStepFunctionLocator _locator, DynamicVersionConvertResult _result)
        {
            if (_node is JsonArray array)
            {
                foreach (var item in array.ToList())
                    Convert(item, _path, _target, _locator, _result);
                return;
            }
            if (_node is not JsonObject obj)
                return;

            var tag = obj.FirstOrDefault();
            if (tag.Key != null && tag.Key.StartsWith("$") && tag.Value is JsonValue tagValue && tagValue.TryGetValue(out string version))
            {
                string typeName = tag.Key.Substring(1);
                TypeVersionInfo wanted = _target.Find(typeName);
                if (wanted != null && wanted.Version != version)
                {
                    int from = TypeVersionInfo.VersionNumber(version);
                    int to = wanted.Number;
                    for (int v = from; v != to; v += Math.Sign(to - from))
                    {
                        int next = v + Math.Sign(to - from);
                        VersionStepFunction step = _locator.Find(typeName, v, next)
                            ?? throw new NotSupportedException($"'{_path}': no conversion of {typeName} from version {v} to {next}");
                        step(obj, _result.FileSystemChanges);
                    }
                    obj[tag.Key] = wanted.Version;
                    _result.RecordsChanged++;
                }
            }

            foreach (var property in obj.ToList())
                Convert(property.Value, _path, _target, _locator, _result);
        }
    }
}

namespace GMSCJsonLibrary.Versioning.Converting
{
    /// <summary>A converted file: where it is written, its new image, and the folder changes asked for beside it.</summary>
    public class ConvertedJsonFileInfo
    {
        public string FilePath { get; }

        public byte[] FileImage { get; }

        public string SourceFolder { get; }

        public List<FileSystemChange> FileSystemChanges { get; }

        public ConvertedJsonFileInfo(string _filePath, byte[] _fileImage, string _sourceFolder, List<FileSystemChange> _fileSystemChanges)
        {
            FilePath = _filePath;
            FileImage = _fileImage;
            SourceFolder = _sourceFolder;
            FileSystemChanges = _fileSystemChanges ?? new List<FileSystemChange>();
        }

        public void ApplyFileSystemChanges(VersionChangeApplyMode _mode)
        {
            foreach (var change in FileSystemChanges.Where(_c => _c.ShouldInvokeIn(_mode)))
                change.Apply(SourceFolder);
        }
    }
}
