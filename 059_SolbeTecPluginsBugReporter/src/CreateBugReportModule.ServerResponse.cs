/*
 * Shapes of the issue server's JSON reply, which Newtonsoft deserialises using these lower-case
 * names as keys. A created issue arrives in github.issue and a failure in github.error. The
 * error's details field is itself a JSON string, which ParseResponse parses as ErrorDetails.
 */
using System;
using Newtonsoft.Json;

using CorePlugins.Attributes;

namespace SolbeTec.Plugins.BugReporter
{
    public partial class CreateBugReportModule : IProvideIDE, IDisposable, SolbeTec.KeyboardShortcuts.IShortcutContext
    {
            private class ServerResponse
            {
                 public string upload_url {get;set;}
                 public string download_url {get;set;}
                 public Github github { get; set; }
                
                    public class Github {
                        public Issue issue {get;set;}
                        public Error error {get;set;}
                    }

                    public class Issue {
                        public string number {get;set;}
                        public string url {get;set;}
                        public string type {get;set;}
                        public string user {get;set;}
                    }

                    public class Error {
                        public string code {get;set;}
                        public string message {get;set;}
                        public string details {get;set;}

                        /// <summary>
                        /// Never read from the JSON. ParseResponse fills it from
                        /// ErrorDetails.message after the main parse.
                        /// </summary>
                        [JsonIgnore]
                        public string detailMessage {get;set;}
                    }

                /// <summary>
                /// ParseResponse fills this with the errors[].message texts joined by newlines.
                /// DoSendReport shows it instead of the code-and-message summary.
                /// </summary>
                public string detailedErrors;
            }

            public class ErrorDetails
            {
                public string message { get; set; }
                public ErrorEntry[] errors { get; set; }
            
                public class ErrorEntry
                {
                    public string message { get; set; }
                }
            }
    }
}
