/*
 * Writes the resource classes and versions found in a CoreResources assembly to a JSON file. The
 * assembly is either the one that defines ResourceBase or one loaded from the SOURCE path. Execute
 * reads DESTINATION and SOURCE from its argument table, harvests with TypeVersionList, serialises
 * the result to UTF-8 JSON bytes and writes them out, printing progress as it goes. Any exception
 * along the way is printed in full and turns into a false result.
 */
using GMSCJsonLibrary;
using GMSCJsonLibrary.Versioning;
using GMTool.Commands;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using SolbeTec.Resources;

namespace ProjectTool.Commands
{
    internal class ShowVersionedTypesCommand : GMTool.Commands.ICommand
    {
        /// <summary>
        /// Argument names match ignoring case. DESTINATION must be given, and SOURCE may be left
        /// out to use the assembly loaded with ProjectTool.
        /// </summary>
        private static readonly Dictionary<string, CommandArg> mArgs = new( StringComparer.OrdinalIgnoreCase )
        {
            {
                "DESTINATION",
                CommandArg.Mandatory( "Path to output file ( usually IDEVERSIONSLIST.json )" )
            },
            {
                "SOURCE",
                CommandArg.Optional( "Path to input CoreResources ( leave to use ProjectTool's latest )" )
            },
        };


        public string Description => "Save out a list of resource classes and version that are known to this release of ProjectTool";


        public bool Parse( string[] _params )
        {
            return false;
        }


        public Dictionary<string, ICommand>? Commands => null;
        public Dictionary<string, CommandArg>? Args => mArgs;

        public async Task<bool> Execute()
        {
            try
            {
                string destination = mArgs["DESTINATION"].Value;
                string source = mArgs["SOURCE"].Value;

                Assembly assembly = null;

                // An empty or whitespace-only SOURCE counts as absent, and the assembly holding
                // ResourceBase is used.
                if ( string.IsNullOrWhiteSpace( source ) )
                {
                    Console.WriteLine( "Harvesting types list and versions from CoreResources.DLL that shipped with this ProjectTool installation." );
                    assembly = Assembly.GetAssembly( typeof( ResourceBase ) );
                }
                else
                {
                    Console.WriteLine( "Harvesting types list and versions from CoreResources.DLL at " + source );
                    // Assembly.LoadFile needs an absolute path; a relative one throws, and the
                    // catch below turns that into false.
                    assembly = Assembly.LoadFile( source );
                }

                var resourceTypes = TypeVersionList.HarvestFromAssembly( assembly );

                int classCount = resourceTypes.List.Count;
                Console.WriteLine( $"Found {classCount} classes" );

                var data = resourceTypes.ToJsonTree().ToUtf8JsonFileImage();
                Console.WriteLine( "Saving json file to: " + destination );
                // An existing file at the destination is overwritten.
                File.WriteAllBytes( destination, data );

                return true;
            }
            catch ( Exception ex )
            {
                // The whole exception text, including the stack trace, is printed rather than just
                // the message.
                Console.WriteLine( ex.ToString() );
                return false;
            }
        }
    }
}
