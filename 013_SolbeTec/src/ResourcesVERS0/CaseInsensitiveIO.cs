/*
 * Resolves a path to the spelling used on disk by matching each component case-insensitively, so
 * callers on a case-sensitive file system can name files with different casing.
 * FindEntryPlatformSafe normalizes separators and hands off to FindEntry. FindEntry walks the path
 * one component at a time through the ISystemIO adapter and FindInDir. Once a component has no
 * match, every later component is kept verbatim and the result is flagged as not a case match.
 */
using System;
using System.Linq;

// This works under the assumption that no GM project has "a.png" and "A.png" under the same folder
// GM isn't case sensitive so it's safe to assume
namespace SolbeTec.Resources
{
    public sealed class CaseInsensitiveIO
    {
        private readonly ISystemIO systemIOAdapter;


        public CaseInsensitiveIO(ISystemIO systemIOAdapter)
        {
            this.systemIOAdapter = systemIOAdapter;
        }


        /// <summary>
        /// Backslashes become '/' and trailing slashes are dropped before resolving, so
        /// Sprites\a.png\ is looked up as Sprites/a.png. Only the path half of FindEntry's result
        /// is returned.
        /// </summary>
        public string FindEntryPlatformSafe(string pathName)
        {
            //This should be enough to make it cross platform
            pathName = pathName.Replace('\\', '/').TrimEnd('/');

            return FindEntry(pathName).Item1;
        }


        /// <summary>
        /// Returns the resolved path and whether every component was found on disk. Example: asked
        /// for Sprites/spr_A.PNG while sprites/spr_a.png exists, it yields ("sprites/spr_a.png",
        /// true). If nothing matches Sprites, it yields ("Sprites/spr_A.PNG", false).
        /// </summary>
        public (string, bool) FindEntry(string pathName)
        {
            bool caseMatch = true;

            if (string.IsNullOrEmpty(pathName))
            {
                return (null, false);
            }


            // A path that exists exactly as given is returned as-is, without listing any
            // directories.
            if (caseMatch && systemIOAdapter.EntryExists(pathName))
            {
                return (pathName, true);
            }

           
            string[] components = pathName.Split('/');
            int componentCount = components.Length;

            if (componentCount == 0)
            {
                return (null, false);
            }

            int i = 0;
            string currentDir = "";

            // Has one slot more than there are components; unused slots stay null and are filtered
            // out by the joins.
            string[] path = new string[componentCount + 1];

            if (componentCount > 1)
            {
                // A leading empty component means the path began with '/'. Keeping an empty first
                // slot makes the join restore that leading slash.
                if (components[0] == "")
                {
                    currentDir = "/";
                    if (!systemIOAdapter.EntryExists(currentDir))
                    {
                        return (null, false);
                    }
                    path[i++] = "";
                }
                else
                {
                    // Relative paths are resolved against the working directory, listed as ".".
                    if (!systemIOAdapter.EntryExists("."))
                    {
                        return (null, false);
                    }

                    string name = FindInDir(".", components[0]);
                    if (name == null)
                    {
                        name = components[0];
                        caseMatch = false;
                    }

                    currentDir = name;
                    path[i++] = name;
                }
            }
            else if (caseMatch)
            {
                if (components[0] == "")
                {
                    throw new Exception("Invalid component");
                }

                if (!systemIOAdapter.EntryExists("."))
                {
                    return (null, false);
                }

                string name = FindInDir(".", components[0]);
                if (name == null)
                {
                    caseMatch = false;
                    path[i++] = components[0];
                }
                else
                {
                    path[i++] = name;
                }
            }
            else
            {
                path[i++] = components[0];
            }

            while (i < componentCount)
            {
                string name;
                // After the first miss there is no real directory left to search, so the remaining
                // components are copied verbatim.
                if (!caseMatch)
                {
                    name = components[i];
                    path[i] = name;
                }
                else
                {
                    name = FindInDir(currentDir, components[i]);
                    if (name == null)
                    {
                        name = components[i];
                        caseMatch = false;
                    }
                }

                path[i] = name;

                if (i < componentCount - 1)
                {
                    // Rebuilt from the resolved components so the next lookup lists the actual
                    // on-disk directory. It is skipped after the last component, which needs no
                    // listing.
                    currentDir = string.Join("/", path.Where(x => x != null));
                }

                i++;
            }

            return (string.Join('/', path.Where(x => x != null)), caseMatch);
        }


        /// <summary>
        /// Returns the first entry whose name equals fileName ignoring case, or null.
        /// SystemIOAdapter lists directories before files, so with it a folder wins over a file
        /// whose name differs only in case.
        /// </summary>
        public string FindInDir(string currentDirectory, string fileName)
        {
            foreach (string entryName in systemIOAdapter.GetEntriesNames(currentDirectory))
            {
                if (string.Compare(entryName, fileName, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    return entryName;
                }
            }
            return null;
        }

    }
}
