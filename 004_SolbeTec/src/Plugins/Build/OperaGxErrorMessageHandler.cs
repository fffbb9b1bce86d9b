/*
 * Turns the "errors" list of a web API server's JSON response into error codes or localized
 * messages, and writes those messages through the authorized module's output. Localization is
 * delegated to the function passed in, which is called with each code prefixed by "gxc_err_".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SolbeTec.Core.Utils.FileAPI;

namespace SolbeTec.Plugins.Build {
	public class OperaGxErrorMessageHandler {
		private readonly IOperaAuthorizedModule output;
		private Func<string, string> getLocalizedStringStrategy;

		public OperaGxErrorMessageHandler( IOperaAuthorizedModule output, Func< string, string > getLocalizedStringStrategy ) {
			this.output = output ?? throw new ArgumentNullException(nameof(output));
			this.getLocalizedStringStrategy = getLocalizedStringStrategy;
		}

		public static List< string > ExtractErrorCodesFromResponse( string response ) {
			var result = new List<string>();
			
			try {
				// Any failure while parsing is swallowed, including a null result from
				// deserializing. The caller then gets the codes collected so far, or an empty
				// list. Entries without a string code are skipped.
				if( JsonHelper.DeserializeObject( response ).TryGetValue( "errors", out object errors ) ) {
					if( errors is ArrayList errorContainer ) {
						foreach( var error in errorContainer.ToArray() ) {
							if( error is Dictionary< string, object > errorData 
							&& errorData.TryGetValue( "code", out object v ) 
							&& v is string errorCode ) {
								result.Add( errorCode );
							}
						}
					}
				}
			} catch {}
			
			return result;
		}

		public void ShowErrorMessageFromResponseData( Dictionary< string, object > deserializedResponse ) {
			var errorMessage = "<unknown>";
			
			// For example, codes "a" and "b" give "<localized a>; <localized b>". Entries without
			// a string code are dropped, and if none remain the message stays "<unknown>".
			if( deserializedResponse.TryGetValue( "errors", out object errors ) ) {
				if( errors is ArrayList errorContainer ) {
					var errorMessages = errorContainer
						.ToArray()
						.Select( ToErrorMessage )
						.Where( ( message ) => message != null );

					if( errorMessages.Count() > 0 ) {
                        errorMessage = string.Join( "; ", errorMessages );
					}
				}
			}

			ShowErrorMessage( errorMessage );
		}

		public void ShowErrorMessage( string errorMessage ) {
			this.output.Output( "Web API server error: {0}", errorMessage );
		}
        
		private string ToErrorMessage( object errorObject ) {
            if( errorObject is Dictionary< string, object > error 
			&& error.TryGetValue( "code", out object errorCode ) ) {
				if( errorCode is string ) {
					// For example, the code "quota" is looked up as "gxc_err_quota".
					return this.getLocalizedStringStrategy.Invoke( "gxc_err_" + ( errorCode as string ) );
				} else {
					return null;
				}
			}

			return null;
		}
	}
}
