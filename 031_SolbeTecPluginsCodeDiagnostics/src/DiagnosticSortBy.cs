/*
 * Six sort orders for diagnostics: by code, message or resource, each ascending or descending.
 */
namespace SolbeTec.Plugins.CodeDiagnostics;

public enum DiagnosticSortBy
{
    Code,
    CodeDescending,

    Message,
    MessageDescending,

    Resource,
    ResourceDescending
}
