/*
 * Reads a JSON error body and returns the "code" string of the first entry in its "errors" list,
 * or null when the body, the list, the first entry or its code is missing or has another type.
 */
using SolbeTec.Core.Utils.FileAPI;

namespace SolbeTec.Plugins.Build {
	public static class GXErrorHelper {
		public static string ExtractErrorCode( string content ) {
			string errorCode = null;

			var deserializedData = JsonHelper.DeserializeObject( content );

			if( deserializedData == null || !deserializedData.ContainsKey( "errors" ) ) {
				return errorCode;
			}

			var errors = deserializedData[ "errors" ] as System.Collections.IList;

			if( errors == null || errors.Count == 0 ) {
				return errorCode;
			}

			var errorItem = errors[ 0 ] as System.Collections.Generic.Dictionary< string, object >;

			if( errorItem == null ) {
				return errorCode;
			}

			if( !errorItem.ContainsKey( "code" ) ) {
				return errorCode;
			}

			errorCode = errorItem[ "code" ] as string;
			return errorCode;
		}
	}
}
