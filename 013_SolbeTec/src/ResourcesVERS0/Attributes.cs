/*
 * Three marker attributes with no members: CanInherit applies only to properties, while
 * UndoCollapse and UndoDisable apply to properties or fields. Any effect comes from code that
 * checks for them.
 */
using System;

namespace SolbeTec.Resources
{
    [AttributeUsage(AttributeTargets.Property)]
    public class CanInheritAttribute : Attribute
    {
    	public CanInheritAttribute()
    	{
    	}
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class UndoCollapseAttribute : Attribute
    {
        public UndoCollapseAttribute()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class UndoDisableAttribute : Attribute
    {
        public UndoDisableAttribute()
        {
        }
    }
}
