/*
 * Serialisable, change-tracked keyframe value that clones itself and has a post-load hook given
 * the project and parent.
 */
namespace SolbeTec.Resources
{
    public interface IKeyframeData : IJSONSerialise, IChangeable
    {
        IKeyframeData Clone();

        void PostDeserialise(GMProject _project, ResourceBase _parent);

        ResourceBase GetResource();
    }
}
