/*
 * Gives each sequence event an integer code from create (0) to broadcast_message (7) and a
 * matching event name string, kept in the private constants and published through EventNames.
 */
namespace SolbeTec.ResourcesNOV23
{
  public static class SequenceEventConstants
  {
    public const int create            = 0;
    public const int destroy           = 1;
    public const int clean_up          = 2;
    public const int step              = 3;
    public const int begin_step        = 4;
    public const int end_step          = 5;
    public const int async_system      = 6;
    public const int broadcast_message = 7;

    //Eventnames must be in the same order as the sequences in the enums

    private const string str_create            = "event_create";
    private const string str_destroy           = "event_destroy";
    private const string str_clean_up          = "event_clean_up";
    private const string str_step              = "event_step";
    private const string str_begin_step        = "event_step_begin";
    private const string str_end_step          = "event_step_end";
    private const string str_async_system      = "event_async_system";
    private const string str_broadcast_message = "event_broadcast_message";

    /// <summary>
    /// Each code is the index of its own name here, so EventNames[begin_step], which is
    /// EventNames[4], yields the begin-step name; reordering either list breaks that lookup.
    /// </summary>
    public static readonly string[] EventNames = {
      str_create, str_destroy, str_clean_up, str_step, str_begin_step, str_end_step, str_async_system, str_broadcast_message
    };
  }
}
