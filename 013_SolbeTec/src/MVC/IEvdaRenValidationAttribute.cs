/*
 * Exposes the name of a preference that decides whether a warning is shown.
 */
namespace SolbeTec.MVC
{
    public interface IEvdaRenValidationAttribute
    {
        string DontShowWarningPreference { get; }
    }
}
