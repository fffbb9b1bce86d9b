/*
 * Inspector attribute for array members that carries two static callbacks, one to add and one to
 * remove an element, plus a flag for whether reordering is allowed. Only the constructor that
 * resolves the callbacks by reflection sets them, so the parameterless and three-argument
 * constructors leave both null. Copy goes through the copy constructor, so the delegates and
 * AllowReorder are kept along with the base settings.
 */
using System;
using System.Reflection;

namespace SolbeTec.Inspector
{
    public class InspectableArrayAttribute : InspectableAttribute
    {
        public readonly ArrayAdd AddElement;
        public readonly ArrayRemove RemoveElement;
        public bool AllowReorder { get; set; } = true;
        public InspectableArrayAttribute() { }
        public InspectableArrayAttribute(InspectableArrayAttribute _attrib) : base(_attrib)
        {
            AddElement = _attrib.AddElement;
            RemoveElement = _attrib.RemoveElement;
            AllowReorder = _attrib.AllowReorder;
        }
        public InspectableArrayAttribute(string _localisedname, string _localiseddescription, bool _allowReorder) : base(_localisedname, _localiseddescription, 59)
        {
            AllowReorder = _allowReorder;
        }
        /// <summary>
        /// Each of _add and _remove is read as a Type at index 0 and a method name string at index
        /// 1, and only static methods, public or not, are searched. The order defaults to the
        /// caller's line number, so these attributes sort in the order they are written.
        /// </summary>
        public InspectableArrayAttribute(string _localisedname, string _localiseddescription, object[] _add, object[] _remove, [System.Runtime.CompilerServices.CallerLineNumber] int _order = 0) : base(_localisedname, _localiseddescription, _order)
        {
            MethodInfo addMethod = ((Type)_add[0]).GetMethod((string)_add[1], BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            MethodInfo removeMethod = ((Type)_remove[0]).GetMethod((string)_remove[1], BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            // A method that is not found throws InvalidOperationException while the attribute is
            // being built; a method that is found but does not fit the delegate type makes
            // Delegate.CreateDelegate throw instead.
            if (addMethod == null)
            {
                throw new System.InvalidOperationException("ERROR in InspectableArrayAttribute setup: ArrayDelegate _add does not exist");
            }
            AddElement = (ArrayAdd)Delegate.CreateDelegate(typeof(ArrayAdd), addMethod);
            if (removeMethod == null)
            {
                throw new System.InvalidOperationException("ERROR in InspectableArrayAttribute setup: ArrayDelegate _remove does not exist");
            }
            RemoveElement = (ArrayRemove)Delegate.CreateDelegate(typeof(ArrayRemove), removeMethod);
        }
        public override InspectableAttribute Copy()
        {
            return new InspectableArrayAttribute(this);
        }
    }
}
