/*
 * Walks every keyframe in a track's keyframe store and each channel of each keyframe. Every
 * embedded resource id found in the channel values is added to the track's owned resources. A null
 * store or a null keyframe list leaves the track unchanged.
 */
using SolbeTec.MVC;
using SolbeTec.MVC.Sequences;
namespace SolbeTec.MVCFormat
{
    internal static class GMTracks
    {
        public static void PostCloneBaseTrack(GMBaseTrack_Model track, IKeyframeStore keyframes)
        {
            var instanceKeyframes = keyframes;
            if (instanceKeyframes != null && instanceKeyframes.GetKeyframes() != null)
            {
                foreach (var keyframe in instanceKeyframes.GetKeyframes())
                {
                    foreach (var channel in keyframe.GetChannels())
                    {
                        var keyframedata = keyframe.GetValue(channel);
                        var resourceidlist = keyframedata.GetEmbeddedResourceIds();
                        // Channels whose value reports no embedded ids are skipped.
                        if (resourceidlist != null)
                        {
                            foreach (var resourceid in resourceidlist)
                            {
                                track.addOwnedResource(resourceid);
                            }
                        }
                    }
                }
            }
        }
    }
}
