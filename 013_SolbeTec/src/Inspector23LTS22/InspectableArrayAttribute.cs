using System;
using System.Reflection;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace SolbeTec.Inspector23LTS22
{
    /// <summary>
    /// Array variant of InspectableAttribute that carries static add and remove callbacks for the
    /// array and whether its elements may be reordered.
    /// </summary>
    public class InspectableArrayAttribute : InspectableAttribute
    {
        /// <summary>
        /// A delegate indicating a method to call when adding a new
        /// element to the array.
        /// </summary>
        public readonly ArrayAdd AddElement;
        /// <summary>
        /// A delegate indicating a method to call when removing an
        /// element from the array.
        /// </summary>
        public readonly ArrayRemove RemoveElement;

        public bool AllowReorder { get; set; } = true;

        public InspectableArrayAttribute() : base() { }
        /// <summary>
        /// Copy constructor used by Copy; the delegates are shared with the source attribute rather
        /// than recreated.
        /// </summary>
        public InspectableArrayAttribute(InspectableArrayAttribute _attrib) : base(_attrib)
        {
            AddElement = _attrib.AddElement;
            RemoveElement = _attrib.RemoveElement;
            AllowReorder = _attrib.AllowReorder;
        }

        /// <summary>
        /// This overload passes a fixed order of 57 instead of the caller's line number, and leaves
        /// AddElement and RemoveElement null.
        /// </summary>
        public InspectableArrayAttribute(string _localisedname, string _localiseddescription, bool _allowReorder)
            : base(_localisedname, _localiseddescription, 57) 
        {
            AllowReorder = _allowReorder;
        }

        /// <summary>
        /// Initialises a new instance of the InspectableArrayAttribute class
        /// </summary>
        /// <param name="_localisedname">Localised name</param>
        /// <param name="_localiseddescription">Localised description</param>
        /// <param name="_add">The array's AddElement method</param>
        /// <param name="_remove">The array's RemoveElement method</param>
        /// <param name="_order">Inspector system generated layout order index</param>
        public InspectableArrayAttribute(string _localisedname, string _localiseddescription, object[] _add, object[] _remove,
            [CallerLineNumber] int _order = 0) :
                base(_localisedname, _localiseddescription, _order)
        {
            // Each of _add and _remove must hold a Type at index 0 and a static method name at
            // index 1; a shorter array or other element types throw during the cast or index.
            MethodInfo _addmethod = ((Type)_add[0]).GetMethod((string)_add[1], BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
            MethodInfo _deletemethod = ((Type)_remove[0]).GetMethod((string)_remove[1], BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);

            // Failing here, while the attribute is built, surfaces a misspelled method name as
            // soon as the attribute is read rather than on the first add or remove.
            if (_addmethod == null)
                throw new InvalidOperationException("ERROR in InspectableArrayAttribute setup: ArrayDelegate _add does not exist");
            else
                AddElement = (ArrayAdd)Delegate.CreateDelegate(typeof(ArrayAdd), _addmethod);

            if (_deletemethod == null)
                throw new InvalidOperationException("ERROR in InspectableArrayAttribute setup: ArrayDelegate _remove does not exist");
            else
                RemoveElement = (ArrayRemove)Delegate.CreateDelegate(typeof(ArrayRemove), _deletemethod);
        }

        public override InspectableAttribute Copy()
        {
            return new InspectableArrayAttribute(this);
        }
    }
}
