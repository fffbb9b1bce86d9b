/*
 * A parameter track whose keyframe store holds boolean keyframes. After loading it runs
 * PostDeserialise on each keyframe with this track as owner, and it sets the store's Owner to this
 * track. Its constructor assigns the same default name, "variable", that the GMParameterTrack
 * constructor already set.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json.Linq;

namespace SolbeTec.ResourcesLTS22
{
    [DataContract]
    public class GMBoolTrack : GMParameterTrack
    {
        //Serialised data
        #region Serialised Data

        KeyframeStore<BoolKeyframe> mKeyframes = new KeyframeStore<BoolKeyframe>();

        #endregion

        //Constructors
        #region Constructors
        public GMBoolTrack()
        {
            name = "variable";
        }
        #endregion

        //Public Properties Accessors
        #region Public Properties
        
        [DataMember]
        public KeyframeStore<BoolKeyframe>	keyframes
        {
            get { return GetValue(mKeyframes); }
            set { SetValueAndAlwaysThrowChange(value, ref mKeyframes); }
        }

        #endregion

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);

            var kfs = keyframes.GetKeyframes();
            if (kfs != null)
            {
                foreach (var kf in kfs)
                    kf.PostDeserialise(_project, this);
            }
        }

        #region Serialisation

        protected override void SetIChangeableOwners()
        {
            base.SetIChangeableOwners();

            if (keyframes != null)
            {
                keyframes.Owner = this;
            }
        }

        #endregion
    }
}
