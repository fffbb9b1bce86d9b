using System.Linq;
using System.Reflection;

namespace SolbeTec.ResourcesNOV23;

/// <summary>
/// This command is used to remove repeated change commands from a list. Typical use case is dragging sliders.
/// 
/// Say you have actions:
/// 1. Change property from x to y, locator1
/// 2. Change property from y to z, locator2  (same locator as 1)
/// 3. Change property from z to aa, locator1 (same as 1 & 2)
/// 
/// And this script is called on 3 then 1 & 2 will be removed leaving
/// 1. Change property from x to aa, locator1.
/// 
/// This is triggered by setting a property of an object which is as follows
/// 
/// myobject.Undo.Disable();
/// myobject.Property = x;
/// myobject.Undo.Enable();
/// myobject.Property = y; //collapse operation
/// </summary>
public class CollapseRepeatedUndoCommand : IUndoStackCommand
{
  private int mStart;

  public ResourceBase? Context => throw new System.InvalidOperationException();

  public string Description => "Collapsed multiple undo commands";

  public CollapseRepeatedUndoCommand(int start = 0) {
    mStart = start;
  }

  /// <summary>
  /// Merges the run of property commands that follow mStart and share its property locator into the
  /// command at mStart.
  /// </summary>
  public void Perform(UndoStackContext context) {
    if (mStart >= context.Stack.Count)
      return;

    // Ignore if we are not a change property action
    if (context.Stack[mStart] is not IPropertyUndoCommand propertyAction)
      return;

    System.Tuple<object, PropertyInfo>? linkedProperty = propertyAction.PropertyLocator.GetProperty();

    // Find first similar locator
    int lastIndex = mStart;
    // The scan starts at the entry after mStart and stops at the first non-property command or at a different
    // property.
    for (int i = mStart + 1; i < context.Stack.Count; ++i) {
      if (context.Stack[i] is not IPropertyUndoCommand propertyAction2) {
        break;
      }

      System.Tuple<object, PropertyInfo>? linkedProperty2 = propertyAction2.PropertyLocator.GetProperty();

      // If different, we dont want to merge so break
      // NOTE - this signifies a change in the changeable so we have to collapse back to this point when an undo occurs
      // and the considered signed is the last one before a change in locators. There has to be an action before which is a change in locators
      if (!ReferenceEquals(linkedProperty, linkedProperty2)) {
        break;
      }

      lastIndex = i;
    }

    // Collapse actions by setting the last value and dropping the ones inbetween
    if (lastIndex > mStart) {
      if (context.Stack[lastIndex] is not IPropertyUndoCommand finalChangedProperty)
        return;

      // The kept command takes IFrom from the last merged command, so one undo covers the whole
      // run.
      propertyAction.IFrom = finalChangedProperty.IFrom;
      // Remove actions inbetween but leave original
      context.Stack.RemoveRange(mStart + 1, lastIndex - mStart);

      // Will preform the last action here, and leave this one popped (so when we move forward once, the full change is made because its already set)
      context.Index = 0;
    }
  }
}
