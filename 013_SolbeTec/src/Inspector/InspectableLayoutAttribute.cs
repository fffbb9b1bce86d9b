/*
 * Class-level layout marker whose public FillLayout flag starts false.
 */
using System;

namespace SolbeTec.Inspector
{
    [AttributeUsage(AttributeTargets.Class)]
    public class InspectableLayoutAttribute : Attribute
    {
        public bool FillLayout = false;
        public InspectableLayoutAttribute()
        {

        }
    }
}
