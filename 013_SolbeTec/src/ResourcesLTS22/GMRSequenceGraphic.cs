/*
 * A room item that draws a sequence asset with its own head position, rotation, scale, animation
 * speed and colour, and any of these can be taken from a matching item in the inherited layer.
 * Each getter returns the inherited item's value while inheritItemSettings is on and that item is
 * a sequence graphic. Each setter breaks inheritance first, then stores the local field with a
 * change notice. A listener on the referenced sequence re-raises its changes as changes of
 * sequenceId. UpdateInheritance finds the inherited item by name, and PostDeserialise attaches the
 * listener after load.
 */
using System.Runtime.Serialization;
using SolbeTec.Inspector23LTS22;
using SolbeTec.Resources;
using Newtonsoft.Json;

namespace SolbeTec.ResourcesLTS22
{
    [DataContract]
    public class GMRSequenceGraphic :
        GMRItem
    {
        /// <summary>
        /// Local values, which are read through GetValue only when the item is not inheriting. A
        /// new item starts with no sequence, head 0, rotation 0, and scale and speed of 1.
        /// </summary>
        private GMSequence mSequence = null;
        private float mHeadPosition = 0.0f;
        private float mRotation = 0.0f;
        private float mScaleX = 1.0f;
        private float mScaleY = 1.0f;
        private float mAnimationSpeed = 1.0f;
        private uint mColour = 0xffffffff;

        /// <summary>
        /// Null when there is no inherited item or it is not a sequence graphic; in that case every
        /// getter uses its local field.
        /// </summary>
        private GMRSequenceGraphic inheritedSequence => inheritedItem as GMRSequenceGraphic;

        [CanInherit]
        [InspectableAssetRef(typeof(GMSequence), "Inspector_AssetRefFW", Sticky = true, HasDefault = false, Order = 10)]
        [DataMember]
        [JsonConverter(typeof(ResourceLinkConverter))]
        public GMSequence sequenceId
        {
            get
            {
                if (inheritItemSettings &&
                    inheritedSequence != null)
                {
                    return inheritedSequence.sequenceId;
                }
                return this.GetValue(mSequence, nameof(sequenceId));
            }
            set
            {
                // Captured before any other step, so SetListener can detach from the sequence this
                // item referred to before the change.
                GMSequence origRes = mSequence;
                if (inheritedSequence != null)
                {
                    BreakInheritance();
                }
                DeleteOnNullId(value);
                this.UpdateResourceReference(value, ref mSequence, nameof(sequenceId));
                // Moves the change listener from the old sequence to the newly stored one, after
                // the reference has been updated.
                SetListener(origRes);
            }
        }

        private void SetListener(GMSequence old)
        {
            // Passes "name" as the property to watch. PostDeserialise calls this with old set to
            // null, when no earlier listener exists.
            SetReferencedResourceListener(old, mSequence, SequenceChanged, "name");
        }

        private void SequenceChanged(object _sender, string _property)
        {
            // Re-raises a sequence change under a dotted name such as sequenceId.name. The last
            // argument is false, which in the IChangeable Throw_Change signature is _setDirty.
            Throw_Change(nameof(sequenceId) + "." + _property, null, false);
        }

        [CanInherit]
        [Inspectable(
            "GraphicProperties_HeadPosition",
            Order = 200,
            Category = "Inspector_Category_Properties")]
        [DataMember]
        public float headPosition
        {
            get
            {
                if (inheritItemSettings &&
                    inheritedSequence != null)
                {
                    return inheritedSequence.headPosition;
                }
                return this.GetValue(mHeadPosition, nameof(headPosition));
            }
            set
            {
                if (inheritedSequence != null)
                {
                    BreakInheritance();
                }
                this.SetValueAndThrowChange(value, ref mHeadPosition, nameof(headPosition));
            }
        }

        [CanInherit]
        [DataMember]
        public float rotation
        {
            get
            {
                if (inheritItemSettings &&
                    inheritedSequence != null)
                {
                    return inheritedSequence.rotation;
                }
                return this.GetValue(mRotation, nameof(rotation));
            }
            set
            {
                if (inheritedSequence != null)
                {
                    BreakInheritance();
                }
                this.SetValueAndThrowChange(value, ref mRotation, nameof(rotation));
            }
        }


        [CanInherit]
        [DataMember]
        public float scaleX
        {
            get
            {
                if (inheritItemSettings &&
                    inheritedSequence != null)
                {
                    return inheritedSequence.scaleX;
                }
                return this.GetValue(mScaleX, nameof(scaleX));
            }
            set
            {
                if (inheritedSequence != null)
                {
                    BreakInheritance();
                }
                this.SetValueAndThrowChange(value, ref mScaleX, nameof(scaleX));
            }
        }

        [CanInherit]
        [DataMember]
        public float scaleY
        {
            get
            {
                if (inheritItemSettings &&
                    inheritedSequence != null)
                {
                    return inheritedSequence.scaleY;
                }
                return this.GetValue(mScaleY, nameof(scaleY));
            }
            set
            {
                if (inheritedSequence != null)
                {
                    BreakInheritance();
                }
                this.SetValueAndThrowChange(value, ref mScaleY, nameof(scaleY));
            }
        }

        /// <summary>
        /// The inspector offers 0 to 99 in steps of 0.1, so negative speeds fall outside this
        /// range, unlike the sprite graphic's range.
        /// </summary>
        [CanInherit]
        [InspectableRange(LocalisedName = "GraphicProperties_AnimationSpeed", Order = 210, MinRange = 0.0f, MaxRange = 99.0f, StepIncrement = 0.1f, Category = "Inspector_Category_Properties")]
        [DataMember]
        public float animationSpeed
        {
            get
            {
                if (inheritItemSettings &&
                    inheritedSequence != null)
                {
                    return inheritedSequence.animationSpeed;
                }
                return this.GetValue(mAnimationSpeed, nameof(animationSpeed));
            }
            set
            {
                if (inheritedSequence != null)
                {
                    BreakInheritance();
                }
                this.SetValueAndThrowChange(value, ref mAnimationSpeed, nameof(animationSpeed));
            }
        }

        [CanInherit]
        [Inspectable(
            "RoomProperties_Colour",
            Order = 150,
            CustomLayout = "Inspector_Colour",
            Category = "Inspector_Category_Properties")] // Properties tab, not Colour tab
        [DataMember]
        public uint colour
        {
            get
            {
                if (inheritItemSettings &&
                    inheritedSequence != null)
                {
                    return inheritedSequence.colour;
                }
                return this.GetValue(mColour, nameof(colour));
            }
            set
            {
                if (inheritedSequence != null)
                {
                    BreakInheritance();
                }
                this.SetValueAndThrowChange(value, ref mColour, nameof(colour));
            }
        }

        public override void UpdateInheritance()
        {
            // Returns unless the state is Active, matching the check in
            // GMRSpriteGraphic.
            if (ResourceState.Active != State)
            {
                return;
            }

            base.UpdateInheritance();
            // When no link is set yet, this looks for an item with the same name in the owner
            // layer's inherited layer. Find gives null if nothing matches, and the whole
            // expression is null if that layer is missing or is not an asset layer.
            if (inheritedItemId == null)
            {
                inheritedItemId = (OwnerLayer?.inheritedLayer as GMRAssetLayer)?.assets.Find((x) => { return x.name == name; });
            }
            // Turns inheritance on only when a link resolved and the owner layer inherits its
            // settings; nothing here turns it off.
            if (inheritedItem != null &&
                (OwnerLayer?.inheritLayerSettings ?? false))
            {
                inheritItemSettings = true;
            }
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);
            // Appends this item's m_refPatchList entries to the parent's list; with no parent they
            // stay only here.
            parent?.m_refPatchList.AddRange(m_refPatchList);
            // Attaches the name listener to the loaded sequence, with no previous sequence to
            // detach.
            SetListener(null);
        }
    }
}
