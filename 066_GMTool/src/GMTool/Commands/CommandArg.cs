namespace GMTool.Commands
{
    /// <summary>
    /// Represents an argument typically requested of the user as a parameter to a command
    /// </summary>
    public class CommandArg
    {
        /// <summary>
        /// Value starts empty, not at Default, until Reset is called.
        /// </summary>
        public virtual string Value { get; set; } = string.Empty;
        public virtual string ValueType { get; set; } = "string";
        public virtual string Default  { get; } = string.Empty;

        /// <summary>
        /// What to use for this value, if the user hasn't overridden it (using either DEFAULTS SET or REPL -set)
        /// </summary>
        public string UserDefault { get; set; }
        public string Description { get; } = string.Empty;
        public bool IsOptional { get; }

        /// <summary>
        /// Resert the value of this argument to the user overridden value (if any) or the Default (if no override)
        /// </summary>
        public void Reset()
        {
            // A user override wins. A null UserDefault falls back to the coded Default.
            Value = UserDefault ?? Default;
        }

        /// <summary>
        /// Returns a mandotory argument - that is one the user hast type in to proceed with the command
        /// </summary>
        /// <param name="_description">Help text to display to help the user understand what to paste here</param>
        /// <returns>A mandatory argument instance</returns>
        public static CommandArg Mandatory(string _description)
            => new CommandArg(_description);

        /// <summary>
        /// Returns an optional argument - that is one the user are not forced to supply
        /// </summary>
        /// <param name="_description">Help text to display to help the user understand what to paste here</param>
        /// <returns>An optional argument instance</returns>
        public static CommandArg Optional(string _description)
            => new CommandArg(_description, true);

        /// <summary>
        /// Returns an optional argument - that is one the user are not forced to supply - with a default value
        /// that is be used unless overridden
        /// </summary>
        /// <param name="_description">Help text to display to help the user understand what to paste here</param>
        /// <param name="_default">Default for this optional property</param>
        /// <returns>An optional argument instance with a default</returns>
        public static CommandArg Optional(string _description, string _default)
            => new CommandArg(_description, true, _default);

        /// <summary>
        /// Returns an argument based on a boolean flag - circumstances where the user is requested the value
        /// for a given feature, but may not want to add a param e.g. --delete-source-file vs
        /// --delete-source-file TRUE.
        /// </summary>
        /// <param name="_description">Help text to display to help the user understand what to paste here</param>
        /// <returns>A new flag command arg</returns>
        public static FlagCommandArg Flag(string _description)
            => new FlagCommandArg(_description);

        /// <summary>
        /// Protected, so instances come from the factory methods. A mandatory argument gets an
        /// empty Default.
        /// </summary>
        protected CommandArg(string _description, bool _optional = false, string _default = "")
        {
            Default = _default;
            Description = _description;
            IsOptional = _optional;
        }
    }
}
