/*
 * Represents one extension option as a table row that binds its gadgets to the option and reacts
 * to the option's changes. CreateNew loads the layout, sets the interface, extension and option,
 * then builds the value input for the option's type. Changing the type swaps the input gadget,
 * updates the extras button, and reopens or closes an open extras window. Label options act as
 * section rows in which only the section name can be edited. A row has at most one extras window,
 * and destroying that window clears the reference and the stored type.
 */
using SolbeTec.Core.Utils;
using SolbeTec.DnD.Arguments;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Styles;
using SolbeTec.Resources;
using System;
using System.Linq;

namespace SolbeTec.Plugins.ExtensionsEditor
{

	public class OptionTableRow : TableRow
	{
		#region Vars

		private GUIBase m_contentPanel;
		private GUIBase m_inputgadget;
		private Button m_extras;
		private Window m_extrasWindow;
		private GMExtensionOption m_option;
		/// <summary>
		/// -1 marks "none". m_optionsType is the type the open extras window was built for, and
		/// m_currentVarType is the type of the current input gadget.
		/// </summary>
		eExtensionOptionType m_optionsType = unchecked((eExtensionOptionType)(-1));
		eExtensionOptionType m_currentVarType = unchecked((eExtensionOptionType)(-1));
		ComboBox m_comboType;
		DnDExpressionInput m_nameInput;
		TextBox m_sectionNameInput;

		IExtrasHelper m_extrasHelper;
		IOptionInputHelper m_inputHelper;

		public IWindowInterface WinInterface { get; set; }
		public GMExtension Extension { get; set; }

		public GMExtensionOption Option
		{
			get { return m_option; }
			// Moves the change subscription from the old option to the new one, so the row reacts
			// only to its own option. Assigning the same option again does nothing.
			private set
			{
				if (m_option == value)
				{
					return;
				}

				m_option?.StopWatchingForChange(OptionChanged);

				m_option = value;

				if (m_option != null)
				{
					BindModelObject(m_option);
					m_option.StartWatchingForChange(OptionChanged);
					if (m_extras != null)
						m_extras.Deactivated = !HasExtrasLayout(m_option.optType);
				}
				else if (m_extras != null)
				{
					m_extras.Deactivated = false;
				}
				UpdateVisibleElements();
			}
		}

		#endregion

		#region Setup
		public OptionTableRow()
		{
			HandleMouseEvents = false;
			// The gadget lookups need the layout, so they run once, when the layout is created.
			OnLayoutCreated.DoOnce(Callback_LayoutCreated);
		}

		private void Callback_LayoutCreated()
		{
			m_extras = FindGadget<Button>("btn_extras");

			m_contentPanel = FindGadget("content_panel");

			m_nameInput = FindGadget<DnDExpressionInput>("expr_name");
			// Each accepted name is replaced by the value that GetUniqueOptionName returns for it,
			// so the stored name can differ from the typed one.
			m_nameInput.TextBox.OnTextUpdated.DoEveryTime(EnsureUniqueName);
			m_comboType = FindGadget<ComboBox>("combo_type");
			m_sectionNameInput = FindGadget<TextBox>("section_input");

			if (m_comboType != null)
			{
				// Every enum name gets a "Help_eExtensionOptionType_" help key. The Label entry is
				// then removed, so the type list never offers Label.
				string[] ti = Enum.GetNames(typeof(eExtensionOptionType));
				string[] h = new string[ti.Length];
				for (int i = 0; i < h.Length; i++)
				{
					h[i] = "Help_eExtensionOptionType_" + ti[i];
				}
				m_comboType.AddEnumListWithHelp(typeof(eExtensionOptionType), h);
				GUIBase itemToRemove = m_comboType.SelectionListBox.ChildGadgets[0].Gadgets.First(x => x.Tag as string == "Label");
				if (itemToRemove != null)
				{
					m_comboType.RemoveItem(itemToRemove);
				}
			}

			Button removeOptionButton = FindGadget<Button>("btn_remove");
			if (removeOptionButton != null)
			{
				removeOptionButton.OnButtonClick.DoEveryTime(RemoveThisOption);
			}

			if (m_extras != null)
			{
				m_extras.OnButtonClick.DoEveryTime(OpenExtras);
			}
		}

