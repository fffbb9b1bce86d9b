namespace SolbeTec.ResourcesAUG23
{
    /// <summary>
    /// The integer constants double as indices into EventNames, so EventNames[step] gives
    /// "event_step". Adding an event means keeping both lists in the same order.
    /// </summary>
    public static class SequenceEventConstants
    {
        // NOTE!! these need to stay up with the enums for the exec function.
        public const int create = 0;
        public const int destroy = 1;
        public const int clean_up = 2;
        public const int step = 3;
        public const int begin_step = 4;
        public const int end_step = 5;
        public const int async_system = 6;
        public const int broadcast_message = 7;

        // These lazy strings are here to avoid having to type out a bunch of array indices by hand.
        private const string str_create = "event_create";
        private const string str_destroy = "event_destroy";
        private const string str_clean_up = "event_clean_up";
        private const string str_step = "event_step";
        private const string str_begin_step = "event_step_begin";
        private const string str_end_step = "event_step_end";
        private const string str_async_system = "event_async_system";
        private const string str_broadcast_message = "event_broadcast_message";

        /// <summary>
        /// The order must match the integer constants above: create is 0 through broadcast_message
        /// at 7.
        /// </summary>
        public static readonly string[] EventNames = new string[]
        {
            str_create, str_destroy, str_clean_up, str_step, str_begin_step, str_end_step, str_async_system, str_broadcast_message
        };
    }
}
