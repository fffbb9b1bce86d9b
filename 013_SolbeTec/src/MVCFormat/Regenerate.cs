using System;

namespace SolbeTec.MVCFormat
{
    /// <summary>
    /// An attribute to allow regeneration of properties to create connections regardless of whether the model actually changed it's value or not
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class Regenerate : System.Attribute
    {
        public Regenerate()
        {
        }
    }
}
