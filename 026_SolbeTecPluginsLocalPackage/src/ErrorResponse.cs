namespace SolbeTec.Plugins.LocalPackage
{
    /// <summary>
    /// For deserialization.
    /// Error responses obey the JSONAPI.org spec:
    /// e.g.
    /// {
    ///    "errors":[
    ///       {
    ///          "status":"400",
    ///          "title":"Error Registering Package Version",
    ///          "detail":"Upload file is Empty"
    ///       }]
    ///    }
    /// }
    /// </summary>
    class ErrorResponse
    {
        /// <summary>
        /// Property names match the error keys in the reply; code is read if the server sends it.
        /// </summary>
        public Error[] errors { get; set; }

        public class Error
        {
            public string status { get; set; }
            public string title { get; set; }
            public string detail { get; set; }
            public string code { get; set; } // Extra!
        }
    }
}
