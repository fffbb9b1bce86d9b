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
                // A path resolving to the program path or the current directory is ignored and the
                // previous value is kept, so cleanup's recursive delete does not target either
                // one.
                var fullPath = Path.GetFullPath( value ).TrimEnd( Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar );
                if ( !string.Equals( fullPath, Path.GetFullPath( GMTool.GMTool.ProgramPath ).TrimEnd( Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar ), StringComparison.OrdinalIgnoreCase )
                        && !string.Equals( fullPath, Directory.GetCurrentDirectory().TrimEnd( Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar ), StringComparison.OrdinalIgnoreCase ) )
                {
                    base.Value = value;
                }
            }
        }
        
        protected ConvRootArg(string _description, bool _optional, string _default) : base(_description, _optional, _default) {}

        public static ConvRootArg Optional(string _description, string _default)
        {
            return new ConvRootArg(_description, true, _default);
        }
    }
}
