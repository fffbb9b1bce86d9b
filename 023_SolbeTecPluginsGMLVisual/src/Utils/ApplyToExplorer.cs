/*
 * Shows an asset explorer popup at the mouse for choosing an apply-to target, either by picking
 * one of the given list items or by typing an expression. Each pick or edit overwrites one shared
 * pair of input type and value. When the popup deactivates, for example after Enter or an applied
 * code completion, that last pair is sent to OnApplyTo listeners.
 */
using System.Collections.Generic;
using CorePlugins.Attributes;
using SolbeTec.GUI.Gadgets.Explorer;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Core.Utils;
using SolbeTec.DnD.Arguments;
using SolbeTec.DnD;
using SolbeTec.GUI;
using SolbeTec.Resources;
using SolbeTec.DnD.Definitions;
using Core.CoreOS.Input;

namespace SolbeTec.Plugins.GMLVisual.Utils
{
	public class ApplyToExplorer
	{
		public delegate void ApplyToSelected(eApplyToInput _input, object _value);
		public WeakEventStruct<ApplyToSelected> OnApplyTo = new WeakEventStruct<ApplyToSelected>();

		private readonly IProvideIDE m_module;
		IWindowInterface m_windowInterface;
		public ApplyToExplorer(IProvideIDE _module, IWindowInterface _windowInterface)
		{
			m_module  = _module;
			m_windowInterface = _windowInterface;
		}

		/// <summary>
		/// Holds the last choice made in the popup. An item pick and an expression edit each
		/// replace both fields, so only the latest one is reported.
		/// </summary>
		eApplyToInput m_inputType;
		object m_input;

		public void Activate(DnDActionApplyTo _applyTo, IEnumerable<ListViewItem> _items, params string[] _localisationArguments)
		{
			AssetExplorer assetExplorer = new AssetExplorer(m_module, "GMLVisualModule_ApplyToExplorer");

			foreach (var item in _items)
				assetExplorer.AddChildGadget(item);

			var expressionGrid = new Grid() { StyleName = "dnd_applyto_expression" };
			var expressionLabel = new Label() { LocalisationCaption = "GMLVisualModule_ApplyTo_Expression" };
			var expression = new DnDExpressionInput()
			{
				AcceptEmpty = true,
				RequireVariable = true,
				Width = GUIMeasurement.Percentage(100)
			};
			expression.OnInputValueChanged.DoEveryTime((_oldvalue, _newvalue) =>
			{
				m_inputType = eApplyToInput.Expression;
				m_input = _newvalue;
			});

			expressionGrid.AddChildGadget(expressionLabel, 0, 0);
			expressionGrid.AddChildGadget(expression, 0, 1);
			assetExplorer.SetExtraGUI(expressionGrid);
			assetExplorer.OnItemSelected.DoEveryTime((_item) =>
			{
				m_inputType = eApplyToInput.Item;
				m_input = _item;
			});
			// Reacts only to deactivation (false). Enter and code completion both close the popup,
			// so they end up here as well.
			assetExplorer.OnActiveStateChange.DoEveryTime((_state) =>
			{
				if (_state)
					return;
				if (OnApplyTo.HasListeners)
				{
					OnApplyTo.Throw(m_inputType, m_input);
				}
			});
			expression.TextBox.OnKeyUp.DoEveryTime((_key, _scancode) =>
			{
				if (_key != Key.Enter)
					return;
				assetExplorer.DeactivatePopup();
			});

			if (_applyTo.ApplyToResource)
			{
				expression.LoadFromCodeString(_applyTo.Resource.name);
			}
			else
			{
				expression.LoadFromCodeString(_applyTo.Expression);
			}

			// Cleared after the expression is loaded, so anything recorded during loading is
			// dropped. Closing without a new pick reports None with a null value.
			m_input = null;
			m_inputType = eApplyToInput.None;
			assetExplorer.LocalisationArguments = _localisationArguments;
			assetExplorer.ActivateAtMouse(null, true);
			assetExplorer.CloseOnFocusLost = false;
			expression.TextBox.OnCodeCompletionApplied.DoEveryTime(delegate
			{
				assetExplorer.DeactivatePopup();
			});
			// Keeps the popup open while the expression's code completion window is active.
			// Otherwise it may close once the explorer no longer has focus.
			assetExplorer.TestCanClose = () =>
			{
				var codeCompletionWin = expression.TextBox.CodeCompletionWin;
				if (codeCompletionWin?.Active == true)
				{
					return false;
				}
				return !assetExplorer.HasFocus;
			};
		}
	}
}
