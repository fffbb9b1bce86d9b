namespace SolbeTec.Core.Utils
{
    /// <summary>An event held in a field (no file declares the class; written from its callers): a WeakEvent.</summary>
    public class WeakEventStruct<TEvent> : WeakEvent<TEvent> where TEvent : class
    {
    }
}
