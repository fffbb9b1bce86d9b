/*
 * Single image layer with visibility, lock, blend mode, opacity and display name. Each property is
 * read and written through the base value helpers, keyed by its own string name. Every new
 * instance gets a fresh GUID string as its name, and GetPath returns an empty string.
 */
using System;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;
using GMSCLibrary23;
using Newtonsoft.Json;
using GMSPluginInterfaces23;

namespace SolbeTec.ResourcesAUG23
{
		[DataContract]
		public class GMImageLayer: ResourceBase
		{
			private bool mVisible = true;
			private bool mIsLocked;
			/// <summary>
			/// Starts fully opaque. The inspector limits this value to the range 0 to 100.
			/// </summary>
			private float mOpacity = 100;
			private eLayerBlendType mBlendMode;
			/// <summary>
			/// Empty rather than null until it is set or loaded.
			/// </summary>
			private string mDisplayName = string.Empty;
			
		#region Constructor

		public GMImageLayer()
		{
            // A new GUID per instance gives each layer a distinct name, and
            // GMImageFolderLayer.GetResource finds layers by this name.
            name = Guid.NewGuid().ToString();
        }

        #endregion

        #region Serialised Properties

            [DataMember]
			public bool visible
			{
				get
				{
					return GetValue(mVisible, "visible");
				}
				set
				{
					SetValueAndThrowChange(value, ref mVisible, "visible");
				}
			}

            [DataMember]
			public bool isLocked
			{
				get
				{
					return GetValue(mIsLocked, "isLocked");
				}
				set
				{
					SetValueAndThrowChange(value, ref mIsLocked, "isLocked");
				}
			}
            [DataMember]
			public eLayerBlendType blendMode
			{
				get
				{
					return GetValue(mBlendMode, "blendMode");
				}
				set
				{
					SetValueAndThrowChange(value, ref mBlendMode, "blendMode");
				}
			}
			[DataMember]
			[InspectableRange( MinRange = 0.0f, MaxRange = 100.0f)]
			public float opacity
			{
				get
				{
					return GetValue(mOpacity, "opacity");
				}
				set
				{
					SetValueAndThrowChange(value, ref mOpacity, "opacity");
				}
			}

		[DataMember]
		public string displayName
		{
			get
			{
				return GetValue(mDisplayName, "displayName");
			}
			set
			{
				SetValueAndThrowChange(value, ref mDisplayName, "displayName");
			}
		}
			
		#endregion
			public override string GetPath(string _name = null)
			{//Override to prevent unnecessary stuff in the path.
				return string.Empty;
			}
	}
}
