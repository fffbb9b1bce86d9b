/*
 * Outcome of one uninstall: its request, a success flag and an optional error message; Source is
 * read through the request.
 */
namespace SolbeTec.Plugins.PackageManager;

public class UninstallResult
{
    public PackageUninstallRequest Request { get; }
    public PackageSource Source => Request.Source;
    public bool Success { get; }
    public string ErrorMsg { get; }
    
    public UninstallResult(PackageUninstallRequest request, bool success, string errorMsg = null)
    {
        Request = request;
        Success = success;
        ErrorMsg = errorMsg;
    }
}
