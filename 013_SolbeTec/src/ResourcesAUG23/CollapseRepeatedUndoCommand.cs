/*
 * Merges a run of adjacent property undo commands on the undo stack into the first command of that
 * run. The run starts at index mStart and grows while each following entry locates the same object
 * and property. Perform copies the last entry's IFrom into the first command, removes the merged
 * entries and sets the stack index back to 0.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using SolbeTec;
using SolbeTec.ResourcesAUG23.Modifications;
using SolbeTec.ResourcesAUG23;
using SolbeTec.Resources;
using SolbeTec.Project;
using Encoding = System.Text.Encoding;

namespace SolbeTec.ResourcesAUG23
{
  public class CollapseRepeatedUndoCommand : IUndoStackCommand, IUndoCommand
  {
    private int mStart;

    /// <summary>
    /// This command has no resource context, so reading Context always throws.
    /// </summary>
    public ResourceBase Context => throw new InvalidOperationException();

    public string Description => "Collapsed multiple undo commands";

    public CollapseRepeatedUndoCommand(int start = 0) => this.mStart = start;

    public void Perform(UndoStackContext context)
    {
      if (this.mStart >= context.Stack.Count)
        return;
      if (!(context.Stack[this.mStart] is IPropertyUndoCommand firstCommand))
        return;
      Tuple<object, PropertyInfo> firstProperty = firstCommand.PropertyLocator.GetProperty();
      int lastIndex = this.mStart;
      // Equals(firstProperty, ...) compares the Tuple contents, so the run extends whenever
      // GetProperty locates the same object and property.
      for (int index = this.mStart + 1; index < context.Stack.Count && context.Stack[index] is IPropertyUndoCommand command && Equals(firstProperty, command.PropertyLocator.GetProperty()); ++index)
        lastIndex = index;
      // With mStart 0 and no matching entry after it, lastIndex stays 0 and the stack is left as
      // it was.
      if (lastIndex <= 0 || !(context.Stack[lastIndex] is IPropertyUndoCommand lastCommand))
        return;
      firstCommand.IFrom = lastCommand.IFrom;
      // With mStart 2 and matches at 3 and 4, lastIndex is 4 and RemoveRange(3, 2) drops entries 3
      // and 4.
      context.Stack.RemoveRange(this.mStart + 1, lastIndex - this.mStart);
      context.Index = 0;
    }
  }
}
