/*
 * Writes bundle metadata to disk as indented JSON and reads it back, returning typed errors
 * instead of throwing. Writing reports success as a bool and logs failures, while reading returns
 * a Result that holds either the metadata or one of the nested FileSerializationError types. A
 * read runs in a fixed order: path check, file read, JSON parse, null check, required-field rules,
 * then signature verification. The signature check runs on the raw file text rather than on the
 * parsed object, so each step below depends on the earlier ones having passed.
 */
using System.Text.Json;
using CorePlugins.Serialization.JsonFormat;
using System;
using System.IO;
using System.Linq;
using CorePlugins.ErrorHandling;
using CorePlugins.Signing;

namespace CorePlugins.Serialization;

public static class MetadataSerializer
{
    /// <summary>
    /// One options instance is shared by writing and reading, so indentation and any naming rules
    /// stay identical in both directions.
    /// </summary>
    private static JsonSerializerOptions DefaultSerializerOptions { get; } = new()
    {
        WriteIndented = true,
    };
    
    /// <summary>
    /// Returns false without logging for an empty path, illegal path characters or an empty JSON
    /// result, and logs only when serializing or the file write throws.
    /// </summary>
    public static bool TrySerializeToFile(GmBundleMetadata metadata, string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return false;
        }

        if (path.Any(c => Path.GetInvalidPathChars().Contains(c)))
        {
            return false;
        }
        
        // Built once so both catch blocks log the same prefix, for example "Error serializing 'X'
        // metadata to file 'a/b.json' - " followed by the exception message.
        string error = $"Error serializing '{metadata.Name}' metadata to file '{path}' - ";
        
        string? serialized;
        try
        {
            serialized = JsonSerializer.Serialize(metadata, DefaultSerializerOptions);
        }
        catch (global::System.Exception ex)
        {
            Log.WriteLine( ILog.eLog.PluginDev, error + ex.Message);
            return false;
        }

        if (string.IsNullOrEmpty(serialized))
        {
            return false;
        }

        try
        {
            // A bare file name such as "meta.json" has an empty directory part, so nothing is
            // created and the file lands in the current directory.
            string? dirPath = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dirPath) && !Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }
            // Any existing file at the path is overwritten.
            File.WriteAllText(path, serialized);
        }
        catch (global::System.Exception ex)
        {
            Log.WriteLine( ILog.eLog.PluginDev, error + ex.Message);
            return false;
        }

        return true;
    }

    /// <summary>
    /// When mustBeSigned is false, both the signature and verify-key rules and the signature
    /// verification are skipped, so unsigned bundles load as long as they have a name and at least
    /// one plugin.
    /// </summary>
    public static Result<GmBundleMetadata> TryDeserializeFromFile(string path, bool mustBeSigned = true)
    {
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
        {
            return (Error)new InvalidPathError(path);
        }

        string serialized;
        try
        {
            using StreamReader r = new StreamReader(path);
            serialized = r.ReadToEnd();
        }
        catch (global::System.Exception ex)
        {
            return (Error)new SerializationError(path, ex);
        }

        GmBundleMetadata? metadata;
        try
        {
            metadata = JsonSerializer.Deserialize<GmBundleMetadata>(serialized, DefaultSerializerOptions);
        }
        catch (global::System.Exception ex)
        {
            return (Error)new SerializationError(path, ex);
        }

        if (metadata == null)
        {
            return (Error)new NullMetadataError(path);
        }

        // When mustBeSigned is true, these rules guarantee that Signature and Verify are
        // non-empty, and the null-forgiving operators on the next check rely on that.
        FileSerializationError? validationErrors = ValidateMetadata(metadata, path, mustBeSigned);
        if (validationErrors is not null)
        {
            return (Error)validationErrors;
        }
        
        // The check hashes values pulled from the file text, so changes to indentation or
        // whitespace leave the result unchanged, but changing any value or reordering properties
        // does not.
        if (mustBeSigned && !MetadataValidation.ValidatePluginMetadata(serialized, metadata.Signature!, metadata.Verify!))
        {
             return (Error)new InvalidMetadataError(path, metadata, "Bundle has a bad signature");
        }

        return metadata;
    }

    

    /// <summary>
    /// Returns only the first rule that fails, checked in order: name, plugins, signature, verify.
    /// Returns null when all rules pass.
    /// </summary>
    private static FileSerializationError? ValidateMetadata(GmBundleMetadata bundle, string path, bool mustBeSigned)
    {
        if (string.IsNullOrEmpty(bundle.Name))
        {
            return new InvalidMetadataError(path, bundle, "Name is required");
        }

        if (bundle.Plugins.Count == 0)
        {
            return new InvalidMetadataError(path, bundle, "At least one plugin is required");
        }

        if (mustBeSigned && string.IsNullOrEmpty(bundle.Signature))
        {
            return new InvalidMetadataError(path, bundle, "Bundle is missing a signature");
        }
        if (mustBeSigned && string.IsNullOrEmpty(bundle.Verify))
        {
            return new InvalidMetadataError(path, bundle, "Bundle is missing it's verify key");
        }

        return null;
    }

    /// <summary>
    /// Shared base for the read errors, so callers can get the offending path whichever step
    /// failed.
    /// </summary>
    public abstract class FileSerializationError : global::CorePlugins.ErrorHandling.Error
    {
        public string Path { get; }
    
        protected FileSerializationError(string path, string message)
            : base(message)
        {
            Path = path;
        }
    }
    public class InvalidPathError : FileSerializationError
    {
        private const string ErrorTemplate = "Could not find metadata at path '{0}'";
    
        public InvalidPathError(string path)
            : base(path, string.Format(ErrorTemplate, path))
        {
        }
    }
    public class SerializationError : FileSerializationError
    {
        private const string ErrorTemplate =
            "Could not deserialize metadata from file '{0}' - {1}";
    
        /// <summary>
        /// The original exception is kept so callers can inspect more than the message text held in
        /// the formatted error.
        /// </summary>
        public Exception Exception { get; }
    
        public SerializationError(string path, Exception exception) :
            base(path, string.Format(ErrorTemplate, path, exception.Message))
        {
            Exception = exception;
        }
    }
    public class NullMetadataError : FileSerializationError
    {
        private const string ErrorTemplate = "Bundle metadata loaded from file {0} was null";
    
        public NullMetadataError(string path)
            : base(path, string.Format(ErrorTemplate, path))
        {
        }
    }
    public class InvalidMetadataError : FileSerializationError
    {
        private const string ErrorTemplate = "Bundle metadata loaded from file '{0}' was invalid - {1}";
    
        public GmBundleMetadata Metadata { get; }
        public string Reason { get; }
    
        public InvalidMetadataError(string path, GmBundleMetadata metadata, string reason)  
            : base(path, string.Format(ErrorTemplate, path, reason))
        {
            Metadata = metadata;
            Reason = reason;
        }
    }
}
