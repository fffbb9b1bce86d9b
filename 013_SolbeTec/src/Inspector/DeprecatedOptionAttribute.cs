using System;

namespace SolbeTec.Inspector
{
    /// <summary>Marks an options adapter kept only so that stored settings of a retired target still map to a type.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DeprecatedOptionAttribute : Attribute
    {
    }
}
