/*
 * Edits a GMNotes_Model, whose only own property is its name. A write passes two gates in order:
 * first the model's lock flag, then attribute-driven validation. After that, the GMNotes_Model
 * setter adds its own checks for locked, deleted and unchanged values before it stores the name
 * and raises a change notice for it.
 */
namespace SolbeTec.MVCFormat
{
    using System;
    using System.Net.Http;
    using System.Text.Json;
    using System.Reflection;
    using System.Threading.Channels;
    using SolbeTec.Core.Utils;
    using System.ComponentModel.DataAnnotations;
    using SolbeTec.MVC;
    using SolbeTec.Inspector;
    using SolbeTec.Core.Utils.Preferences;
    using System.Xml.Serialization;
    using SolbeTec.Resources;

    [Inspectable("GMNotes", (string)null, 211, IsLocalised = false)]
    public class GMNotes_Controller : GMResource_Controller
    {
        private GMNotes_Model objectModel
        {
            get
            {
                return m_pObject as GMNotes_Model;
            }
        }
        internal override System.Type ModelType
        {
            get
            {
                return typeof(GMNotes_Model);
            }
        }
        #region Properties
        
        /// <summary>
        /// View access for this class.
        /// </summary>
        public GMNotes_View view
        {
            get
            {
                return m_pObject.view as GMNotes_View;
            }
        }
        
        /// <summary>
        /// Type to access the parent class
        /// </summary>
        public System.Type parentType
        {
            get { return typeof(GMResource_Controller); }
        }
        
        public GMResource_Controller parent
        {
            get { return this; }
        }
        /// <summary>
        /// The rules for name sit on this controller property, not on the model, which is why the
        /// setter looks them up from this class. They are a filename check and a length from 1 to
        /// 50, so a 51-character name falls outside the stated bounds.
        /// </summary>
        [LocalisedValidFilename(LocaliseErrorMessage="Validate_InvalidFilename")]
        [LocalisedStringLength(1, 50, LocaliseErrorMessage="Validate_NameLength")]
        [SolbeTec.Inspector.Inspectable("name", "Inspector_Tooltip_name", 242, IsLocalised = false)]
        public string name
        {
            get
            {
                return objectModel.name;
            }
            set
            {
                if (!objectModel.locked)
                {
                    // GetType() gives the runtime type, and the PropertyInfo for name carries the
                    // attributes above. When Validate returns false the setter returns early, and
                    // the model keeps its old name.
                    if (!Validation.Validate<string>(value, GetType().GetProperty("name"), m_pObject, true)) return;
                    objectModel.name = value;
                }
            }
        }
        #endregion
        
        public GMNotes_Controller(GMNotes_Model _model)
            : base(_model)
        {
        }
        
        #region Clone
        /// <summary>
        /// Typed Clone; it throws InvalidCastException if the base returns another type.
        /// </summary>
        public new GMNotes_Controller Clone()
        {
            return (GMNotes_Controller)base.Clone();
        }
        #endregion
    }
}
