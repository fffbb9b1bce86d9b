/*
 * Deletes exactly one line of a text file, chosen by a predicate, and rewrites the file. It throws
 * if the file is missing or if no line or more than one line matches, and in those cases the file
 * is left as it was.
 */
namespace MelbeNo
{
    public static class FileLineEditor
    {
        public static void RemoveSoleLineFromFile(string filePath, Func<string, bool> matchPredicate)
        {
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("The specified file does not exist.", filePath);
            }

            List<string> lines = new List<string>(File.ReadAllLines(filePath));

            var matchingLines = lines.Where(matchPredicate).ToList();

            if (matchingLines.Count == 0)
            {
                throw new InvalidOperationException("No matching line was found in the file.");
            }
            else if (matchingLines.Count > 1)
            {
                throw new InvalidOperationException("Multiple matching lines were found in the file.");
            }

            // Exactly one line matched, so the first line equal to it is that same line.
            lines.Remove(matchingLines.First());

            // WriteAllLines ends every line with a newline, so a file that lacked a final newline
            // gains one.
            File.WriteAllLines(filePath, lines);
        }
    }
}
