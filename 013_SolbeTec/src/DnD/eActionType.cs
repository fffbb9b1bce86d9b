using System;

namespace SolbeTec.DnD.Definitions
{
    /// <summary>
    /// What a visual action is in the flow of the code (no file declares it; written from its callers): the block rules
    /// (an else goes only inside an if, an end follows a block that takes one, a break needs a condition around it) and
    /// the chains a block shows (its true and false branches).
    /// </summary>
    [Flags]
    public enum eActionType
    {
        None = 0,
        /// <summary>An if: its blocks run when it holds; only an else goes directly inside it.</summary>
        If = 1 << 0,
        Else = 1 << 1,
        /// <summary>Any condition (an if, a loop's test): a break may sit inside it.</summary>
        Condition = 1 << 2,
        End = 1 << 3,
        /// <summary>A block an End must follow.</summary>
        EndLast = 1 << 4,
        ControlFlow_Break = 1 << 5,
        /// <summary>A block holding other blocks in its chain.</summary>
        BEGIN_GROUP = 1 << 6,
        COMBINED_NODE = 1 << 7,
        CodeTrue = 1 << 8,
        CodeFalse = 1 << 9,
        IsChainTrue = 1 << 10,
        IsChainFalse = 1 << 11,
    }
}
