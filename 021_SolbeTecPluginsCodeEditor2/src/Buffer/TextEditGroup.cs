/*
 * Groups one undo step: its edit info plus the ordered operations applied together.
 */
using SolbeTec.Plugins.CodeEditor2;


namespace SolbeTec.Plugins.CodeEditor2.Buffer;

public class TextEditGroup
{
    public TextEditOp[] EditOps;
    public TextEditInfo EditInfo { get; }

    public TextEditGroup(TextEditInfo _info)
    {
        EditInfo = _info;
    }
}
