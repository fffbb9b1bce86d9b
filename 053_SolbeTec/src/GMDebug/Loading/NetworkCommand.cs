namespace SolbeTec.GMDebug.Loading
{
    /// <summary>
    /// Four-letter codes that open a packet from the game which is not a command result, read as a
    /// u32 with the first letter in the high byte (like the layout's chunk names).
    /// </summary>
    internal enum NetworkCommand : uint
    {
        /// <summary>"PGLO": the game layout, the answer to eGetGameData.</summary>
        PGLO = 0x50474C4F
    }
}
