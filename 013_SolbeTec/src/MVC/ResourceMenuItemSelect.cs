using SolbeTec.MVCFormat;

namespace SolbeTec.MVC
{
    /// <summary>
    /// Represents a callback to add to a menu item when it is selected.
    /// </summary>
    public delegate void ResourceMenuItemSelect(GMResource_Controller _res);
}
