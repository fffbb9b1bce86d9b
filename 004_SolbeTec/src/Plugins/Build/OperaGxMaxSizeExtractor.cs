/*
 * Parses an upload-limit response and converts the megabyte limit in its "data" object to bytes.
 * It raises a success flag that only Reset clears.
 */
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.FileAPI;
using System.Collections.Generic;

namespace SolbeTec.Plugins.Build {
	public class OperaGxMaxSizeExtractor {
		public bool MaxSizeReceivedSuccessfully {
			get;
			private set;
		}
	
		/// <summary>
		/// For example, {"data":{"modMaxSize":50}} with _isGame false gives 52428800 bytes. A
		/// missing body, data object or field returns 0 and leaves the flag unchanged.
		/// </summary>
		public long ExtractMaxSizeFrom( string serverResponse, bool _isGame = true ) {
			var deserializedData = JsonHelper.DeserializeObject( serverResponse );

			if( deserializedData == null ) {
				return 0;
			}
			
			var data = JsonHelper.ReadField< Dictionary< string, object > >( deserializedData, "data" );

			if( data == null ) {
				return 0;
			}

			string toExtractField = _isGame ? "gameMaxSize" : "modMaxSize";

			if( !data.ContainsKey( toExtractField ) ) {
				return 0;
			}
			
			var uploadSizeLimitMB = JsonHelper.ReadField< long >( data, toExtractField );
			var responseIsValid = true;

			long maxSizeBytes = uploadSizeLimitMB * OperaGxGameSizeAnalyzer.bytesInMegabytes;

			this.MaxSizeReceivedSuccessfully = responseIsValid;
			return maxSizeBytes;
		}

		public void Reset() {
			this.MaxSizeReceivedSuccessfully = false;
		}
	}
}
