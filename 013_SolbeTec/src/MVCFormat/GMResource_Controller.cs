/*
 * Exposes a resource's name for editing in the inspector and passes name and directory queries
 * through to the model. Writes are blocked while the model is locked, and Validate checks them
 * against the attributes on the name property.
 */
using System;
using SolbeTec.MVC;
using SolbeTec.Inspector;

namespace SolbeTec.MVCFormat
{
    public class GMResource_Controller : ControllerBase
    {
        internal override Type ModelType { get { return typeof(GMResource_Model); } }
        private GMResource_Model objectModel	{ get { return m_pObject as GMResource_Model; } }
        public GMResource_View view				{ get { return m_pObject.view as GMResource_View; } }

        public Type parentType { get { return typeof(ControllerBase); } }
        public ControllerBase parent { get { return this; } }

        /// <summary>
        /// Validate reads these attributes through the PropertyInfo passed below; they carry the
        /// uniqueness rule and the 1–50 character length rule with their localised messages.
        /// </summary>
        [LocalisedUniqueResourceName(LocaliseErrorMessage="Validate_UniqueName")]
        [LocalisedStringLength(1, 50, LocaliseErrorMessage="Validate_NameLength")]
        [InspectableNoCoalesceAttribute("name", "Inspector_Tooltip_name")]
        public string name
        {
            get { return objectModel.name; }
            set { if(!objectModel.locked && MVC.Validation.Validate(value, GetType().GetProperty("name"), m_pObject)) objectModel.name = value; }
        }

        public GMResource_Controller(GMResource_Model _model) : base(_model)
        {
        }

        public new GMResource_Controller Clone()
        {
          return base.Clone() as GMResource_Controller;
        }

        /// <summary>
        /// Forwards to the model, which asks MVC.ResourceManager for the destination directory.
        /// </summary>
        public string resourceDirectory()
        {
            return objectModel.resourceDirectory();
        }

        /// <summary>
        /// Virtual so subclasses can override it, but by default it returns whatever the model's
        /// resourceName gives.
        /// </summary>
        public virtual string resourceName()
        {
          return objectModel.resourceName();
        }
    }
}
