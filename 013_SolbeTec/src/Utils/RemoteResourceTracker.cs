using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using SolbeTec.Resources;

namespace SolbeTec.Utils
{
    /// <summary>
    /// The resources of other projects (prefab libraries) that the open project links to, for the editors that
    /// list them beside its own (no file declares it; written from its callers). An editor showing them notes its
    /// interest each frame; when the linked resources have changed since, the registered callbacks run.
    /// </summary>
    public static class RemoteResourceTracker
    {
        private static readonly List<Action> ms_callbacks = new List<Action>();
        private static ImmutableArray<ResourceBase> ms_known = ImmutableArray<ResourceBase>.Empty;

        public static void RegisterCallback(Action _callback) => ms_callbacks.Add(_callback);

        public static void UnregisterCallback(Action _callback) => ms_callbacks.Remove(_callback);

        /// <summary>The linked resources of other projects, for the editor (_interested).</summary>
        public static ImmutableArray<ResourceBase> GetRemoteResources(object _interested)
        {
            return ms_known = Current();
        }

        public static void NotifyInterest()
        {
            var current = Current();
            if (current.SequenceEqual(ms_known))
                return;
            ms_known = current;
            foreach (var callback in ms_callbacks.ToList())
                callback();
        }

        private static ImmutableArray<ResourceBase> Current() =>
            ProjectManager.Current?.FindRemoteResources().Distinct().ToImmutableArray() ?? ImmutableArray<ResourceBase>.Empty;
    }
}
