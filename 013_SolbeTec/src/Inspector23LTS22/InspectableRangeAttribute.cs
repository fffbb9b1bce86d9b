/*
 * Inspector attribute for a numeric member with limits, which picks CustomLayout from DataType and
 * Slider until some other layout is assigned.
 */
namespace SolbeTec.Inspector23LTS22
{
    public class InspectableRangeAttribute : InspectableAttribute
    {
        /// <summary>
        /// Last layout this class chose itself; once it no longer matches CustomLayout, an outside
        /// value was assigned and automatic picking stops.
        /// </summary>
        private string m_customLayout;

        public float MinRange { get; set; }
        public float MaxRange { get; set; }
        private bool m_slider;
        public bool Slider
        {
            get { return m_slider; }
            set { m_slider = value; DataType = m_dataType; }
        }

        private eInspectorRangeType m_dataType = eInspectorRangeType.Float;
        public eInspectorRangeType DataType
        {
            get { return m_dataType; }
            set {
                m_dataType = value;
                // Example: the default constructor gives Float with no slider, so
                // Inspector_Single; setting Slider = true afterwards runs this again and yields
                // Inspector_Range_Float.
                if (m_customLayout == CustomLayout)
                {
                    // Slider is read at this point; the Slider setter reapplies DataType so the
                    // layout follows a later Slider change, e.g. "Inspector_Range_Float" for Float.
                    CustomLayout = m_customLayout = value switch {
                        eInspectorRangeType.Int => Slider ? "Inspector_Range_Int" : "Inspector_Int32",
                        _ => Slider ? "Inspector_Range_Float" : "Inspector_Single"
                    };
                }
            }
        }

        /// <summary>
        /// Initialises a new instance of the InspectableRangeAttribute class.
        /// </summary>
        public InspectableRangeAttribute() : base()
        {
            MinRange = float.MinValue;
            MaxRange = float.MaxValue;
            DataType = eInspectorRangeType.Float;
            AutoGenerateName = false;
        }

        /// <summary>
        /// CustomLayout comes from the base copy while m_customLayout is still null, so the copied
        /// layout is kept and not derived again.
        /// </summary>
        public InspectableRangeAttribute(InspectableRangeAttribute _attrib) : base(_attrib)
        {
            MinRange = _attrib.MinRange;
            MaxRange = _attrib.MaxRange;
            DataType = _attrib.DataType;
            Slider = _attrib.Slider;
        }

        public override InspectableAttribute Copy()
        {
            return new InspectableRangeAttribute(this);
        }
    }

}
