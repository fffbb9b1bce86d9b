/*
 * Lets the inspector read and edit a sound model's eight properties: compression kind, volume,
 * preload, bit rate, sample rate, type, bit depth and audio group id. Each getter returns the
 * model's property. Each setter forwards the value only while the model is not locked; a locked
 * model keeps its old value and no error is raised. The model setters then apply their own lock,
 * deleted and equality checks before storing.
 */
using System;
using SolbeTec.Inspector;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
	[Inspectable("GMSound")]
	public class GMSound_Controller : GMResource_Controller
	{
		#region Constructors

		/// <summary>
		/// A blank constructor with a supporting model definition
		/// </summary>
		public GMSound_Controller(GMSound_Model _model) :
			base(_model)
		{ }

		#endregion

		#region MVC Methods

		/// <summary>
		/// Typed Clone; the cast throws InvalidCastException if the base clone is of another type.
		/// </summary>
		new public GMSound_Controller Clone()
		{
			return (GMSound_Controller)base.Clone();
		}

		#endregion

		#region Model Shortcut

		/// <summary>
		/// Cheat to access the model directly (avoiding repetitive casts)
		/// </summary>
		private GMSound_Model objectModel {
			// Null when m_pObject is not a sound model, in which case every property below throws
			// NullReferenceException.
			get { return m_pObject as GMSound_Model; }
		}

		internal override System.Type ModelType
		{
			get { return typeof(GMSound_Model); }
		}

		/// <summary>
		/// Returns null when the model's view is not a GMSound_View.
		/// </summary>
		public new GMSound_View view {
			get { return m_pObject.view as GMSound_View; }
		}
		
		#endregion
	
		#region Inheritance

		public System.Type parentType { get { return typeof(GMResource_Controller); } }

		public GMResource_Controller parent { get { return this; } }
		#endregion

		#region Inspectable variables
		[Inspectable("kind", "Inspector_Tooltip_kind")]
		public eGMSoundCompression kind
		{
			get
			{
				return objectModel.kind;
			}
			set
			{
				if (!objectModel.locked) objectModel.kind = value;
			}
		}

		[Inspectable("volume", "Inspector_Tooltip_volume")]
		public float volume
		{
			get
			{
				return objectModel.volume;
			}
			set
			{
				if (!objectModel.locked) objectModel.volume = value;
			}
		}


		[Inspectable("preload", "Inspector_Tooltip_preload")]
		public bool preload
		{
			get
			{
				return objectModel.preload;
			}
			set
			{
				if (!objectModel.locked) objectModel.preload = value;
			}
		}


		[Inspectable("bitRate", "Inspector_Tooltip_bitRate")]
		public int bitRate
		{
			get
			{
				return objectModel.bitRate;
			}
			set
			{
				if (!objectModel.locked) objectModel.bitRate = value;
			}
		}


		[Inspectable("sampleRate", "Inspector_Tooltip_sampleRate")]
		public int sampleRate
		{
			get
			{
				return objectModel.sampleRate;
			}
			set
			{
				if (!objectModel.locked) objectModel.sampleRate = value;
			}
		}


		[Inspectable("type", "Inspector_Tooltip_type")]
		public eGMSoundType type
		{
			get
			{
				return objectModel.type;
			}
			set
			{
				if (!objectModel.locked) objectModel.type = value;
			}
		}


		[Inspectable("bitDepth", "Inspector_Tooltip_bitDepth")]
		public eGMSoundBitDepth bitDepth
		{
			get
			{
				return objectModel.bitDepth;
			}
			set
			{
				if (!objectModel.locked) objectModel.bitDepth = value;
			}
		}


		[Inspectable("audioGroupGuid", "Inspector_Tooltip_audioGroupGuid")]
		public Guid audioGroupGuid
		{
			get
			{
				return objectModel.audioGroupGuid;
			}
			set
			{
				// The guid is passed on as given; nothing here checks that it names an existing
				// audio group.
				if (!objectModel.locked) objectModel.audioGroupGuid = value;
			}
		}
		#endregion
	}
}
