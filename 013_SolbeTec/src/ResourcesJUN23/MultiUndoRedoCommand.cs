/*
 * Groups several undo and redo commands so that they are undone and redone as one step, under one
 * description supplied by the caller. Undo and Redo walk Commands from first to last and call each
 * one in turn. Context is taken from the first command. The group reads and writes itself as JSON
 * together with its commands and description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Runtime.Serialization;

/// <summary>
///    Undo/Redo Commands for MULTIPLE commands (for copy pasting)
/// </summary>
namespace SolbeTec.ResourcesJUN23
{
    /// <summary>
    /// undo/redo command for when changing multiple properties at once
    /// </summary>
    [DataContract]
    public class MultiUndoRedoCommand : IUndoRedoCommand
    {
        /// <summary>
        /// Null when Commands is empty; a null Commands list makes FirstOrDefault throw.
        /// </summary>
        public ResourceBase Context
        {
            get
            {
                return Commands.FirstOrDefault()?.Context;
            }
        }

        /// <summary>
        /// Stored by reference, so later changes the caller makes to the list show up here.
        /// </summary>
        [DataMember]
        public IList<IUndoRedoCommand> Commands;
        [DataMember]
        public string Desc;

        DataVersion.SerialiseVersion version = new DataVersion.SerialiseVersion(1, 0);
        public MultiUndoRedoCommand()
        {
        }

        public MultiUndoRedoCommand(IList<IUndoRedoCommand> _commands, string _undoDescription)
        {
            Commands = _commands;
            Desc = _undoDescription;
        }

        public object Undo()
        {
            // Walks the commands from first to last, the same order that Redo uses.
            foreach (IUndoRedoCommand command in Commands)
            {
                command.Undo();
            }
			
            // Returns null, unlike the single commands, which return the changed object.
            return null;
        }

        public object Redo()
        {
            foreach (IUndoRedoCommand command in Commands)
            {
                command.Redo();
            }
			
			return null;
        }

        public string Description
        {
            get
            {
                return Desc;
            }
        }

        public ResourceLocator PropertyLocator
        {
            get
            {
                // A group has no single property, so this is null.
                return null;
            }
        }

        #region IJSONSerialise

        [DataMember]
        public string elementType
        {
            get
            {
                // Always empty; the setter discards any incoming value.
                return "";
            }
            set { }
        }

        [DataMember]
        public string resourceVersion
        {
            get
            {
                return version.ToString();
            }
        }

        public DataVersion.SerialiseVersion loadedVersion { get; set; }
        [DataMember, JsonProperty(Order = -10540)]
        public string resourceType
        {
            get
            {
                return GetType().Name;
            }
            set
            {
            }
        }

        public string Serialise()
        {
            return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
        }

        public object Deserialise(string _object)
        {
            // Returns a new group; this instance is not changed.
            return JsonConvert.DeserializeObject<MultiUndoRedoCommand>(_object, JSONSerialiseInfo.DefaultSettings);
        }

        public bool Populate(string _object)
        {
            try
            {
                JsonConvert.PopulateObject(_object, this, JSONSerialiseInfo.DefaultSettings);
                return true;
            }
            catch (Exception e)
            {
                MessageIO.ShowError(e.Message);
                return false;
            }
        }

        public string Upgrade(string _object)
        {
            return JsonConvert.SerializeObject(Newtonsoft.Json.Linq.JObject.Parse(_object), JSONSerialiseInfo.DefaultSettings);
        }

        public bool Verify(string _object)
        {
            string self = Serialise();
            return _object == self;
        }
        #endregion
    }
}
