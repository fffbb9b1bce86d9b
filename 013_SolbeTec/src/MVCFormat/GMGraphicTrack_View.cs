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
	public partial class GMGraphicTrack_View : GMResourceTrack_View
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
	}
}
