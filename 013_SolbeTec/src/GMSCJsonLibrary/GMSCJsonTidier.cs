using System.Globalization;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolbeTec.Resources;

namespace GMSCJsonLibrary
{
    /// <summary>
    /// Rewrites a JSON file image in the whitespace the model saves its files with (GMFormattedJsonTextWriter):
    /// indented, objects below the second level on one line, and with the tool's own commas (a comma after every member
    /// and element, also the last) or standard JSON commas.
    /// </summary>
    public static class GMSCJsonTidier
    {
        public static byte[] Format(byte[] _utf8Json, string _fileNameForErrors, bool _trailingCommas)
        {
            if (_utf8Json == null)
                throw new FileNotFoundException("No JSON to format", _fileNameForErrors);

            JToken root;
            try
            {
                using var reader = new JsonTextReader(new StreamReader(new MemoryStream(_utf8Json), Encoding.UTF8)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal };
                root = JToken.ReadFrom(reader);
            }
            catch (JsonReaderException e)
            {
                throw new InvalidDataException($"'{_fileNameForErrors}' is not valid JSON: {e.Message}", e);
            }

            var text = new StringWriter(new StringBuilder(_utf8Json.Length), CultureInfo.InvariantCulture);
            using (JsonTextWriter writer = _trailingCommas ? new GMFormattedJsonTextWriter(text) : new JsonTextWriter(text))
            {
                writer.Formatting = Formatting.Indented;
                root.WriteTo(writer);
            }
            return new UTF8Encoding(false).GetBytes(text.ToString());
        }
    }
}
