/*
 * Two undo commands that store caller-supplied undo and redo delegates, run them on request and
 * return the UndoFocus they were built with. The context variant also passes a stored context
 * object and the focus into each delegate, and it rejects a null focus when it is constructed.
 * Neither has a property locator, and their ShouldSerializeDescription methods tell Newtonsoft's
 * serialiser to leave Description out.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolbeTec.Utils.Serialisation.JSONSerialisationImplementation;

namespace SolbeTec.ResourcesNOV23;

public class UndoActionCommand : IUndoRedoCommand
{
  private readonly string mDescription;
  private UndoFocus mObject;
  private Action UndoAction;
  private Action RedoAction;

  /// <summary>
  /// The first resource in the focus's Ids, or null when the focus is null or Ids is empty.
  /// </summary>
  public ResourceBase Context => mObject?.Ids.FirstOrDefault();

  public UndoActionCommand(string _description, UndoFocus _object, Action _undo, Action _redo) {
    mDescription = _description;
    mObject = _object;
    UndoAction = _undo;
    RedoAction = _redo;
  }

  public object Undo() {
    UndoAction.Invoke();
    return mObject;
  }

  public object Redo() {
    RedoAction.Invoke();
    return mObject;
  }

  public string Description => mDescription;

  public ResourceLocator? PropertyLocator => null;

  public bool ShouldSerializeDescription() {
    return false;  // don't serialize description
  }
}

public sealed class UndoActionContextCommand : IUndoRedoCommand
{
  private readonly object mContext;
  private readonly UndoFocus mFocus;
  private readonly ContextAction UndoAction;
  private readonly ContextAction RedoAction;

  public ResourceBase? Context => mFocus?.Ids.FirstOrDefault();

  public string Description { get; }

  public ResourceLocator? PropertyLocator => null;

  public bool ShouldSerializeDescription() {
    return false;  // don't serialize description
  }

  public UndoActionContextCommand(string _description, UndoFocus _focus, object _context, ContextAction _undo, ContextAction _redo) {
    // Rejected here because Undo and Redo pass the focus to both delegates and return it.
    if (_focus == null)
      throw new Exception("Focus is null");
    Description = _description;
    mContext = _context;
    mFocus = _focus;
    UndoAction = _undo;
    RedoAction = _redo;
  }

  public object Undo() {
    UndoAction.Invoke(mContext, mFocus);
    return mFocus;
  }

  public object Redo() {
    RedoAction.Invoke(mContext, mFocus);
    return mFocus;
  }
}