		void EnsureUniqueName(string _acceptedvalue)
		{
			m_option.optName = Extension.GetUniqueOptionName(_acceptedvalue, m_option);
		}
		#endregion

		#region Functions
		void OptionChanged(object _sender, string _propertyname)
		{
			// Each property is matched by both its bare name and its
			// "GMExtensionOption."-qualified name.
			switch (_propertyname)
			{
				case "optName":
				case "GMExtensionOption.optName":
					if (m_extrasWindow != null)
						m_extrasWindow.WindowTitleBar.LocalisationArguments = new string[] { Option.optName };
					break;
				case "optType":
				case "GMExtensionOption.optType":
					UpdateInputGadget();

					if (m_extras != null)
						m_extras.Deactivated = !HasExtrasLayout(Option.optType);

					// An open extras window is kept if it was built for the new type, and in that
					// case UpdateVisibleElements below is also skipped. Otherwise the window is
					// rebuilt, or closed when the type has no extras.
					if (m_extrasWindow != null)
					{
						if (m_optionsType == Option.optType)
						{
							break;
						}
						if (HasExtrasLayout(Option.optType))
						{
							// Destroying the window fires the OnDestroyed handler, which nulls
							// m_extrasWindow. OpenExtras needs that, because it only refocuses a
							// window that is still set.
							m_extrasWindow.Destroy();
							OpenExtras();
						}
						else
						{
							m_extrasWindow.Close();
						}
					}
					UpdateVisibleElements();
					break;
				case "listItems":
				case "GMExtensionOption.listItems":
					// List items are refreshed only in a window that was opened for the List type.
					if (m_optionsType == eExtensionOptionType.List && m_extrasHelper != null)
						m_extrasHelper.Update();
					break;
			}
		}

		void UpdateInputGadget()
		{
			// The input gadget is replaced only when the type differs from the one it was built
			// for. Setup and binding run on every call, and the helper is revoked when there is no
			// option, otherwise overridden.
			if (m_currentVarType != Option.optType)
			{
				if (m_inputgadget != null)
				{
					m_inputgadget.RemoveFromParent();
					m_inputgadget.Destroy();
				}

				m_currentVarType = Option.optType;
				m_inputgadget = ExtensionOptionInputHelper.CreateInputByType(WinInterface, m_currentVarType, out m_inputHelper);
				m_contentPanel.AddChildGadget(m_inputgadget);
			}
			m_inputHelper.Setup(WinInterface, m_inputgadget, Option);
			m_inputgadget.BindModelObject(Option);
			if (m_option == null) // No Option assigned
			{
				m_inputHelper.Revoke();
			}
			else
			{
				m_inputHelper.Override();
			}
		}

		#endregion

		#region Visible UI Elements
		private void UpdateVisibleElements()
		{
			// A Label option is a section, so only the section name box stays enabled. Any other
			// type enables the name, type, value and extras controls and disables the section box.
			if (Option.optType == eExtensionOptionType.Label) // Section
			{
				m_extras.RequestDisabled = true;
				m_nameInput.RequestDisabled = true;
				m_comboType.RequestDisabled = true;
				m_contentPanel.RequestDisabled = true;
				m_sectionNameInput.RequestDisabled = false;
			}
			else // Not Section
			{
				m_extras.RequestDisabled = false;
				m_nameInput.RequestDisabled = false;
				m_comboType.RequestDisabled = false;
				m_contentPanel.RequestDisabled = false;
				m_sectionNameInput.RequestDisabled = true;
			}
		}
		#endregion

