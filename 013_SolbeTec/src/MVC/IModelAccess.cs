/*
 * Shared read surface of a model: weakly held lifecycle, restore, change and replacement events, a
 * Guid identity and name, locked and deleted flags, its MVC level, a delete action, and its config
 * deltas for saving.
 */
using System;
using System.Collections.Generic;
using SolbeTec.Core.Utils;

namespace SolbeTec.MVC
{
    /// <summary>
    /// Extends ICloneable, so every implementer must also supply Clone.
    /// </summary>
    public interface IModelAccess : ICloneable
    {
        WeakEvent<DeleteEventCallback> OnDestroy { get; }
        WeakEvent<DeleteEventCallback> OnDispose { get; }
        WeakEvent<DeleteEventCallback> OnDelete { get; }
        WeakEvent<RestoreEventCallback> OnRestore { get; }
        WeakEvent<ChangedEventCallback> OnChange { get; }
        WeakEvent<ReplacedEventCallback> OnReplaced { get; }
        Guid id { get; }
        string modelName { get; }
        bool locked { get; }
        bool deleted { get; }
        eMVCLevel MVCLevel { get; }
        void Delete();

        /// <summary>
        /// The outer key is a string and the inner key a Guid, each pair leading to one
        /// ConfigDelta.
        /// </summary>
        Dictionary<string, Dictionary<Guid, ConfigDelta>> GetConfigDeltasForSave();
    }
}
