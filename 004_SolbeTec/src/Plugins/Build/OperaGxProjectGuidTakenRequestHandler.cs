using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using System.Net;

namespace SolbeTec.Plugins.Build {
	/// <summary>
	/// Handles a 400 response whose first error code is "project_id_taken" by showing an error
	/// dialog once, after a window layout pass. In every other case it returns false.
	/// </summary>
	public class OperaGxProjectGuidTakenRequestHandler : IOperaGxRequestHandlerStrategy {
		public bool TryHandle( HttpStatusCode statusCode, string content ) {
			if( statusCode != HttpStatusCode.BadRequest )
				return false;

			var errorCode = GXErrorHelper.ExtractErrorCode( content );

			if( errorCode != "project_id_taken" ) {
				return false;
			}
				
			WindowManager.OnPostLayout.DoOnce( () => {
				MessageDialog.ShowError( "operagx_project_id_taken" );
			} );

			return true;
		}
	}
}