		#region PopOuts
		void OpenExtras()
		{
			// A second request focuses and pans to the existing window instead of opening another.
			if (m_extrasWindow != null)
			{
				WinInterface.SetFocus(m_extrasWindow);
				WinInterface.PanToGadget(m_extrasWindow);
				return;
			}

			m_extrasWindow = CreateExtras(WinInterface, Option.optType);

			if (m_extrasWindow == null)
			{
				return;
			}

			// Records the type the window was built for, which OptionChanged compares against
			// later type changes.
			m_optionsType = Option.optType;

			m_extrasWindow.WindowTitleBar.LocalisationArguments = new string[1] { Option.name };

			WinInterface.AddChainLink(this, m_extrasWindow);

			WinInterface.SetFocus(m_extrasWindow, true, false, false);
			WinInterface.PanToGadget(m_extrasWindow);

			// Clearing both fields when the window is destroyed lets the next OpenExtras build a
			// new window.
			m_extrasWindow.OnDestroyed.DoEveryTime(delegate (GUIBase a)
			{
				m_optionsType = unchecked((eExtensionOptionType)(-1));
				m_extrasWindow = null;
			});

			// setup the extra's gadgets
			m_extrasWindow.BindModelObject(Option);
			// Only a list window gets a helper; one left from an earlier list window is dropped.
			if (m_optionsType == eExtensionOptionType.List)
			{
				m_extrasHelper = new ListExtras();
			}
			else
			{
				m_extrasHelper = null;
			}
			if(m_extrasHelper != null)
				m_extrasHelper.Setup(WinInterface, m_extrasWindow, Option);
		}
		#endregion

		#region Functional Gadgets
		void RemoveThisOption()
		{
			if (m_option == null)
			{
				return;
			}
			// The row does not remove itself. ExtensionOptionsWindow.Update destroys rows whose
			// option is no longer in the extension's list.
			UndoManager.DoUndoableAction("Remove variable", Extension, delegate
			{
				Extension.RemoveOption(m_option);
			});
		}
		#endregion

		#region Destroy
		public override void Destroy()
		{
			// Stops watching before teardown so that a destroyed row gets no more change
			// callbacks.
			m_option?.StopWatchingForChange(OptionChanged);
			base.Destroy();
		}
		#endregion

		#region Static Helpers
		public static OptionTableRow CreateNew(string _layout, IWindowInterface _interface, GMExtension _object, GMExtensionOption _option)
		{
			// Returns null, after a debugger break and an error log, when the layout does not give
			// exactly one root gadget or that gadget is not an OptionTableRow. Option must be set
			// before UpdateInputGadget, because the input is built from the option's type.
			var objectLayout = _interface.CreateLayout(_layout);

			if (objectLayout == null || objectLayout.Count != 1)
			{
				NorraVio.BreakDebugger();
				Log.WriteLine(eLog.Error, "Failed to create layout ExtensionEditor_OptionTableRow");
				return null;
			}

			OptionTableRow objectRow = objectLayout[0] as OptionTableRow;
			if (objectRow == null)
			{
				NorraVio.BreakDebugger();
				Log.WriteLine(eLog.Error, "No OptionTableRow in layout ExtensionEditor_OptionTableRow");
				return null;
			}
			objectRow.WinInterface = _interface;
			objectRow.Extension = _object;
			objectRow.Option = _option;
			objectRow.UpdateInputGadget();

			return objectRow;
		}

		static bool HasExtrasLayout(eExtensionOptionType _type)
		{
			// Every type except Label has an extras window.
			switch (_type)
			{
				default: return true;
				case eExtensionOptionType.Label: return false;
			}
		}

		static Window CreateExtras(IWindowInterface _interface, eExtensionOptionType _type)
		{
			try
			{
				// List options get their own extras layout, and all other types share the generic
				// one. A failure is logged and returns null, which OpenExtras treats as "no
				// window".
				switch (_type)
				{
					default: return _interface.CreateLayout("ExtensionEditor_Option_Extras")[0] as Window;
					case eExtensionOptionType.List: return _interface.CreateLayout("ExtensionEditor_Option_Extras_List")[0] as Window;
				}
			}
			catch (Exception _e)
			{
				NorraVio.PrintException("Failed to create layout for extension option extra window", _e);
			}

			return null;
		}
		#endregion
	}
}
