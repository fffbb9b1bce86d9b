/*
 * Result codes for config tree operations: OK is 0 and each failure is a distinct negative number.
 */
namespace SolbeTec.MVC
{
    public enum eConfigTreeResult
    {
        OK,
        InvalidOperation = -1,
        DuplicateEntry = -2,
        ConfigDoesNotExist = -3,
        ConfigIsEmpty = -4,
        ConfigNameReserved = -5,
        ConfigNameInvalid = -6,
        ConfigLicenseInvalid = -7
    }
}
