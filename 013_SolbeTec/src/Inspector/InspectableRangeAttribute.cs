using System;


namespace SolbeTec.Inspector
{
    /// <summary>
    /// Range is useful when we want to limit the value between a min and a max, while in inspector it will be represented by a slider. 
    /// </summary>
    public class InspectableRangeAttribute : InspectableAttribute
    {
        public float MinRange { get; set; }

        public float MaxRange { get; set; }

        private bool m_slider = false;
        public bool Slider { get => m_slider; set { m_slider = value; DataType = m_dataType; } }


        private eInspectorRangeType m_dataType = eInspectorRangeType.Float;
        private string m_customLayout;

        /// <summary>
        /// Changing this replaces CustomLayout only when CustomLayout still holds the value last
        /// set automatically; a layout set by hand is kept.
        /// </summary>
        public eInspectorRangeType DataType
        {
            get => m_dataType;
            set
            {
                m_dataType = value;
                // if customLayout is the auto set one, change it, otherwise leave it alone
                if (m_customLayout == CustomLayout)
                {
                    string layout;
                    if (value == eInspectorRangeType.Integer)
                        layout = Slider ? "Inspector_Range_Int" : "Inspector_Int32";
                    else
                        layout = Slider ? "Inspector_Range_Float" : "Inspector_Single";
                    CustomLayout = m_customLayout = layout;
                }
            }
        }

        public InspectableRangeAttribute()
        {
            MinRange = float.MinValue;
            MaxRange = float.MaxValue;
            // At this point m_customLayout and CustomLayout are both null, so this sets the Float
            // layout.
            DataType = eInspectorRangeType.Float;
            AutoGenerateName = false;
        }
        public InspectableRangeAttribute(InspectableRangeAttribute _attrib) : base(_attrib)
        {
            MinRange = _attrib.MinRange;
            MaxRange = _attrib.MaxRange;
            // The base copy has already set CustomLayout, so this only changes the layout when the
            // copy and the source held the same value.
            DataType = _attrib.DataType;
            Slider = _attrib.Slider;
        }

        public override InspectableAttribute Copy()
        {
            return new InspectableRangeAttribute(this);
        }
    }
}
