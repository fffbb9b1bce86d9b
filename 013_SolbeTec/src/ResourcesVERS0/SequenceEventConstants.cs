/*
 * Maps integer sequence event ids 0 to 7 to their string names: each public constant is the index
 * of its matching entry in EventNames, so EventNames[step] gives "event_step".
 */
namespace SolbeTec.Resources
{
    /// <summary>
    /// Purpose: Exposing the SequenceEvents
    /// Description: Holds a list of human readable names that should be used in the UI
    /// </summary>
    public static class SequenceEventConstants
    {
        public const int create = 0;
        public const int destroy = 1;
        public const int clean_up = 2;
        public const int step = 3;
        public const int begin_step = 4;
        public const int end_step = 5;
        public const int async_system = 6;
        public const int broadcast_message = 7;

        private const string str_create = "event_create";
        private const string str_destroy = "event_destroy";
        private const string str_clean_up = "event_clean_up";
        private const string str_step = "event_step";
        private const string str_begin_step = "event_step_begin";
        private const string str_end_step = "event_step_end";
        private const string str_async_system = "event_async_system";
        private const string str_broadcast_message = "event_broadcast_message";

        /// <summary>
        /// Entry order must match the integer constants above; inserting or reordering an entry
        /// shifts every lookup after it. The begin and end step names put "begin" and "end" after
        /// "step", unlike the constant names.
        /// </summary>
        public static readonly string[] EventNames = new string[]
        {
            str_create,
            str_destroy,
            str_clean_up,
            str_step,
            str_begin_step,
            str_end_step,
            str_async_system,
            str_broadcast_message
        };
    }
}
