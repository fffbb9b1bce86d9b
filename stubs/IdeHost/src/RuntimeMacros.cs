// Part of the IDE start stand-in: the runtime the IDE builds with is the macros ${runtime_location} and
// ${runtime_version} (SolbeTec.Runtime.RuntimeEntry.Active reads them): IDEHOST_RUNTIME (default: Runtime beside the
// program) and IDEHOST_RUNTIME_VERSION (default: the IDE's own version, the runtime it ships with).
using SolbeTec;
using SolbeTec.Core.Utils;

namespace IdeHost;

public partial class Ide
{
    private static void SetRuntimeMacros()
    {
        MacroExpansion.SetMacro("runtime_location", Environment.GetEnvironmentVariable("IDEHOST_RUNTIME") ?? Path.Combine(AppContext.BaseDirectory, "Runtime"));
        MacroExpansion.SetMacro("runtime_version", Environment.GetEnvironmentVariable("IDEHOST_RUNTIME_VERSION") ?? IDE.IDEVersion.ToString());
    }
}
