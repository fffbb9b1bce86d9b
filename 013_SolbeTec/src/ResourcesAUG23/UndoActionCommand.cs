/*
 * Wraps a pair of caller-supplied delegates as an undo command: Undo and Redo each run the
 * matching delegate and return the stored focus object.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Resources;
using SolbeTec;
using SolbeTec.ResourcesAUG23;
using SolbeTec.Resources;
using SolbeTec.Project;
using Encoding = System.Text.Encoding;

namespace SolbeTec.ResourcesAUG23
{
  public class UndoActionCommand : IUndoRedoCommand, IUndoCommand
  {
    private readonly string mDescription;
    private UndoFocus mObject;
    private Action UndoAction;
    private Action RedoAction;

    /// <summary>
    /// The context is the first id of the focus, or null when mObject is null or Ids is empty.
    /// </summary>
    public ResourceBase Context => this.mObject?.Ids.FirstOrDefault<ResourceBase>();

    /// <summary>
    /// The delegates are not checked here; a null one makes the matching Undo or Redo call throw
    /// NullReferenceException.
    /// </summary>
    public UndoActionCommand(string _description, UndoFocus _object, Action _undo, Action _redo)
    {
      this.mDescription = _description;
      this.mObject = _object;
      this.UndoAction = _undo;
      this.RedoAction = _redo;
    }

    public object Undo()
    {
      this.UndoAction();
      return (object) this.mObject;
    }

    public object Redo()
    {
      this.RedoAction();
      return (object) this.mObject;
    }

    public string Description => this.mDescription;

    public ResourceLocator PropertyLocator => (ResourceLocator) null;

    /// <summary>
    /// Json.NET's ShouldSerialize naming convention reads this and leaves Description out of
    /// serialised output.
    /// </summary>
    public bool ShouldSerializeDescription() => false;
  }
}
