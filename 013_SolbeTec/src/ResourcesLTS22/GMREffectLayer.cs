/*
 * An effect layer whose load steps are base deserialisation, an inheritance update, handing
 * reference patches to the parent and removal of bad references, in that order.
 */
using System.Collections.Generic;

namespace SolbeTec.ResourcesLTS22
{
    [System.Runtime.Serialization.DataContract]
    public class GMREffectLayer : GMRLayer, IResourceContainer
    {
        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);
            UpdateInheritance();
            parent?.m_refPatchList.AddRange(m_refPatchList);
            RemoveBadReferences();
        }
    }
}
