/*
 * An image layer carries its visibility, lock state, blend mode, opacity and display name as
 * change-tracked, serialised properties, and gets a fresh GUID as its name on construction; it has
 * no path of its own.
 */
using System;
using System.Runtime.Serialization;
using SolbeTec.Inspector;
using SolbeTec.MVCFormat;

namespace SolbeTec.Resources
{
	[DataContract]
	public class GMImageLayer : ResourceBase
	{
        private bool mVisible = true;
        private bool mIsLocked = false;
        private eLayerBlendType mBlendMode = eLayerBlendType.Normal;
        private float mOpacity = 100; // NOTE! Stored as a percentage [0%..100%]
        private string mDisplayName = String.Empty;

		[DataMember]
        public bool visible { get { return GetValue<bool>(mVisible); } set { SetValueAndThrowChange<bool>(value, ref mVisible); } }
		[DataMember]
        public bool isLocked { get { return GetValue<bool>(mIsLocked); } set { SetValueAndThrowChange<bool>(value, ref mIsLocked); } }
        [DataMember]
        public eLayerBlendType blendMode { get { return GetValue<eLayerBlendType>( mBlendMode ); } set { SetValueAndThrowChange<eLayerBlendType>( value, ref mBlendMode ); } }
        [DataMember]
        [InspectableRange( MinRange = 0, MaxRange = 100 )]
        public float opacity { get { return GetValue< float >( mOpacity ); } set { SetValueAndThrowChange< float >( value, ref mOpacity ); } }
        [DataMember]
        public string displayName { get { return GetValue<string>(mDisplayName); } set { SetValueAndThrowChange<string>(value, ref mDisplayName); } }

        public GMImageLayer()
        {
            // A new GUID for each layer keeps names distinct, which matters because folder lookup
            // matches layers by name.
            name = System.Guid.NewGuid().ToString();
        }

        #region ResourceBase

        public override string GetPath( string _name = null )
        {
            return String.Empty;
        }

        #endregion
	}
}
