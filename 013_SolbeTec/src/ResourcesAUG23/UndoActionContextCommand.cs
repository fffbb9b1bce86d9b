/*
 * Undo command that hands a stored context object and a focus to caller-supplied delegates on Undo
 * and Redo, and returns the focus from both.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Resources;
using SolbeTec;
using SolbeTec.ResourcesAUG23.Modifications;
using SolbeTec.ResourcesAUG23;
using SolbeTec.Resources;
using SolbeTec.Project;
using Encoding = System.Text.Encoding;

namespace SolbeTec.ResourcesAUG23
{
  public sealed class UndoActionContextCommand : IUndoRedoCommand, IUndoCommand
  {
    private readonly object mContext;
    private readonly UndoFocus mFocus;
    private readonly ContextAction UndoAction;
    private readonly ContextAction RedoAction;

    /// <summary>
    /// Null when the focus has no ids, since FirstOrDefault then returns the default.
    /// </summary>
    public ResourceBase Context => this.mFocus?.Ids.FirstOrDefault<ResourceBase>();

    public string Description { get; }

    public UndoActionContextCommand(
      string _description,
      UndoFocus _focus,
      object _context,
      ContextAction _undo,
      ContextAction _redo)
    {
      // Rejecting a null focus here means the delegates and the Undo and Redo results always get a
      // non-null focus.
      if (_focus == null)
        throw new Exception("Focus is null");
      this.Description = _description;
      this.mContext = _context;
      this.mFocus = _focus;
      this.UndoAction = _undo;
      this.RedoAction = _redo;
    }

    public object Undo()
    {
      this.UndoAction(this.mContext, this.mFocus);
      return (object) this.mFocus;
    }

    public object Redo()
    {
      this.RedoAction(this.mContext, this.mFocus);
      return (object) this.mFocus;
    }

    public ResourceLocator PropertyLocator => (ResourceLocator) null;

    /// <summary>
    /// Keeps Description out of Json.NET output by the ShouldSerialize naming convention.
    /// </summary>
    public bool ShouldSerializeDescription() => false;
  }
}
