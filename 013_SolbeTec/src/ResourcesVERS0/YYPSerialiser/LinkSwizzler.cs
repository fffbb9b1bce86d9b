using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using SolbeTec.Resources.Prefabs;

namespace SolbeTec.Resources.YYPSerialiser.LinkSwizzle
{
    /// <summary>
    /// The links held in a project's files (the .yyp and every resource .yy it lists), read and rewritten as JSON
    /// so that links which no longer resolve can be seen and changed too. A link is a record with a "name" and a
    /// "path"; links into prefab libraries have a path of the form "@package-version/rel/path.yy".
    /// </summary>
    public sealed class ProjectLinkFiles
    {
        public string PathToYYP { get; }
        public string ProjectFolder { get; }
        public readonly List<(string file, JToken json)> Files = new List<(string, JToken)>();

        private ProjectLinkFiles(string _yyp)
        {
            PathToYYP = _yyp;
            ProjectFolder = FileIO.FolderName(_yyp);
        }

        /// <summary>Reads the .yyp and the files of the resources it lists; a listed file that is missing is skipped.</summary>
        public static ProjectLinkFiles Read(string _yyp)
        {
            if (string.IsNullOrWhiteSpace(_yyp) || !FileIO.CheckFileExists(_yyp))
                throw new FileNotFoundException("Project file not found: " + _yyp, _yyp);
            var files = new ProjectLinkFiles(_yyp);
            JToken yyp = Parse(_yyp);
            files.Files.Add((_yyp, yyp));
            foreach (var res in (yyp["resources"] as JArray) ?? new JArray())
            {
                string rel = (string)res["id"]?["path"];
                if (string.IsNullOrWhiteSpace(rel) || PrefabLink.IsPrefabPath(rel)) continue;
                string file = FileIO.PathCombine(files.ProjectFolder, rel);
                if (FileIO.CheckFileExists(file))
                    files.Files.Add((file, Parse(file)));
            }
            return files;
        }

        private static JToken Parse(string _file)
        {
            try { return JToken.Parse(FileIO.ReadTextFile(_file)); }
            catch (Exception e) { throw new InvalidDataException($"Cannot read '{_file}': {e.Message}", e); }
        }

        /// <summary>Every link record of every file, with the file holding it.</summary>
        public IEnumerable<(string file, JObject link)> Links()
        {
            foreach (var (file, json) in Files)
                foreach (var obj in (json as JContainer)?.DescendantsAndSelf().OfType<JObject>() ?? Enumerable.Empty<JObject>())
                    if (obj["name"]?.Type == JTokenType.String && obj["path"]?.Type == JTokenType.String && obj.Properties().All(_p => _p.Name is "name" or "path" or "link"))
                        yield return (file, obj);
        }

        /// <summary>Writes back the files, in the model's JSON layout.</summary>
        public void Write(IEnumerable<string> _files)
        {
            foreach (var file in _files.Distinct())
            {
                JToken json = Files.First(_f => _f.file == file).json;
                var sw = new StringWriter(new StringBuilder(256), CultureInfo.InvariantCulture);
                using (var jtw = new GMFormattedJsonTextWriter(sw) { Formatting = Newtonsoft.Json.Formatting.Indented })
                    json.WriteTo(jtw);
                if (!FileIO.WriteTextFile(file, sw.ToString()))
                    throw new IOException("Cannot write " + file);
            }
        }
    }

    /// <summary>
    /// LINKS GET and LINKS APPLY: a links file lists each distinct link of a game once, as
    /// "name path => name path"; the user edits the right-hand side and applying it points every such link there.
    /// </summary>
    public static class LinkSwizzler
    {
        public const string Arrow = " => ";

        /// <summary>Writes the links file of the game at _yyp to _output: the prefab links only, or every link when _prefabLinksOnly is false.</summary>
        public static void MakeSwizzleFileForGame(string _yyp, string _output, Action<string> _log, bool _prefabLinksOnly)
        {
            var files = ProjectLinkFiles.Read(_yyp);
            var counts = files.Links()
                .Select(_l => ((string)_l.link["name"], (string)_l.link["path"]))
                .Where(_l => !_prefabLinksOnly || PrefabLink.IsPrefabPath(_l.Item2))
                .GroupBy(_l => _l)
                .OrderBy(_g => _g.Key.Item2, StringComparer.Ordinal).ThenBy(_g => _g.Key.Item1, StringComparer.Ordinal)
                .ToList();

            var sb = new StringBuilder();
            sb.Append("# Links of ").Append(FileIO.GetFileName(_yyp)).Append(": edit the right-hand side of a line to point that link elsewhere, then LINKS APPLY.\n");
            foreach (var g in counts)
            {
                string link = g.Key.Item1 + " " + g.Key.Item2;
                sb.Append(link).Append(Arrow).Append(link).Append("   # ").Append(g.Count()).Append(g.Count() == 1 ? " use\n" : " uses\n");
            }
            if (!FileIO.WriteTextFile(_output, sb.ToString()))
                throw new IOException("Cannot write links file " + _output);
            _log?.Invoke($"Wrote {counts.Count} links to {_output}");
        }

