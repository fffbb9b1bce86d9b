using System;
using System.Reflection;

namespace SolbeTec.Inspector
{
    [AttributeUsage(AttributeTargets.Enum)]
    public class InspectorFlagDefaultAttribute : Attribute
    {
        public InspectorFlagDefaultAttribute()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class InspectableClassAttribute : Attribute
    {
        public InspectableClassAttribute()
        {
        }
    }

    /// <summary>
    /// The base inspector attribute. Subclasses copy themselves through Copy(), so every new member
    /// must also be added to the copy constructor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field)]
    public class InspectableAttribute : Attribute
    {
        /// <summary>
        /// A generated name is used when asked for or when no localised name is set.
        /// </summary>
        public bool PrefersGeneratedName => AutoGenerateName || LocalisedName == null;

        public bool AutoGenerateName { get; set; }
        /// <summary>
        /// lets us override the inspector layout for a particular property, setting it false means we wont draw a layout at all here.
        /// </summary>
        public string CustomLayout { get; set; }

        public string Category { get; set; }

        public bool CreateCategory { get; set; }

        public string CategoryIcon { get; set; }

        public string CategoryIconStyle { get; set; }
        public bool AutoExpand { get; set; } = true;

        /// <summary>
        /// Higher ordered variables are listed first if expanded, they will also listed first if they are top level. This value makes them appear in the same order as they are written in code
        /// </summary>
        public int Order { get; set; } = int.MaxValue;

        public int[] EnumOrder { get; set; } = null;


        public bool AllowCoalesce { get; set; } = true;

        public bool SameLine { get; set; } = false;

        public string LocalisedName { get; set; } = null;

        public string LocalisedDescription { get; set; } = null;

        public bool IsLocalised { get; set; } = true;

        public string FieldName { get; set; }

        public bool WideField { get; set; }

        public string DisplayName { get; set; }

        public bool IgnoreDatabinding { get; set; }

        public bool AllowNullInCollection { get; set; } = true;

        public bool FieldInsert { get; set; }

        public bool Ignore { get; set; } = false;

        /// <summary>
        /// Sticky means we wont collape this property setting.
        /// </summary>
        public bool Sticky { get; set; } = false;

        /// <summary>
        /// Makes nice breaks that you can use to space items out. visually does the same thing as category.
        /// </summary>
        public bool Separator { get; set; } = false;

