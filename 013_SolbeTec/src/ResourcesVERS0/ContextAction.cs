/*
 * Callback type taking a context object and a focus object and returning nothing.
 */
namespace SolbeTec.Resources
{
    public delegate void ContextAction(object _context, object _focus);
}
