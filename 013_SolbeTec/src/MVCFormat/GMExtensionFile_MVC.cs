/*
 * Exposes an extension file's model through two wrappers. The controller reads every value from
 * the model and writes a value back only while the model is not locked. The view offers the same
 * values read-only. List properties convert between the model's sub-models and their controllers
 * or views. The controller's list setters map each controller's id back to a model through the
 * model manager.
 */
using System;
using System.Collections.Generic;
using SolbeTec.MVC;
using SolbeTec.MVC.Sequences;
using SolbeTec.Core.Utils;

namespace SolbeTec.MVCFormat
{
    /// <summary>
    /// Editable access to a GMExtensionFile_Model, like the other resource
    /// controllers: every setter is ignored while the model is locked.
    /// </summary>
    public class GMExtensionFile_Controller : ControllerBase
    {
        /// <summary>
        /// Casts the wrapped object. This is null if the object is not a GMExtensionFile_Model, and
        /// every property below then throws a NullReferenceException when read.
        /// </summary>
        private GMExtensionFile_Model objectModel { get { return m_pObject as GMExtensionFile_Model; } }
        internal override Type ModelType { get { return typeof(GMExtensionFile_Model); } }

        public GMExtensionFile_View view { get { return m_pObject.view as GMExtensionFile_View; } }
        public Type parentType { get { return typeof(ControllerBase); } }
        /// <summary>
        /// parent returns the wrapper itself, typed as its base class, and parentType names that
        /// base.
        /// </summary>
        public ControllerBase parent { get { return this; } }

        public string filename { get { return objectModel.filename; } set { if (!objectModel.locked) objectModel.filename = value; } }
        public string origname { get { return objectModel.origname; } set { if (!objectModel.locked) objectModel.origname = value; } }
        public string init { get { return objectModel.init; } set { if (!objectModel.locked) objectModel.init = value; } }
        public string final { get { return objectModel.final; } set { if (!objectModel.locked) objectModel.final = value; } }
        public int kind { get { return objectModel.kind; } set { if (!objectModel.locked) objectModel.kind = value; } }
        public bool uncompress { get { return objectModel.uncompress; } set { if (!objectModel.locked) objectModel.uncompress = value; } }
        /// <summary>
        /// Each read builds a new list, so adding to or removing from the returned list leaves the
        /// model unchanged. To change the functions, assign a whole list. A null model list reads
        /// as null, and assigning null passes null to the model.
        /// </summary>
        public List<GMExtensionFunction_Controller> functions { get { return objectModel.functions?.ConvertAll(m => m.controller); } set { if (!objectModel.locked) objectModel.functions = value?.ConvertAll(c => m_pObject.ModelManager.FindObject<GMExtensionFunction_Model>(c.id)); } }
        public List<GMExtensionConstant_Controller> constants { get { return objectModel.constants?.ConvertAll(m => m.controller); } set { if (!objectModel.locked) objectModel.constants = value?.ConvertAll(c => m_pObject.ModelManager.FindObject<GMExtensionConstant_Model>(c.id)); } }
        public List<GMProxyFile_Controller> ProxyFiles { get { return objectModel.ProxyFiles?.ConvertAll(m => m.controller); } set { if (!objectModel.locked) objectModel.ProxyFiles = value?.ConvertAll(c => m_pObject.ModelManager.FindObject<GMProxyFile_Model>(c.id)); } }
        public long copyToTargets { get { return objectModel.copyToTargets; } set { if (!objectModel.locked) objectModel.copyToTargets = value; } }
        /// <summary>
        /// order and extensionId pass values through without any conversion.
        /// </summary>
        public List<Guid> order { get { return objectModel.order; } set { if (!objectModel.locked) objectModel.order = value; } }
        public Guid extensionId { get { return objectModel.extensionId; } set { if (!objectModel.locked) objectModel.extensionId = value; } }

        public GMExtensionFile_Controller(GMExtensionFile_Model _model) : base(_model)
        {
        }

        public new GMExtensionFile_Controller Clone()
        {
            // Casts base.Clone back to this type, which throws if the clone is of another type.
            return (GMExtensionFile_Controller)base.Clone();
        }
    }

    /// <summary>
    /// Read-only mirror of a GMExtensionFile_Model, like the other resource views.
    /// </summary>
    public class GMExtensionFile_View : ViewBase
    {
        /// <summary>
        /// Uses the same cast as the controller. The view holds no state of its own and reads the
        /// model on every access.
        /// </summary>
        private GMExtensionFile_Model objectModel { get { return m_pObject as GMExtensionFile_Model; } }
        internal override Type ModelType { get { return typeof(GMExtensionFile_Model); } }

        public Type parentType { get { return typeof(ViewBase); } }
        public ViewBase parent { get { return this; } }

        public string filename { get { return objectModel.filename; } }
        public string origname { get { return objectModel.origname; } }
        public string init { get { return objectModel.init; } }
        public string final { get { return objectModel.final; } }
        public int kind { get { return objectModel.kind; } }
        public bool uncompress { get { return objectModel.uncompress; } }
        /// <summary>
        /// Built fresh on each read, like the controller's lists, but from the sub-models' views.
        /// </summary>
        public List<GMExtensionFunction_View> functions { get { return objectModel.functions?.ConvertAll(m => m.view); } }
        public List<GMExtensionConstant_View> constants { get { return objectModel.constants?.ConvertAll(m => m.view); } }
        public List<GMProxyFile_View> ProxyFiles { get { return objectModel.ProxyFiles?.ConvertAll(m => m.view); } }
        public long copyToTargets { get { return objectModel.copyToTargets; } }
        public List<Guid> order { get { return objectModel.order; } }
        public Guid extensionId { get { return objectModel.extensionId; } }

        public GMExtensionFile_View(GMExtensionFile_Model _model) : base(_model)
        {
        }

        public new GMExtensionFile_View Clone()
        {
            return (GMExtensionFile_View)base.Clone();
        }
    }
}
