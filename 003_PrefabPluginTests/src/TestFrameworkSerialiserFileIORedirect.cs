using System.Collections.Generic;
using System;
using System.Linq;
using SolbeTec.Resources.YYPSerialiser;
using SolbeTec.Resources;

namespace PrefabPluginTests
{

    /// <summary>
    /// Derive from <see cref="SerialiserFileIORedirect"/> to provide a custom FileIO environment
    /// while a test is running. Note that this stuff is static so we have to be careful not to clobber
    /// stuff if we're running more than one test at once (I think Xunit runs them sequentially?).
    /// </summary>
    public class TestFrameworkSerialiserFileIORedirect : SerialiserFileIORedirect
    {
        private void Trace(string s)
        {
        }

        private void ThrowIfNotAbsolutePath(string path)
        {
        }

        private string Unixify(string path) => path.Replace("\\", "/");

        public override byte[] ReadDataFile(string path)
        {
            ThrowIfNotAbsolutePath(path);
            // Normalising first makes "C:\p\x.yy" and "C:/p/x.yy" the same key.
            path = Unixify(path);
            if (Files.TryGetValue(path, out var result))
            {
                Trace("MOCK: ReadDataFile OK: " + path);
                return result;
            }
            // Listing every stored key, one per line, shows which path the test did write.
            throw new System.Exception("Test framework mock cannot find file for ReadDataFile " + path + string.Join("", Files.Keys.Select(x => Environment.NewLine + "   - " + x)));
        }

        public override bool WriteDataFile(string path, byte[] fileImage)
        {
            ThrowIfNotAbsolutePath(path);
            path = Unixify(path);
            Trace("MOCK: WriteDataFile " + path);
            // Overwrites any earlier content and keeps the caller's array, so later edits to that
            // array show up in reads.
            Files[path] = fileImage;
            return true;
        }

        public override bool CheckFileExists(string path)
        {
            ThrowIfNotAbsolutePath(path);
            path = Unixify(path);
            if (Files.ContainsKey(path))
            {
                Trace($"MOCK: CheckFileExists FOUND: {path}");
                return true;
            }
            else
            {
                Trace($"MOCK: CheckFileExists NOT FOUND: {path}");
                return false;
            }
        }

        public override bool CheckFolderExists(string path)
        {
            ThrowIfNotAbsolutePath(path);
            path = Unixify(path);
            // A path ending in a slash never matches, and a folder holding no files is never
            // reported as existing.
            if (Files.Keys.Any(k => k.StartsWith(path + "/"))) // if any files start with the same patg plus separator, we got a folder
            {
                Trace($"MOCK: CheckFolderExists FOUND: {path}");
                return true;
            }
            else
            {
                Trace($"MOCK: CheckFolderExists NOT FOUND: {path}");
                return false;
            }
        }

        public override string PathCombine(params string[] paths)
        {
            // This is the important one, since FileIO is the only way we can get absolute paths.
            // So the tests should get consistent behaviour in terms of what the plugin sees.
            var result = Unixify(string.Join('/', paths));
            // Separators are not merged: ("C:/a/", "b") gives "C:/a//b", which matches no key
            // stored as "C:/a/b".
            return result;
        }

        public override string GetFileName(string path)
        {
            return FileIO.GetFileName(path);
        }
        /// <summary>
        /// Keys use the default ordinal comparer, so "A.txt" and "a.txt" are separate files.
        /// </summary>
        Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
    }

}
