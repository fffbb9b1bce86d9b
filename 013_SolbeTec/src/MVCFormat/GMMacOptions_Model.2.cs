/*
 * Adds to the partial macOS options model a view accessor that builds its view on first use, plus
 * parent and parentType, which expose this instance as GMOptionsBase_Model.
 */
using System;
using System.Runtime.Serialization;


using Core.CoreOS.FileAPI;

using SolbeTec.Core;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Inspector;
using SolbeTec.FileAPI;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
	[DataContract]
	public partial class GMMacOptions_Model : GMOptionsBase_Model
	{
        #region MVC Wrapping

        public GMMacOptions_View view
        {
            get
            {
                // CreateView fills m_view, so later reads reuse that one view.
                if (m_view == null)
                    CreateView();
                return m_view as GMMacOptions_View;
            }
        }
        
        public Type parentType
        {
            get { return typeof(GMOptionsBase_Model); }
        }

        public GMOptionsBase_Model parent
        {
            get { return this; }
        }
        #endregion
	}
}
