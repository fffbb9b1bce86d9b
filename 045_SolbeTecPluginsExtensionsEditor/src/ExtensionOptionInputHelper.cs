/*
 * Maps an extension option type to a new input helper and builds that type's input layout, named
 * by appending the type name to a fixed prefix. File and Folder share one path helper.
 */
using System;
using SolbeTec.GUI;
using SolbeTec.Core.Utils;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.ExtensionsEditor
{
	public static class ExtensionOptionInputHelper
	{
		#region Functions
		public static GUIBase CreateInputByType(IWindowInterface _interface, eExtensionOptionType _type, out IOptionInputHelper _helper)
		{
			switch (_type)
			{
				// A type with no case leaves the helper null, but a layout is still attempted for
				// it.
				default: _helper = null; break;
				case eExtensionOptionType.Boolean: _helper = new BooleanVariableHelper(); break;
				case eExtensionOptionType.Number: _helper = new NumberVariableHelper(); break;
				case eExtensionOptionType.String: _helper = new StringVariableHelper(); break;
				case eExtensionOptionType.File:
				case eExtensionOptionType.Folder: _helper = new PathVariableHelper(); break;
				case eExtensionOptionType.Label: _helper = new LabelVariableHelper(); break;
				case eExtensionOptionType.List: _helper = new ListVariableHelper(); break;
			}

			try
			{
				// Only the first root gadget of the layout is returned. A failed build is logged
				// and yields null.
				return _interface.CreateLayout("ExtensionEditor_OptionType_" + _type.ToString())[0] as GUIBase;
			}
			catch (Exception _e)
			{
				NorraVio.PrintException("Failed to create instance layout for extension option type '" + _type.ToString() + "'", _e);
			}

			return null;
		}
		#endregion
	}
}
