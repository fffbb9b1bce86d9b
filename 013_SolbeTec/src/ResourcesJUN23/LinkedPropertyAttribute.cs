/*
 * Marker attribute for properties, with no members, so only its presence counts.
 */
using System;

namespace SolbeTec.ResourcesJUN23
{
    [AttributeUsage(AttributeTargets.Property)]
    public class LinkedPropertyAttribute : Attribute
    {
    }
}
