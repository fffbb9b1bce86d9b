using System;
using SolbeTec.Core.Utils;
using SolbeTec.Resources;

namespace SolbeTec.DnD
{
    /// <summary>
    /// What a visual block applies to (no file declares it; written from its callers): self, an object resource, or an
    /// expression (e.g. "other"); the block's code then runs in a with() of it.
    /// </summary>
    public class DnDActionApplyTo
    {
        private ResourceBase m_resource;
        private string m_expression = "self";

        /// <summary>Raised with the property changed ("Resource" or "Expression").</summary>
        public WeakEvent<Action<string>> OnApplyToChanged { get; } = new WeakEvent<Action<string>>();

        public bool ApplyToResource => m_resource != null;
        public bool AppliesToSelf => m_resource == null && (string.IsNullOrWhiteSpace(m_expression) || m_expression.Trim() == "self");

        public ResourceBase Resource
        {
            get => m_resource;
            set
            {
                m_resource = value;
                OnApplyToChanged.Throw(nameof(Resource));
            }
        }

        public string Expression
        {
            get => m_expression;
            set
            {
                m_resource = null;
                m_expression = value;
                OnApplyToChanged.Throw(nameof(Expression));
            }
        }

        /// <summary>What the with() names: the resource's name or the expression.</summary>
        public string Target => m_resource?.name ?? m_expression;
    }
}
