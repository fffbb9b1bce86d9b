/*
 * Read-only view over a GMNotes_Model that exposes only its name, read afresh from the model on
 * each access. Unlike the controller's name property, it has no validation attributes and no
 * setter.
 */
namespace SolbeTec.MVCFormat
{
    using System;
    using System.Net.Http;
    using System.Text.Json;
    using System.Threading.Channels;
    using SolbeTec.Core.Utils;
    using System.ComponentModel.DataAnnotations;
    using SolbeTec.MVC;
    using SolbeTec.Inspector;
    using SolbeTec.Core.Utils.Preferences;
    using System.Xml.Serialization;
    using SolbeTec.Resources;

 /// <summary>
 /// View class for GMNotes controller.
 /// </summary>
    public class GMNotes_View : GMResource_View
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
        /// Type to access the parent class
        /// </summary>
        public System.Type parentType
        {
            get { return typeof(GMResource_View); }
        }
        
        /// <summary>
        /// This same instance, typed as GMResource_View.
        /// </summary>
        public GMResource_View parent
        {
            get { return this; }
        }
        #endregion
        public string name
        {
            get
            {
                return objectModel.name;
            }
        }
        
        public GMNotes_View(GMNotes_Model _model)
            : base(_model)
        {
        }
        
        #region Clone
        /// <summary>
        /// The cast throws if the base Clone returns something other than a GMNotes_View.
        /// </summary>
        public new GMNotes_View Clone()
        {
            return (GMNotes_View)base.Clone();
        }
        #endregion
    }
}