        /// <summary>
        /// Step Increment is how many increments the value should go up by when using the drag stepper.
        /// </summary>
        public float StepIncrement { get; set; } = 0;
        /// <summary>
        /// Copies every member except AcceptorFunction's source; the accessors are copied as
        /// references, not cloned.
        /// </summary>
        public InspectableAttribute(InspectableAttribute _attrib)
        {
            LocalisedName = _attrib.LocalisedName;
            LocalisedDescription = _attrib.LocalisedDescription;
            FieldName = _attrib.FieldName;
            FieldInsert = _attrib.FieldInsert;
            WideField = _attrib.WideField;
            DisplayName = _attrib.DisplayName;
            IgnoreDatabinding = _attrib.IgnoreDatabinding;
            AllowNullInCollection = _attrib.AllowNullInCollection;
            IsLocalised = _attrib.IsLocalised;
            Ignore = _attrib.Ignore;
            Category = _attrib.Category;
            CreateCategory = _attrib.CreateCategory;
            CategoryIcon = _attrib.CategoryIcon;
            CategoryIconStyle = _attrib.CategoryIconStyle;
            AutoExpand = _attrib.AutoExpand;
            Order = _attrib.Order;
            EnumOrder = _attrib.EnumOrder;
            SameLine = _attrib.SameLine;
            AllowCoalesce = _attrib.AllowCoalesce;
            AcceptorFunction = _attrib.AcceptorFunction;
            CustomLayout = _attrib.CustomLayout;
            AutoGenerateName = _attrib.AutoGenerateName;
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
        public InspectableAttribute()
        {

        }

        /// <summary>
        /// Order defaults to the caller's line number, so attributes sort in source order unless an
        /// order is passed.
        /// </summary>
        public InspectableAttribute(string _localisedname, string _localiseddescription = null, [System.Runtime.CompilerServices.CallerLineNumber] int _order = 0)
        {
            LocalisedName = _localisedname;
            LocalisedDescription = _localiseddescription;
            Category = NO_CATEGORY;
            Order = _order;
        }
        public virtual InspectableAttribute Copy()
        {
            return new InspectableAttribute(this);
        }

        // This is unfortunate but we need to be able to write values into these objects, this attribute is essentially acting as a wrapper
        // and the object created is internal when acting as an override inside the Game, so we will preserve the members here rather than just expose the inspectable
        // this preserves the default assigned on the member and make it much easier to reason with
        public bool IsFieldOrProperty => AttachedMethod == null || IsDelegate;
        public bool IsDelegate { get; set; } = false; // allow casting attached method into a delegate and not invoking it with reflection.
        public FieldInfo AttachedField { get; set; } // normal object field attached
        public PropertyInfo AttachedProperty { get; set; }  // or a field that is actually a property ( object refrence copy )
        public MethodInfo AttachedMethod { get; set; }

        public object AttachedObject { get; set; }
        public object InvocationTarget { get; set; } = null;


        public virtual bool IsReadOnly()
        {
            if (this is InspectableReadOnlyAttribute)
            {
                return true;
            }
            // A property with only a non-public setter, or a readonly field, is read-only.
            return (AttachedProperty != null && (!AttachedProperty.CanWrite || AttachedProperty.GetSetMethod(false) == null)) || (AttachedField != null && AttachedField.IsInitOnly);
        }

        /// <summary>
        /// Checks property, then field, then method return type, then the runtime type of
        /// AttachedObject; null when none of these is set.
        /// </summary>
        public Type GetTargetType()
        {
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

        /// <summary>
        /// The proxy, if any, is given the target and read in its place. A void method is not
        /// invoked, and AttachedObject is returned instead.
        /// </summary>
        public object GetValue(object _invocationTarget)
        {
            if (AttachedProperty != null)
            {
                if (ProxyObject != null)
                {
                    // merge it in
                    ProxyObject.Target = _invocationTarget;
                    return AttachedProperty.GetValue(ProxyObject);
                }
                return AttachedProperty.GetValue(_invocationTarget);
            }
            if (AttachedField != null)
            {
                return AttachedField.GetValue(_invocationTarget);
            }
            if (AttachedMethod != null && AttachedMethod.ReturnType != typeof(void))
            {
                return AttachedMethod.Invoke(_invocationTarget, null);
            }
            return AttachedObject;
        }

        /// <summary>
        /// The type has to match exactly, or be the underlying type of a nullable target; a subclass
        /// or a boxed value of a different numeric type throws. A null value skips the check.
        /// </summary>
        public void SetValue(object _value, object _invocationTarget)
        {
            if (_value != null && _value.GetType() != GetTargetType() && (GetTargetType() == null || _value.GetType() != Nullable.GetUnderlyingType(GetTargetType())))
            {
                throw new InvalidOperationException("InspectableAttribute SetValue(_value) type of _value mismatch from GetTargetType, fix implicit casting attempt");
            }
            // Returning false from the acceptor rejects the value without any error.
            if (AcceptorFunction != null && !AcceptorFunction(_value))
            {
                return;
            }
            // A property with no setter and a readonly field are skipped without any error, and a
            // method-only attribute overwrites AttachedObject.
            if (AttachedProperty != null)
            {
                if (AttachedProperty.CanWrite)
                {
                    if (ProxyObject != null)
                    {
                        // merge it in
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

        public IInspectorProxy ProxyObject { get; set; }

        public const string NO_CATEGORY = null;

        public readonly InspectableInputAcceptor AcceptorFunction;
    }
}
