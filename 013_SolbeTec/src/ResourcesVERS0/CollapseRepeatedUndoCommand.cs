/*
 * Merges a run of neighbouring property undo commands on an undo stack that all target the same
 * property into one entry. Perform starts at the stored index and scans forward while each entry
 * is an IPropertyUndoCommand whose located property equals the first one's. It then copies IFrom
 * from the last entry in the run into the first, removes the others and sets the stack index to 0.
 */
using System;

namespace SolbeTec.Resources
{
    /// <summary>
    /// The IUndoCommand class used by IUndoRedo
    /// </summary>
    public class CollapseRepeatedUndoCommand : IUndoStackCommand
    {
        int mStart;

        public ResourceBase Context
        {
            // This command has no resource context, so reading Context always throws.
            get { throw new InvalidOperationException(); }
        }

        public String Description
        {
            get { return "Collapsed multiple undo commands"; }
        }

        public CollapseRepeatedUndoCommand( int start = 0)
        {
            mStart = start;
        }

        /// <summary>
        /// Perform the undo stack operation
        /// </summary>
        /// <param name="context"></param>
        public void Perform(UndoStackContext context)
        {
            // If the start index is past the end, or the entry there is not a property command,
            // the stack is left untouched.
            if (mStart >= context.Stack.Count)
                return;
            var cmd1 = context.Stack[mStart] as IPropertyUndoCommand;
            if (cmd1 == null)
                return;
            var prop = cmd1.PropertyLocator.GetProperty();


            int last = mStart;
            // The scan starts at mStart + 1, so the run is counted from the command at mStart.
            for (int i = mStart + 1; i < context.Stack.Count; i++)
            {
                var cmd2 = context.Stack[i] as IPropertyUndoCommand;
                if (cmd2 == null)
                    break;

                var prop2 = cmd2.PropertyLocator.GetProperty();
                // Properties are compared with object.Equals. The first entry that is not a
                // property command, or that targets a different property, ends the run.
                if (!Equals(prop, prop2))
                    break;
                last = i;
            }

            // Example: with mStart 0 and entries 0 to 3 all on one property, last is 3. Entry 0
            // takes entry 3's IFrom, and RemoveRange(1, 3) drops entries 1 to 3.
            if (last > mStart)
            {
                var cmdB = context.Stack[last] as IPropertyUndoCommand;
                if (cmdB == null)
                    return;
                cmd1.IFrom = cmdB.IFrom;
                context.Stack.RemoveRange(mStart + 1, last - mStart);
                context.Index = 0;
            }
        }
    }
}
