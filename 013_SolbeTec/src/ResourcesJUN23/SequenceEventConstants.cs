/*
 * Pairs integer sequence event ids with their event function names. Each id constant is the index
 * of its name in EventNames, so EventNames[step] gives "event_step".
 */
namespace SolbeTec.ResourcesJUN23
{
    /// <summary>
    /// Utility constants used to alter sequence events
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

        /// <summary>
        /// The event function names.
        /// </summary>
        private const string str_create = "event_create";
        private const string str_destroy = "event_destroy";
        private const string str_clean_up = "event_clean_up";
        private const string str_step = "event_step";
        private const string str_begin_step = "event_step_begin";
        private const string str_end_step = "event_step_end";
        private const string str_async_system = "event_async_system";
        private const string str_broadcast_message = "event_broadcast_message";

        /// <summary>
        /// The order here must match the id constants. For example, begin_step is 4, and
        /// EventNames[4] is "event_step_begin". Reordering this list or inserting into it would
        /// misname every later id.
        /// </summary>
        public static readonly string[] EventNames = new[]
        {
            str_create, str_destroy, str_clean_up, str_step, str_begin_step, str_end_step,
            str_async_system, str_broadcast_message
        };
    }
}
