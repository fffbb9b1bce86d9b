/*
 * Adds only a load step to a base room layer: after base loading it updates inheritance, passes
 * reference patches to the parent and removes bad references.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using SolbeTec.Inspector23;
using SolbeTec.ResourcesAUG23.FastSerialisation;

namespace SolbeTec.ResourcesAUG23;

[DataContract]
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
