using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using SolbeTec.Inspector23;
using GMSCLibrary23;

namespace SolbeTec.ResourcesJUN23
{
    /// <summary>
    /// Adds only the post-deserialise steps: refresh inheritance, pass reference patches to the
    /// parent, then remove bad references.
    /// </summary>
    [DataContract]
    public class GMREffectLayer : GMRLayer, IResourceContainer
    {
        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);
            /** It has been made into a function to allow each layer type to have its own seperate override
                for updating inheritance as they each have unique assets which have further children.
            */
            UpdateInheritance();
            parent?.m_refPatchList.AddRange(m_refPatchList);
            RemoveBadReferences();
        }
    }
}
