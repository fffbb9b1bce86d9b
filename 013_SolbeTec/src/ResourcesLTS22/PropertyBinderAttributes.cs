using System;

namespace SolbeTec.ResourcesLTS22
{
    /// <summary>
    /// Use this attribute to flag properties that should be forced to can-inherit
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class CanInheritAttribute : Attribute
    {
        /// <summary>
        /// Marker attribute with no data; only its presence on a property matters.
        /// </summary>
        public CanInheritAttribute() : base() { }

    }

    /// <summary>
    /// Use this attribute to flag properties that should be ignored by the undo system
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class UndoCollapseAttribute : Attribute
    {
        /// <summary>
        /// Marker only; applies to properties and fields.
        /// </summary>
        public UndoCollapseAttribute() : base() { }
    }

    /// <summary>
    /// Use this attribute to flag properties that should be ignored by the undo system
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class UndoDisableAttribute : Attribute
    {
        /// <summary>
        /// Marker only; applies to properties and fields.
        /// </summary>
        public UndoDisableAttribute() : base() { }
    }
}
