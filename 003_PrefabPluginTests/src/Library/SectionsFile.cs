/*
 * Writes and reads a plain text file of titled sections, where each section starts with a line
 * holding "--- " and its title, followed by its content between blank lines. LoadFrom reverses
 * SaveSectionsFile and returns the titles and contents trimmed.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace PrefabPluginTests.Library
{
    public static class SectionsFile
    {
        private const string SectionPrefix = "--- ";

        public static void SaveSectionsFile(this List<(string, string)> sections, string filePath)
        {
            using var writer = new StreamWriter(filePath);
            foreach (var (title, content) in sections)
            {
                writer.WriteLine(SectionPrefix + title);
                writer.WriteLine();
                // Content is trimmed before it is written, so surrounding whitespace is not kept
                // on reload.
                writer.WriteLine(content.Trim());
                writer.WriteLine();
            }
        }

        /// <summary>
        /// Reads the sections file and reconstructs the list of sections.
        /// </summary>
        public static List<(string title, string text)> LoadFrom(string filePath)
        {
            var sections = new List<(string, string)>();
            string? currentTitle = null;
            var currentLines = new List<string>();

            // Lines before the first header are dropped, and any content line that starts with
            // "--- " begins a new section. Joining with "\n" and trimming removes the blank
            // padding lines, so saved content comes back in its trimmed form.
            foreach (var lineRaw in File.ReadLines(filePath))
            {
                var line = lineRaw;
                if (line.StartsWith(SectionPrefix))
                {
                    // Finish previous section if any
                    if (currentTitle != null)
                    {
                        sections.Add((currentTitle, string.Join("\n", currentLines).Trim()));
                        currentLines.Clear();
                    }
                    // Start new section
                    currentTitle = line.Substring(SectionPrefix.Length).Trim();
                }
                else if (currentTitle != null)
                {
                    currentLines.Add(line);
                }
            }

            // Add the last section
            if (currentTitle != null)
                sections.Add((currentTitle, string.Join("\n", currentLines).Trim()));

            return sections;
        }
    }
}
