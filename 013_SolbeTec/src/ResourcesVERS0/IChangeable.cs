/*
 * Change tracking and undo or redo hooks, with an owner link, an event suppression flag and
 * per-property watchers.
 */
using System.Runtime.CompilerServices;

namespace SolbeTec.Resources
{
    public interface IChangeable
    {
        IChangeable Owner { get; set; }
        bool EventsSuppressed { get; set; }

        /// <summary>
        /// CallerMemberName fills _property with the calling member's name when it is omitted, so a
        /// property setter can call Throw_Change() with no arguments.
        /// </summary>
        void Throw_Change([CallerMemberName] string _property = null, object _object = null, bool _setDirty = true);
        void StartWatchingForChange(ChangedEventCallback _callback, string _property = null);
        void StopWatchingForChange(ChangedEventCallback _callback, string _property = null);
        void PreUndo();
        object Undo();
        void PostUndo();
        void PreRedo();
        object Redo();
        void PostRedo();
        void StoreUndoCommand(IUndoCommand _command);
    }
}
