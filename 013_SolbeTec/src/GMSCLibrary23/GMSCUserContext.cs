/*
 * Each struct carries a single untyped object, one for deserialising and one for serialising.
 */
namespace GMSCLibrary23
{
  public struct GMSCUserDeserialisationContext
  {
    public object UserContextObject;
  }

  public struct GMSCUserSerialisationContext
  {
    public object UserContextObject;
  }
}
