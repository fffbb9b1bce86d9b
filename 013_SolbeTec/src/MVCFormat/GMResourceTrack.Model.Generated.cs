using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.Runtime.Serialization;
using SolbeTec.MVC;
using SolbeTec.MVC.Sequences;
using SolbeTec.Resources;

namespace SolbeTec.MVCFormat
{
	///
	/// This is the generated Model class for GMResourceTrack.
	/// It contains all your Model properites as specified in the .mvc file.
	/// 
	/// YOU SHOULD NOT CHANGE ANYTHING IN THIS FILE!
	/// 
	/// This file gets auto-regenerated every time your MVC file is saved.
	/// 
	[DataContract]
	[KnownType("SerializationTypes")]
	public partial class GMResourceTrack_Model : GMBaseTrack_Model
	{

		/// PROPERTIES FROM THE ROOT MODEL ///

		static internal MVCVersion LatestMVCVersion
		{
			get
			{
				// The version is fixed at 1.0, and both non-clone constructors stamp it into
				// m_mvcversion.
				return MVCVersion.Parse("1.0");
			}
		}

		// Returns a reference to this object's Controller
		public new GMResourceTrack_Controller controller 
		{
			get
			{
				// The Controller is created lazily and cached; the "as" cast gives null on a type
				// mismatch.
				if(m_controller == null) CreateController();
				return m_controller as GMResourceTrack_Controller;
			}
		}
		// Returns a reference to this object's View
		public new GMResourceTrack_View view 
		{
			get
			{
				if(m_view == null) CreateView();
				return m_view as GMResourceTrack_View;
			}
		}

		// Returns a reference to this object's Parent Model's type
		public System.Type parentType { get { return typeof(GMBaseTrack_Model); } } 

		// Returns a reference to this object's Parent Model
		public GMBaseTrack_Model parent { get { return this; } }


        /// MODEL CONSTRUCTORS ///

		/// Default constructor
		public GMResourceTrack_Model()
		{
			m_modelName = "GMResourceTrack";
			// This type holds no keyframe store of its own; subclasses such as
			// GMGraphicTrack_Model add theirs.
			m_mvcversion = LatestMVCVersion;
		}
		/// Constructor with ID and ModelManager
		public GMResourceTrack_Model(Guid _id, SolbeTec.MVC.ModelManager _pModelManager) : base(_id, _pModelManager)
		{
			m_modelName = "GMResourceTrack";
			m_mvcversion = LatestMVCVersion;
		}
		/// Clone Constructor
		public GMResourceTrack_Model(Guid _id, SolbeTec.MVC.ModelManager _pModelManager, GMResourceTrack_Model _cloneModel) : base(_id, _pModelManager, _cloneModel)
		{
			// The clone constructor leaves copying to the base clone constructor and only resets
			// the model name.
			m_modelName = "GMResourceTrack";

		}


		/// MODEL FUNCTIONS ///

		// FUNCTION: public override void Copy (SolbeTec.MVC.ModelBase _copyModel, bool _sendEvents=true)
		public override void Copy (SolbeTec.MVC.ModelBase _copyModel, bool _sendEvents=true)
		{
			// Only base properties are copied, because this type adds none.
			base.Copy(_copyModel, _sendEvents);
		}

		// FUNCTION: internal override void OverwriteWithModel (SolbeTec.MVC.ModelBase _copyModel, List<SolbeTec.MVC.ModelPropertyChange> _changeList)
		internal override void OverwriteWithModel (SolbeTec.MVC.ModelBase _copyModel, List<SolbeTec.MVC.ModelPropertyChange> _changeList)
		{

			// first overwrite with the base model
			base.OverwriteWithModel(_copyModel, _changeList);

		}

		// Returns a list of all sub Models from base and inherited Models
		public override List<SolbeTec.MVC.ModelBase> AllSubMVCModels()
		{
		    // This type owns no sub-Models, so the list comes only from the base.
		    return base.AllSubMVCModels();
		}

		// FUNCTION: protected override void CreateController() 
		protected override void CreateController()
		{
			this.m_controller = CreateAccess(typeof(GMResourceTrack_Controller));
		}

		// FUNCTION: protected override void CreateView() 
		protected override void CreateView()
		{
			this.m_view = CreateAccess(typeof(GMResourceTrack_View));
		}

		internal override void DeleteMVCObjectReferences()
		{
			base.DeleteMVCObjectReferences();
		}

		internal override void DestroyMVCObjectReferences()
		{
			base.DestroyMVCObjectReferences();
		}

		internal override void DisposeMVCObjectReferences()
		{
			base.DisposeMVCObjectReferences();
		}

		internal override void PushConfig_Collections(string _configName)
		{
			base.PushConfig_Collections(_configName);
		}
		
		internal override void PopConfig_Collections()
		{
			base.PopConfig_Collections();
		}

		// Called by MVCSystem when a MVCConfigWrapper is created
		// This function should add Config Functions with the optional call to ApplyConfigState
		protected override void MVCConfigsFunction(MethodBase _method, object[] _params)
		{
			
		}
		
		// Called by MVCSystem.GetAllConfigDeltas
		// This function should add to the config deltas all the sub config deltas that this model contains
		protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
		{
			
		}
		
		/// CUSTOM FUNCTIONS ///
		public GMResourceTrack_Model Clone()
		{
			return (GMResourceTrack_Model)base.Clone();
		}
		public static IEnumerable<Type> SerializationTypes()
		{
			// The KnownType attribute names this method, so the DataContract serializer can read
			// and write these subclasses wherever a GMResourceTrack_Model is declared. A new
			// subclass that is serialized through this type must be added to this list.
			return new List<Type>
			{
				typeof(GMGraphicTrack_Model),
				typeof(GMInstanceTrack_Model),
				typeof(GMAudioTrack_Model),
				typeof(GMSequenceTrack_Model),
				typeof(GMCodeTrack_Model),
				typeof(GMSpriteFramesTrack_Model)
			};
		}
	}
}
