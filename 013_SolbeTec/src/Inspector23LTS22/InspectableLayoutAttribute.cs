/*
 * Class-level marker with one setting, FillLayout, which is false unless set by name.
 */
using System;

namespace SolbeTec.Inspector23LTS22
{
    [AttributeUsage(AttributeTargets.Class)]
    public class InspectableLayoutAttribute : Attribute
    {
        public bool FillLayout;

        public InspectableLayoutAttribute() : base()
        {
        }
    }
}
