/*
 * Delegate taking an object and an argument array, returning an object.
 */
namespace SolbeTec.Core.Utils
{
  public delegate object GenericDelegate(object p, object[] args);
}
