using System;
using System.Reflection;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SolbeTec.Inspector23LTS22
{
    #region Inspector Attributes

    /// <summary>
    /// An attribute for the Inspector used to specify that an
    /// enumerated type can accept flag values without default.
    /// (Add no attribute to an enum type to stop the Inspector
    /// asserting if the 'none' value isn't present.)
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum)]
    public class InspectorFlagDefaultAttribute : Attribute
    {
        public InspectorFlagDefaultAttribute()
        {
        }
    }

    /// <summary>
    /// An attribute for the Inspector used to specify that class properties 
    /// will be inspected. Add this to your class definition in combination
    /// with the [Inspectable] member attribute to produce an Inspector display
    /// of a given class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class InspectableClassAttribute : Attribute
    {
        public InspectableClassAttribute() : base() { }
    }


    /// <summary>
    /// An attribute for the Inspector UI system, indicating that a
    /// property should be treated in a special way.
    /// Use in combination with the [InspectableClass] class attribute
    /// in order for your class or struct properties to appear in Inspector
    /// list views.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field)]
    public class InspectableAttribute : Attribute
    {
        // The value used for the category when no category is specified.
        public const string NO_CATEGORY = null;

        /// <summary>
        /// Whether the property will prefer the auto-generated name.
        /// </summary>
        public bool PrefersGeneratedName
        {
            // True when no localised name was given, even if AutoGenerateName is false.
            get
            {
                return AutoGenerateName || LocalisedName == null;
            }
        }

        /// <summary>
        /// Determines if the Inspector should generate its own name, can
        /// be used in conjuncture with localisedName to generate a 'preferred'
        /// localised name override to the inspected property local name string.
        /// </summary>
        public bool AutoGenerateName { get; set; }

        /// <summary>
        /// Selects a user defined inspector layout ID override for the property
        /// this attribute is assigned to, like "FlexSet" or "SimpleInt"
        /// </summary>
        public string CustomLayout { get; set; }

        /// <summary>
        /// If no category is specified the property is added to a category with
        /// the same name as the containing class.
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// Specifies that the category should have a header in the UI.
        /// </summary>
        public bool CreateCategory { get; set; }

        /// <summary>
        /// If this property is specified, should be set to the resource ID
        /// of a sprite to be used for the collapse button.
        /// If this is null, the button is generated.
        /// </summary>
        public string CategoryIcon { get; set; }

        /// <summary>
        /// Defines the order of the enumerated types for flags and groups
        /// If null, the enum is iterated normally.
        /// </summary>
        public int[] EnumOrder { get; set; }

        /// <summary>
        /// Whether to show the label/input in the inspector for the property on the same
        /// line. This is useful for things like enum flags and sub-sub-categorisation.
        /// </summary>
        public bool SameLine { get; set; }

        /// <summary>
        /// A localised name for this property, if not specified, will default
        /// to the property name.
        /// </summary>
        public string LocalisedName { get; set; }

        /// <summary>
        /// A localised description for the property, used in the UIs version of
        /// a hint. If this is not specified, the description contained in the
        /// class description file is used. If both of those don't exist, then
        /// this property will appear in hint window without any text below the
        /// title bar.
        /// </summary>
        public string LocalisedDescription { get; set; }

        /// <summary>
        /// Use with ActionCalls, this overrides the resource
        /// name used in the script.
        /// </summary>
        public string FieldName { get; set; }

        /// <summary>
        /// Inserts the localised inspector property description
        /// string contents into the ui title bar string.
        /// </summary>
        public bool FieldInsert { get; set; }

        /// <summary>
        /// Defaults to true, so names and descriptions are treated as localised unless cleared.
        /// </summary>
        public bool IsLocalised { get; set; } = true;

        /// <summary>
        /// Whether to omit the property from the Inspector at creation.
        /// </summary>
        public bool Ignore { get; set; }

        /// <summary>
        /// For properties that are classes, causes the category system to flag them
        /// as not-collapsable if true.
        /// </summary>
        public bool Sticky { get; set; }

        /// <summary>
        /// Used when inspecting a property as a container of sorts,
        /// this will cause the system to show the property in a list
        /// of categories rather than inside that category.
        /// </summary>
        public bool Separator { get; set; }

        /// <summary>
        /// Specifies whether the contained object in this attribute, to be
        /// inspected, should be expanded if possible.
        /// </summary>
        public bool AutoExpand { get; set; } = true;

        /// <summary>
        /// Defines a float increment value for the dragged modification of
        /// the next direct ancestor GMLNodePropElementFloating input layout.
        /// </summary>
        public float StepIncrement { get; set; }

        /// <summary>
        /// For stuffing an inspectable class property inside, this is the inspectable order for this property,
        /// when UIGenerator populates a container with inspectable attributes, it uses this order value
        /// to arrange them.
        /// </summary>
        public int Order { get; set; } = int.MaxValue;

        /// <summary>
        /// Whether the value returned by the property value should sit alone in a single variable list view,
        /// or whether that value can be added to the bottom of the group of properties.
        /// </summary>
        public bool AllowCoalesce { get; set; } = true;

        public IInspectorProxy ProxyObject { get; set; }

        /// <summary>
        /// Copies every settable member, including the read-only AcceptorFunction and the
        /// reflection bindings; any new member must be added here or Copy will silently drop it.
        /// </summary>
        public InspectableAttribute(InspectableAttribute _attrib)
        {
            LocalisedName = _attrib.LocalisedName;
            LocalisedDescription = _attrib.LocalisedDescription;
            FieldName = _attrib.FieldName;
            FieldInsert = _attrib.FieldInsert;
            IsLocalised = _attrib.IsLocalised;

            Ignore = _attrib.Ignore;

            Category = _attrib.Category;
            CreateCategory = _attrib.CreateCategory;
            CategoryIcon = _attrib.CategoryIcon;

            AutoExpand = _attrib.AutoExpand;
            Order = _attrib.Order;
            EnumOrder = _attrib.EnumOrder;

            SameLine = _attrib.SameLine;

            AllowCoalesce = _attrib.AllowCoalesce;

            AcceptorFunction = _attrib.AcceptorFunction;

            CustomLayout = _attrib.CustomLayout;

            AutoGenerateName = _attrib.AutoGenerateName;
            // Attachment members are copied by reference, so a copy refers to the same attached
            // object, member info and invocation target.
            AttachedObject = _attrib.AttachedObject;
            AttachedField = _attrib.AttachedField;
            AttachedProperty = _attrib.AttachedProperty;
            AttachedMethod = _attrib.AttachedMethod;
            IsDelegate = _attrib.IsDelegate;
            Sticky = _attrib.Sticky;
            Separator = _attrib.Separator;

            StepIncrement = _attrib.StepIncrement;

            InvocationTarget = _attrib.InvocationTarget;
            ProxyObject = _attrib.ProxyObject;
        }

        /// <summary>
        /// Leaves Order at int.MaxValue, so attributes built this way sort after those given a
        /// line-number order.
        /// </summary>
        public InspectableAttribute()
        {
        }

        /// <summary>
        /// Initialises a new instance of the InspectableAttribute class
        /// </summary>
        /// <param name="_localisedname">Localised name</param>
        /// <param name="_localiseddescription">Description of the property</param>
        /// <param name="_order">Inspector layout order index</param>
        public InspectableAttribute(
            string _localisedname,
            string _localiseddescription = null,
            [CallerLineNumber] int _order = 0)
        {
            // With CallerLineNumber, Order defaults to the source line of the attribute usage, so
            // properties appear in declaration order within one file.
            LocalisedName = _localisedname;
            LocalisedDescription = _localiseddescription;
            Category = NO_CATEGORY;
            Order = _order;
        }

        /// <summary>
        /// Creates a copy of this attribute so that generated property lists
        /// don't share the same attribute instances.
        /// </summary>
        /// <returns>A copy of this inspectable attribute</returns>
        public virtual InspectableAttribute Copy()
        {
            return new InspectableAttribute( this );
        }

        /// <summary>
        /// Whether the attached member is a field or property, or a delegate.
        /// </summary>
        public bool IsFieldOrProperty => AttachedMethod == null || IsDelegate;

        /// <summary>
        /// If true, the property is a delegate assigned to a field denoted by
        /// InvocationTarget.
        /// </summary>
        public bool IsDelegate { get; set; }
        public FieldInfo AttachedField { get; set; }
        public PropertyInfo AttachedProperty { get; set; }
        public MethodInfo AttachedMethod { get; set; }
        public object AttachedObject { get; set; }
        public object InvocationTarget { get; set; }

        /// <summary>
        /// Whether the property associated with the attribute is readonly.
        /// If the attribute is marked readonly it is readonly. If not then it
        /// defers to the underlying property.
        /// </summary>
        public virtual bool IsReadOnly()
        {
            // Read-only when this is the read-only attribute type, when the property has no public
            // setter (a private setter counts as read-only), or when the field is readonly.
            return
                this as InspectableReadOnlyAttribute != null ||
                (AttachedProperty != null && (!AttachedProperty.CanWrite || (AttachedProperty.GetSetMethod(false) == null))) ||
                (AttachedField != null && AttachedField.IsInitOnly);
        }

        /// <summary>
        /// Gets the Type of the object or property the attribute is associated with.
        /// </summary>
        /// <returns>The Type of the object or property the the attribute is associated with.</returns>
        public Type GetTargetType()
        {
            // Precedence is property, then field, then method return type, then the runtime type
            // of AttachedObject; null when nothing is attached.
            if (AttachedProperty != null)
            {
                return AttachedProperty.PropertyType;
            }
            if (AttachedField != null)
            {
                return AttachedField.FieldType;
            }
            if (AttachedMethod != null)
            {
                return AttachedMethod.ReturnType;
            }
            return AttachedObject?.GetType();
        }

        public object GetValue(object _invocationTarget)
        {
            if (AttachedProperty != null)
            {
                // A proxy exposes the attached property on behalf of the target, so the target is
                // handed to the proxy and the property is read from the proxy instead.
                if (ProxyObject != null)
                {
                    ProxyObject.Target = _invocationTarget;

                    return AttachedProperty.GetValue(ProxyObject);
                }

                return AttachedProperty.GetValue(_invocationTarget);
            }

            if (AttachedField != null)
            {
                return AttachedField.GetValue(_invocationTarget);
            }
            
            // Methods returning void yield AttachedObject instead of being invoked; a non-void
            // method is invoked with no arguments.
            if (AttachedMethod != null && AttachedMethod.ReturnType != typeof(void))
            {
                return AttachedMethod.Invoke(_invocationTarget, null);
            }

            return AttachedObject;
        }

        public void SetValue(object _value, object _invocationTarget)
        {
            // Requires an exact type match (a nullable target matches its underlying type), so a
            // derived type or a boxed value of a different numeric type throws instead of
            // converting; null always passes this check.
            Type targetType = GetTargetType();
            if (_value != null && _value.GetType() != ((targetType != null ? Nullable.GetUnderlyingType(targetType) : null) ?? targetType))
            {
                throw new InvalidOperationException("InspectableAttribute SetValue(_value) type of _value mismatch from GetTargetType, fix implicit casting attempt");
            }

            // A rejecting acceptor drops the value silently, with no exception or notice to the
            // caller.
            if (AcceptorFunction != null && AcceptorFunction(_value) == false)
            {
                return;
            }

            if (AttachedProperty != null)
            {
                // A property without a setter is skipped silently; readonly fields below are
                // likewise skipped.
                if (AttachedProperty.CanWrite)
                {
                    if (ProxyObject != null)
                    {
                        ProxyObject.Target = _invocationTarget;
                        AttachedProperty.SetValue(ProxyObject, _value);
                    }
                    else
                    {
                        AttachedProperty.SetValue(_invocationTarget, _value);
                    }
                }
            }
            else if (AttachedField != null)
            {
                if (!AttachedField.IsInitOnly)
                {
                    AttachedField.SetValue(_invocationTarget, _value);
                }
            }

            else
            {
                AttachedObject = _value;
            }
        }

        /// <summary>
        /// A reference to a method that can be invoked to determine if incoming values are acceptable.
        /// This method should take an `object` and return a `bool`.
        /// It is assumed that by the time this function is called on an attribute, the value will match the
        ///  type as determined by GetTargetType().
        /// </summary>
        public readonly InspectableInputAcceptor AcceptorFunction;

    }
    #endregion
}
