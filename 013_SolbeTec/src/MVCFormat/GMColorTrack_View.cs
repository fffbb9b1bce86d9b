using System;
using SolbeTec.MVC;
using SolbeTec.MVC.Sequences;
using SolbeTec.Resources;
using SolbeTec.Inspector;

namespace SolbeTec.MVCFormat
{
	/// 
	/// Add your custom View code to this partial View Type.
	///
	public partial class GMColorTrack_View : GMParameterTrack_View
	{
		//
		// You can add custom View functions in this file.
		//
		// If you want functions that are automatically synchronised between all Views for this Model,
		// add them to the Model file instead as custom Controller functions. 
		//
		// This is handy if you have functionality where the Views just need to be given commands,
		// and the Controller makes the actual decisions.
		//
		// All model changing functions must be done in the Model via Controller functions.
		//

		public override object getValue(int _channel, float _key, float _length, object _default)
		{
			// This forwards to the Model, so every View of the same Model reports the same value
			// for a given channel and key.
			return objectModel.getValue(_channel, _key, _length, _default);
		}
		public override object getValueWithoutBaseValue(int _channel, float _key, float _length, object _default)
		{
			// This is the same forwarding for the value without the base value; the View adds no
			// state of its own.
			return objectModel.getValueWithoutBaseValue(_channel, _key, _length, _default);
		}
	}
}
