/*
 * Marks whether an object sits at the model, controller or view level.
 */
namespace SolbeTec.MVC
{
    public enum eMVCLevel
    {
        eModel,
        eController,
        eView
    }
}
