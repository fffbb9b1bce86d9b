using System;

namespace GMSCLibrary23 {
    /// <summary>
    /// Marks "file root" objects in GMS-C files, as these can be referenced and may require
    /// special treatment in an editor
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class GMSCFileRootAttribute : System.Attribute { }

    /// <summary>
    /// Marks parameters that reference parent data in models, which are not filled through
    /// serialisation, but are set after the object is deserialised
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor|AttributeTargets.Property|AttributeTargets.Class)]
    public sealed class GMSCParentNodeAttribute : System.Attribute { }

    /// <summary>
    /// Marks fields (on data structures) that should be notified about creation, when
    /// deserialising. This is so the data structures can fill in dependant fields; this is normally a
    /// type (or file) tag and an object that depends on the tag.
    /// To handle this the type needs to implement <see cref="GMSerialisationInterface.INotifyCreated"/>
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor|AttributeTargets.Property|AttributeTargets.Class)]
    public sealed class GMSCNotifyCreatedAttribute : System.Attribute { }

    /// <summary>
    /// Annotates an object with an attribute (or implementing type) that provides a type or
    /// file tag for the marked object.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor|AttributeTargets.Property)]
    public sealed class GMSCTypeTranslatorAttribute : System.Attribute { }

    /// <summary>
    /// Marks attributes as a type tag for the GMSC framework - these are used
    /// to identify objects when walking through nested definitions
    /// </summary>
    [AttributeUsage(AttributeTargets.Class|AttributeTargets.Property)]
    public sealed class GMSCTypeTagAttribute : System.Attribute { }

    /// <summary>
    /// Tags attributes that can be stepped through when walking a file
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor|AttributeTargets.Property|AttributeTargets.Class)]
    public sealed class GMSCStepThroughAttribute : System.Attribute { }
    
    /// <summary>
    /// Tags an attribute as a symbolic link to another object
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor|AttributeTargets.Property)]
    public sealed class GMSCSymbolicLinkAttribute : System.Attribute {
        /// <summary>
        /// Set only by the constructor, so the link type is fixed once the attribute is applied.
        /// </summary>
        public System.Type LinkDetailsType {get;private set;}
        /// <summary>
        /// The type is stored as given; no check is made on what it refers to.
        /// </summary>
        public GMSCSymbolicLinkAttribute(System.Type linkDetailsType) {
            LinkDetailsType = linkDetailsType;
        }
    }
}
