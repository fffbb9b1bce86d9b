/*
 * Defines ProjectTool's global argument names and the table of their descriptions and defaults.
 * Other commands index the global arguments with these constants, for example CLICommand with
 * CLEANUP and FormatsCommand with CONVROOT.
 */
using GMSCJsonLibrary.Versioning;
using GMTool;
using GMTool.Commands;
using System;
using System.Collections.Generic;
using SolbeTec.Resources;

namespace ProjectTool.Commands
{
    public class GlobalArgs : GlobalArguments
    {
        /// <summary>
        /// Each key is its own name as a string, and the table below uses the default comparer, so
        /// lookups must match this exact case.
        /// </summary>
        public static readonly string CLEANUP = "CLEANUP";
        public static readonly string CONVROOT = "CONVROOT";
        public static readonly string FORCEVERS0 = "FORCEVERS0";
        public static readonly string FORMAT = "FORMAT";
        public static readonly string RESOURCETYPESPATH = "RESOURCETYPESPATH";
        public static readonly string PREFABSFOLDER = "PREFABSFOLDER";
        public static readonly string READONLY = "READONLY";
        public static readonly string CASEINSENSITIVE = "CASEINSENSITIVE";
        public static readonly string PACKAGETOOL = "PACKAGETOOL";
        public static readonly string GMPM = "GMPM";

        /// <summary>
        /// Defaults are computed when the table is initialised. CONVROOT becomes a new temp folder
        /// named "ProjectTool_" plus a random non-negative int, so each initialisation picks a
        /// different folder. CLEANUP defaults to TRUE, so that folder is deleted after a run unless
        /// it is turned off. CASEINSENSITIVE is TRUE on Linux and an empty string elsewhere.
        /// RESOURCETYPESPATH, PREFABSFOLDER, PACKAGETOOL and GMPM have no default.
        /// </summary>
        public override Dictionary<string, CommandArg> Args { get; } = new Dictionary<string, CommandArg>()
        {
            { CLEANUP, CommandArg.Optional("Cleanup conversion folders", "TRUE") },
            { CONVROOT, ConvRootArg.Optional("Root path to store CONV folders - defaults to *source project*/conv", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ProjectTool_" + Random.Shared.Next().ToString())) },
            { FORCEVERS0, CommandArg.Optional("Force VERS0 conversion where necessary - this is dangerous", "FALSE" ) },
            { FORMAT, CommandArg.Optional($"Format to convert to: {FormatsCommand.WriteFormats}", FormatsCommand.Default) },
            { RESOURCETYPESPATH, CommandArg.Optional("Path to resource types list json file, corresponding to the target IDE Version." ) },
            { PREFABSFOLDER, CommandArg.Optional("Path to prefab library packages folder") },
            { PACKAGETOOL, CommandArg.Optional("Path to the PackageTool program that PREFABS RESTORE runs to fetch missing prefabs") },
            { GMPM, CommandArg.Optional("Path to the gmpm program, handed to PackageTool") },
            { READONLY, CommandArg.Optional("Ensures the initial loaded project is marked as Read Only", "TRUE" ) },
            { CASEINSENSITIVE, CommandArg.Optional("Emulates case insensitive filesystem where necessary. TRUE by default on Linux, FALSE for other platforms.",
                OperatingSystem.IsLinux() ? "TRUE" : "") }
        };
    }
}
