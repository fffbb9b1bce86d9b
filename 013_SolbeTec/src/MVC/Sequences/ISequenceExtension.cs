/*
 * Extension point for sequences: an extension says whether it adds track or keyframe types,
 * creates tracks and keyframe data for types or values it supports, and can fill a track's context
 * menu.
 */
using System;

namespace SolbeTec.MVC.Sequences
{
    public interface ISequenceExtension
    {
        bool HasContextMenu { get; }

        bool IntroducesNewTrack { get; }

        Type[] IntroducedTracks { get; }

        bool SupportsTypeAsTrack(Type _type);

        MVCFormat.GMBaseTrack_Model CreateTrack(Type _type);

        bool IntroducesNewKeyframe { get; }

        bool SupportsTypeAsKeyframe(Type _type);

        IKeyframeData CreateKeyframe(object _value);

        Type GetKeyframeType(object _value);

        void OnTrackContextMenu(
            MVCFormat.GMBaseTrack_Controller track,
            ContextMenu _menu,
            IWindowInterface _interface
        );
    }
}
