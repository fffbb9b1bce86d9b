namespace SolbeTec.Resources
{
    /// <summary>
    /// Checks whether a path exists and lists the entry names under a path.
    /// </summary>
    public interface ISystemIO
    {
        bool EntryExists(string path);
        string[] GetEntriesNames(string path);
    }
}
