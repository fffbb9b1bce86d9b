namespace SolbeTec.ResourcesAUG23
{
    /// <summary>
    /// Factory that returns a new resource.
    /// </summary>
    public delegate ResourceBase ResourceCreateCallback();
}
