namespace GMTool.Commands
{
    /// <summary>
    /// This provides a commandarg where the request is NOT for a value, but an instruction to set the value FALSE or TRUE.
    /// In the sense of a CLI option e.g. DEL --file-to-delete=file.txt --delete-source-file vs.
    /// DEL --file-to-delete=file.txt --delete-source-file=TRUE or something vile like
    /// DEL --file-to-delete=file.txt --delete-source-file --value=TRUE.
    /// </summary>
    public class FlagCommandArg : CommandArg
    {
        /// <summary>
        /// Reported as boolean so help and clients can tell flags apart from string arguments.
        /// </summary>
        public override string ValueType { get; set; } = "boolean";

        /// <summary>
        /// True when the value of the flag is TRUE; the default value is FALSE.
        /// </summary>
        public bool IsSet => Value == "TRUE";

        /// <summary>
        /// Flags are always optional and default to "FALSE". IsSet needs exactly "TRUE",
        /// case-sensitive.
        /// </summary>
        public FlagCommandArg(string _description) : base(_description, true, "FALSE")
        {
        }
    }
}
