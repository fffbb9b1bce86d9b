/*
 * A single query and response in an AI chat, with its timestamp, assistant name, AI level and a
 * user-set response flag. It implements IChangeable itself: setters notify its own watchers, and
 * changes and undo/redo hooks are forwarded to its Owner. That Owner is the entry list inside a
 * GMAIChatContent. The entry stores no author; it reads the content's name through that owner
 * chain.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesAUG23
{
    [DataContract]
    public class GMAIChatEntry : IChangeable
    {
        public enum eResponseFlag
        {
            None,
            Inaccurate,
            Unhelpful,
            Offensive
        }

        private string mTimestamp;
        private string mAssistant;
        private int mAILevel;
        private string mQuery;
        private string mResponse;
        private eResponseFlag mResponseFlag;

        [DataMember]
        public string timestamp
        {
            get
            {
                return Changeable.GetValue(mTimestamp);
            }
            set
            {
                Changeable.SetValueAndThrowChangeIn(value, ref mTimestamp, this, "timestamp", true);
            } 
        }

        public DateTime dateTime
        {
            get
            {
                // Uses the same invariant culture as the stored "G" timestamp; an unparsable or
                // null timestamp yields DateTime.MinValue.
                DateTime.TryParse(timestamp, System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.None, out DateTime dt);
                return dt;
            }
        }

        public string author
        {
            // Owner is the entry list and its Owner is the content resource, whose name is the
            // author id. The result is null if either link is missing.
            get { return (Owner?.Owner as ResourceBase)?.name; }
        }

        [DataMember]
        public string assistant
        {
            get
            {
                return Changeable.GetValue(mAssistant);
            }
            set
            {
                Changeable.SetValueAndThrowChangeIn(value, ref mAssistant, this, "assistant", true);
            }
        }

        [DataMember]
        public int aiLevel
        {
            get
            {
                return Changeable.GetValue(mAILevel);
            }
            set
            {
                Changeable.SetValueAndThrowChangeIn(value, ref mAILevel, this, "aiLevel", true);
            }
        }

        [DataMember]
        public string query
        {
            get
            {
                return Changeable.GetValue(mQuery);
            }
            set
            {
                Changeable.SetValueAndThrowChangeIn(value, ref mQuery, this, "query", true);
            }
        }

        [DataMember]
        public string response
        {
            get
            {
                return Changeable.GetValue(mResponse);
            }
            set
            {
                Changeable.SetValueAndThrowChangeIn(value, ref mResponse, this, "response", true);
            }
        }

        [DataMember]
        public eResponseFlag responseFlag
        {
            get
            {
                return Changeable.GetValue(mResponseFlag);
            }
            set
            {
                Changeable.SetValueAndThrowChangeIn(value, ref mResponseFlag, this, "responseFlag", true);
            }
        }

        /// <summary>
        /// True for any flag other than None, such as Inaccurate or Offensive.
        /// </summary>
        public Boolean IsFlagged => responseFlag != eResponseFlag.None;

        #region Watchable
        /// <summary>
        /// Maps a property name to the callbacks registered through StartWatchingForChange.
        /// Throw_Change notifies these before passing the change up to the owner.
        /// </summary>
        private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();


        #endregion
        #region IChangeable
        [InspectableIgnore]
        [UndoDisable]
        [IgnoreDataMember]
        public IChangeable Owner { get; set; }

        bool IChangeable.EventsSuppressed { get; set; }

        void IChangeable.PreUndo()
        {
            Owner?.PreUndo();
        }

        /// <summary>
        /// Undo and Redo return the entry itself. The Pre and Post hooks only pass the notice up to
        /// the owner, so the containing resource handles it.
        /// </summary>
        object IChangeable.Undo()
        {
            return this;
        }

        void IChangeable.PostUndo()
        {
            Owner?.PostUndo();
        }

        void IChangeable.PreRedo()
        {
            Owner?.PreRedo();
        }

        object IChangeable.Redo()
        {
            return this;
        }

        void IChangeable.PostRedo()
        {
            Owner?.PostRedo();
        }

        void IChangeable.StoreUndoCommand(IUndoCommand _cmd)
        {
            // A null command is dropped here rather than being passed up the owner chain.
            if(_cmd == null)
            {
                return;
            }
            Owner?.StoreUndoCommand(_cmd);
        }

        public void Throw_Change([CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
        {
            // Defaults the changed object to this entry, so owners further up receive the entry as
            // the source rather than themselves.
            _object ??= this;
            Changeable.ThrowChangeIn(watchedProperties, _property, _object);
            // _setDirty is passed up unchanged; the entry keeps no dirty state of its own.
            Owner?.Throw_Change(_property, _object, _setDirty);
        }

        void IChangeable.StartWatchingForChange(ChangedEventCallback _callback, string _property)
        {
            Changeable.StartWatchingForChangeIn(watchedProperties, _callback, _property);
        }

        void IChangeable.StopWatchingForChange(ChangedEventCallback _callback, string _property)
        {
            Changeable.StopWatchingForChangeIn(watchedProperties, _callback, _property);
        }

        #endregion

    }


}
