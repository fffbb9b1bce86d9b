/*
 * A command argument for the conversion root that ignores any value resolving to the program's own
 * folder or to the current working directory. This keeps those folders out of the recursive delete
 * that CLICommand runs on this path.
 */
using System;
using GMTool;
using GMTool.Commands;
using System.IO;

namespace ProjectTool.Commands
{
    public class ConvRootArg : CommandArg
    {
        public override string Value { 
            get => base.Value; 
            set 
            {
                // Both sides are made absolute and have any trailing separator trimmed, then
                // compared ignoring case, so "." or "Tool\" still match; a rejected value is
                // dropped silently and the earlier value stays.
                var fullPath = Path.TrimEndingDirectorySeparator( Path.GetFullPath( value ) );
                if ( !string.Equals( fullPath, Path.TrimEndingDirectorySeparator( Path.GetFullPath( GMTool.GMTool.ProgramPath ) ), StringComparison.OrdinalIgnoreCase )
                        && !string.Equals( fullPath, Path.TrimEndingDirectorySeparator( Directory.GetCurrentDirectory() ), StringComparison.OrdinalIgnoreCase ) )
                {
                    base.Value = value;
                }
            }
        }
        
        /// <summary>
        /// Protected, so outside code creates instances only through Optional.
        /// </summary>
        protected ConvRootArg(string _description, bool _optional, string _default) : base(_description, _optional, _default) {}

        public static ConvRootArg Optional(string _description, string _default)
        {
            return new ConvRootArg(_description, true, _default);
        }
    }
}
