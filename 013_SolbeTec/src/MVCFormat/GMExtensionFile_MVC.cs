using System;
using System.Collections.Generic;
using SolbeTec.MVC;
using SolbeTec.MVC.Sequences;
using SolbeTec.Core.Utils;

namespace SolbeTec.MVCFormat
{
    /// <summary>
    /// Editable access to a GMExtensionFile_Model (written from its callers after the other resource
    /// controllers): every setter is ignored while the model is locked.
    /// </summary>
    public class GMExtensionFile_Controller : ControllerBase
    {
        private GMExtensionFile_Model objectModel { get { return m_pObject as GMExtensionFile_Model; } }
        internal override Type ModelType { get { return typeof(GMExtensionFile_Model); } }

        public GMExtensionFile_View view { get { return m_pObject.view as GMExtensionFile_View; } }
        public Type parentType { get { return typeof(ControllerBase); } }
        public ControllerBase parent { get { return this; } }

        public long copyToTargets { get { return objectModel.copyToTargets; } set { if (!objectModel.locked) objectModel.copyToTargets = value; } }
        public Guid extensionId { get { return objectModel.extensionId; } set { if (!objectModel.locked) objectModel.extensionId = value; } }

        public GMExtensionFile_Controller(GMExtensionFile_Model _model) : base(_model)
        {
        }

        public new GMExtensionFile_Controller Clone()
        {
            return (GMExtensionFile_Controller)base.Clone();
        }
    }

    /// <summary>
    /// Read-only mirror of a GMExtensionFile_Model (written from its callers after the other resource views).
    /// </summary>
    public class GMExtensionFile_View : ViewBase
    {
        private GMExtensionFile_Model objectModel { get { return m_pObject as GMExtensionFile_Model; } }
        internal override Type ModelType { get { return typeof(GMExtensionFile_Model); } }

        public Type parentType { get { return typeof(ViewBase); } }
        public ViewBase parent { get { return this; } }

        public long copyToTargets { get { return objectModel.copyToTargets; } }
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
