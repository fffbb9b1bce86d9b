namespace SolbeTec.MVC.Sequences
{
    /// <summary>
    /// Callback type that receives the sequence controller involved in a playback event.
    /// </summary>
    public delegate void SequencePlaybackDelegate(MVCFormat.GMSequence_Controller _sequence);
}
