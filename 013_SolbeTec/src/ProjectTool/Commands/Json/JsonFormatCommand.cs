/*
 * Reformats one JSON file. It picks a comma style from the COMMAS argument, reads INPUT as bytes,
 * hands them to GMSCJsonTidier.Format and writes the result to OUTPUT, or back over INPUT when
 * OUTPUT is blank. Argument values come from the static mArgs table, so every instance reads the
 * same entries. Any exception from reading, formatting or writing is caught and reported together
 * with the step that was running.
 */
using GMSCJsonLibrary;
using GMTool.Commands;
using System.Threading.Tasks;
using SolbeTec.Resources;

namespace ProjectTool.Commands.Json
{
	internal class JsonFormatCommand : ICommand
	{
		public string Description => 
			"Apply GameMaker standard whitespace formatting to JSON file, and choose whether to have GameMaker-style commas or standard JSON commas.";

		#region ICommand member implementations

		public bool Parse( string[] _params )
		{
			return false;
		}

		public Dictionary<string, ICommand> Commands => null;

		private static readonly Dictionary<string, CommandArg> mArgs = new( StringComparer.OrdinalIgnoreCase )
		{
			// Fields which are mandatory use the Mandatory static function
			{"INPUT", CommandArg.Mandatory( "Path to UTF-8 JSON file to be formatted" )},
#pragma warning disable WS001
			{"OUTPUT", CommandArg.Optional( "Path to output file (can be same as INPUT).")},
			{"COMMAS", CommandArg.Optional( "Affects the output of commas. STANDARD gives regular JSON, GAMEMAKER is the default.")}
#pragma warning restore WS001
		};

		public Dictionary<string, CommandArg> Args => mArgs;

		public Task<bool> Execute()
		{
			FileIO.SetDefaultFileFunctions();

			// comma style
			bool useGameMakerCommas;

			// A missing entry or a null Value becomes empty, and empty selects GameMaker commas;
			// the comparisons below are case-sensitive, so standard in lower case is rejected as
			// unrecognised.
			string commaStyle = mArgs["COMMAS"]?.Value ?? string.Empty;

			if ( commaStyle == "STANDARD")
			{
				useGameMakerCommas = false;
			}
			else if ( commaStyle == "GAMEMAKER" || commaStyle == string.Empty )
			{
				useGameMakerCommas = true;
			}
			else
			{
				Console.WriteLine("Unrecognised COMMAS argument value: " + commaStyle);
				return Task.FromResult( false );
			}

			string inFileOrError = mArgs["INPUT"].Value;
			string outputOrError = mArgs["OUTPUT"].Value;

			if ( string.IsNullOrWhiteSpace( outputOrError ) )
			{
				outputOrError = inFileOrError; // overwrite
			}

			// stage records the step about to run so the catch can say where it stopped; for
			// example, a read failure prints "failed when Opening JSON file ..." before the
			// exception message.
			string stageMessage = "";
			void stage( string message ) => stageMessage = message;

			try
			{
				stage( $"Opening JSON file '{inFileOrError}' as UTF-8.");
				var bytes = FileIO.ReadDataFile( inFileOrError );
				
				stage( $"Reformatting loaded JSON file '{inFileOrError}'." );
				byte[] outBytes = GMSCJsonTidier.Format(bytes, inFileOrError, useGameMakerCommas);
				
				stage( $"Saving reformatted JSON file '{outputOrError}'." );
				FileIO.WriteDataFile( outputOrError, outBytes );
			}
			catch ( Exception e )
			{
				Console.WriteLine( $"JSON FORMAT command failed when {stageMessage}" );
				Console.WriteLine( e.Message );
				return Task.FromResult( false );
			}

			return Task.FromResult( true );
		}
		#endregion
	}
	
}
