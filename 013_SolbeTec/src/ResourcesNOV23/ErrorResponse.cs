/*
 * Holds a list of error entries, each with status, title, detail and code kept as strings.
 */
namespace SolbeTec.ResourcesNOV23;
class ErrorResponse
{
    public Error[] errors { get; set; }

    public class Error
    {
        public string status { get; set; }
        public string title { get; set; }
        public string detail { get; set; }
        public string code { get; set; }
    }
}
