/*
 * Read-only view mirroring the sound model's eight properties, each getter returning the model's
 * property value rather than its raw field; with no setters, edits go through the controller or
 * the model, where the lock and equality checks live.
 */
using System;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
	public class GMSound_View : GMResource_View
	{
		#region Constructors

		/// <summary>
		/// A basic constructor for the view
		/// </summary>
		public GMSound_View(GMSound_Model _model) :
			base(_model)
		{ }

		#endregion

		#region MVC methods

		new public GMSound_View Clone()
		{
			return (GMSound_View)base.Clone();
		}
		#endregion

		#region Model Shortcut

		/// <summary>
		/// Null when m_pObject is not a sound model, so every getter below would throw
		/// NullReferenceException.
		/// </summary>
		private GMSound_Model objectModel {
			get { return m_pObject as GMSound_Model; }
		}

		internal override System.Type ModelType {
			get { return typeof(GMSound_Model); }
		}

		#endregion

		#region Inheritance

		public System.Type parentType { get { return typeof(GMResource_View); } }

		/// <summary>
		/// Returns this object typed as the base view.
		/// </summary>
		public GMResource_View parent { get { return this; } }
		#endregion

		#region Variables
		public eGMSoundCompression kind
		{
			get
			{
				return objectModel.kind;
			}
		}

		public float volume
		{
			get
			{
				return objectModel.volume;
			}
		}

		public bool preload
		{
			get
			{
				return objectModel.preload;
			}
		}

		public int bitRate
		{
			get
			{
				return objectModel.bitRate;
			}
		}

		public int sampleRate
		{
			get
			{
				return objectModel.sampleRate;
			}
		}

		public eGMSoundType type
		{
			get
			{
				return objectModel.type;
			}
		}

		public eGMSoundBitDepth bitDepth
		{
			get
			{
				return objectModel.bitDepth;
			}
		}

		public Guid audioGroupGuid
		{
			get
			{
				return objectModel.audioGroupGuid;
			}
		}
		
		#endregion
	}
}
