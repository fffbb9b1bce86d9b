/*
 * Checks whether a zip may be uploaded by comparing its total uncompressed size with the upload
 * limit that the server reports for games or mods. UploadingIsAllowedFor announces the check and
 * measures the archive. It then fetches the limit on a worker thread through the authorization
 * object and parses it with the extractor. The extractor's success flag decides whether the limit
 * can be used. Each outcome is reported as a message key through the authorization object's
 * output.
 */
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.FileAPI;
using SolbeTec.Resources;
using System;
using System.Net;
using System.Threading.Tasks;

namespace SolbeTec.Plugins.Build {
	public class OperaGxGameSizeAnalyzer {
		public static readonly int bytesInMegabytes = 1024 * 1024;

		// ==================================================================================== constructor

		public OperaGxGameSizeAnalyzer( OperaAuthorization operaAuthorizedModule ) {
			operaAuth = operaAuthorizedModule;
		}

		// ==================================================================================== methods

		public async Task< bool > UploadingIsAllowedFor( string filename, bool _isGame ) {
			OnSizeReceivingFromServerStarted();

			long actualSizeBytes = ZipUtil.TotalUncompressSizeOf( filename );
			// The extractor's flag is read after the await, because GetMaxSize resets it and only
			// a parsed limit sets it again.
			long maxSizeBytes = await this.GetMaxSize( _isGame );

			if( !this.maxSizeReceivedSuccessfully ) {
				this.OnUnsuccessfulLimitReceiving();
				return false;
			}

			// A size equal to the limit is allowed.
			if( actualSizeBytes <= maxSizeBytes ) {
				return true;
			}

			this.OnGameLimitExceeded( actualSizeBytes, maxSizeBytes );
			return false;
		}

		// ==================================================================================== private

		private async Task< long > GetMaxSize( bool _isGame ) {
			long gameMaxSize = 0;
			
			// Resetting first means a limit from an earlier call cannot count as success if this
			// request fails.
			this.maxSizeExtractor.Reset();

			await Task.Run( () => {
				try {
					var platformOptionsAdapter = Common.GetPlatformOptions< GMOperaGXOptions >().adapter< GMOperaGXOptionsAdapter >();
					
					// Games use the team id option and mods use the mod team id option. An empty
					// id leaves the query off the URL.
					string groupId = _isGame
						? platformOptionsAdapter.option_operagx_team_id
						: platformOptionsAdapter.option_operagx_mod_team_id
						;

					string requestUrl = _isGame
						? CreateRequestUrl_GAME( groupId )
						: CreateRequestUrl_MOD( groupId )
						;

					string serverMacro = MacroExpansion.Expand( "${gxc_server}" );

					var responseFromServer = operaAuth.Get( serverMacro, requestUrl );
					gameMaxSize = maxSizeExtractor.ExtractMaxSizeFrom( responseFromServer, _isGame );
				} catch( WebException ex ) {
					Log.WriteLine( eLog.Error, "Exception (GetMaxSize:{0}) : {1}", _isGame ? "Game" : "Mod", ex );
				}
			} );

			return gameMaxSize;
		}

		private static string CreateRequestUrl_GAME( string groupId ) {
			const string game = "gms/games/limits/upload";
			
			if( string.IsNullOrEmpty( groupId ) ) {
				return game;
			}

			// For example, group "42" gives "gms/games/limits/upload?groupId=42".
			return game + "?groupId=" + groupId;
		}
		
		private static string CreateRequestUrl_MOD( string groupId ) {
			const string mod = "gms/mods/upload-limit";
			
			if( string.IsNullOrEmpty( groupId ) ) {
				return mod;
			}

			// Mods send the same id as studioId.
			return mod + "?studioId=" + groupId;
		}

		private void OnGameLimitExceeded( long actualSizeBytes, long allowedSizeBytes ) {
			operaAuth.Output( "operagx_out_game_limitcannotupload_error" );
			// Sizes are shown in megabytes: 157286400 bytes divided by 1048576 gives 150.
			this.operaAuth.Output( "operagx_out_game_limit_error_size_details", actualSizeBytes / (float)bytesInMegabytes, allowedSizeBytes / (float)bytesInMegabytes );
		}

		private void OnUnsuccessfulLimitReceiving() {
			operaAuth.Output( "operagx_out_game_limit_error" );
		}

		private void OnSizeReceivingFromServerStarted() {
			operaAuth.Output( "operagx_out_game_limit_receiving" );
		}

		// ==================================================================================== members

		private readonly OperaAuthorization operaAuth;

		
		private bool maxSizeReceivedSuccessfully {
			get {
				return this.maxSizeExtractor.MaxSizeReceivedSuccessfully;
			}
		}
		
		private readonly OperaGxMaxSizeExtractor maxSizeExtractor = new OperaGxMaxSizeExtractor();
	}
}