        /// <summary>Applies the links file _linksFile to the game at _yyp; lines whose two sides are the same change nothing.</summary>
        public static int Swizzle(string _yyp, string _linksFile, Action<string> _log)
        {
            if (!FileIO.CheckFileExists(_linksFile))
                throw new FileNotFoundException("Links file not found: " + _linksFile, _linksFile);
            var changes = new Dictionary<(string name, string path), (string name, string path)>();
            foreach (string raw in FileIO.ReadAllLines(_linksFile))
            {
                int hash = raw.IndexOf('#');
                string line = (hash >= 0 ? raw.Substring(0, hash) : raw).Trim();
                if (line.Length == 0) continue;
                string[] sides = line.Split(Arrow.Trim());
                if (sides.Length != 2) throw new UnknownCommandError(raw);
                var from = ParseLink(sides[0], raw);
                var to = ParseLink(sides[1], raw);
                if (from != to) changes[from] = to;
            }

            var files = ProjectLinkFiles.Read(_yyp);
            var changed = new List<string>();
            int count = 0;
            foreach (var (file, link) in files.Links().ToList())
            {
                if (changes.TryGetValue(((string)link["name"], (string)link["path"]), out var to))
                {
                    link["name"] = to.name;
                    link["path"] = to.path;
                    changed.Add(file);
                    count++;
                }
            }
            files.Write(changed);
            _log?.Invoke($"Changed {count} links in {changed.Distinct().Count()} files");
            return count;
        }

        private static (string name, string path) ParseLink(string _side, string _line)
        {
            var parts = _side.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (parts.Length != 2) throw new UnknownCommandError(_line);
            return (parts[0], parts[1]);
        }
    }
}

namespace SolbeTec.Resources.YYPSerialiser.LinkSwizzle
{
    /// <summary>LINKS CHANGE: points a game's links into one prefab library version at another version.</summary>
    public static class ChangeLinkApplicator
    {
        /// <summary>
        /// Rewrites every link into _oldLink (a package ID and version, or a bare package ID for all its versions) to
        /// the library _newLink. Returns whether every changed link resolves in the new library, and how many changed.
        /// </summary>
        public static (bool success, int howMany) ApplyLinkChange(string _yyp, PrefabCentralPaths _paths, string _oldLink, string _newLink)
        {
            bool allVersions = !PackageIdentifierParser.CanParse(_oldLink);
            var files = ProjectLinkFiles.Read(_yyp);
            var search = new PrefabSearchPaths(_paths, FileIO.PathCombine(files.ProjectFolder, "prefabs"));
            string newYyp = search.FindLibraryYYP(_newLink);
            bool success = true;
            if (newYyp == null)
            {
                Console.WriteLine($"WARNING: prefab library '{_newLink}' is not installed");
                success = false;
            }
            var changed = new List<string>();
            int count = 0;
            foreach (var (file, link) in files.Links().ToList())
            {
                string path = (string)link["path"];
                if (!PrefabLink.TryParse(path, out string pkg, out string rel)) continue;
                bool match = allVersions
                    ? PackageIdentifierParser.CanParse(pkg) && PackageIdAndVersion.Parse(pkg).PackageID == _oldLink
                    : pkg == _oldLink;
                if (!match || pkg == _newLink) continue;
                link["path"] = PrefabLink.MakePath(_newLink, rel);
                changed.Add(file);
                count++;
                if (newYyp != null && !FileIO.CheckFileExists(FileIO.PathCombine(FileIO.FolderName(newYyp), rel)))
                {
                    Console.WriteLine($"WARNING: {(string)link["name"]} ({rel}) is not in {_newLink}");
                    success = false;
                }
            }
            files.Write(changed);
            return (success, count);
        }
    }
}
