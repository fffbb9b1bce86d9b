/*
 * Shows an extension's options as a table with one OptionTableRow per option, and keeps the table
 * and the option list in step in both directions. Setup builds the headings and button handlers,
 * builds the rows, then watches the extension so that each "options" change rebuilds the rows in
 * list order. Dragging a row writes the new order back to the extension inside an undoable action.
 * Update raises m_ignoreMovedEvent so that its own row moves are not written back. Layout save and
 * restore keep the window geometry and the table layout under an "Options" node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolbeTec.Core.Utils;
using SolbeTec.DnD.Arguments;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Styles;
using SolbeTec.Resources;
using SolbeTec.User;
using System.Xml;

namespace SolbeTec.Plugins.ExtensionsEditor
{
	public class ExtensionOptionsWindow : Window
	{
		#region Vars
		IWindowInterface m_interface;
		TableGadget m_table;
		/// <summary>
		/// While true, ExtensionChanged ignores every extension change.
		/// </summary>
		internal static bool IgnoreNextEventFromThisObject;
		static bool ms_ignoreEvent;
		/// <summary>
		/// Raised during Update so that the list-box moves made while rebuilding do not reach
		/// ListBoxReordered and create undo steps.
		/// </summary>
		bool m_ignoreMovedEvent;

		private GMExtension m_extension;
		#endregion

		#region TableHead
		/// <summary>
		/// Without the "table_options" gadget no headings, buttons or reorder handler are set up.
		/// </summary>
		private void Callback_LayoutCreated()
		{
			m_table = FindGadget<TableGadget>("table_options");
			if (m_table != null)
			{
				m_table.ListBox.HighlightSelected = false;
				CreateLayout();
			}
		}

		void CreateLayout()
		{
			HelpTag = "object_editor#object_variables";

			string[] headings = { "ExtensionEditor_Option_Name", "ExtensionEditor_Option_Default", "ExtensionEditor_Option_Type", "ExtensionEditor_Option_Extras" };
			GUIBase[] headers = new GUIBase[headings.Length];
			for (int i = 0; i < headings.Length; i++)
			{
				GUIBase header = new GUIBase();
				Label label = new Label();
				{
					label.StyleName = "extension_options_header_label";
					label.LocalisationCaption = headings[i];
				}
				Image image = null;
				// A help icon is added only to headings that have a localised "_Tooltip" string.
				if (Language.HasString(headings[i] + "_Tooltip"))
				{
					image = new Image();
					{
						image.StyleName = "help_icon";
						image.StyleName = "extension_options_header_icon";

						image.ToolTipLocalisationCaption = headings[i] + "_Tooltip";
					}
					// Disables the icon when the column is narrower than 1.5 times the combined
					// label and icon width. For example, a label of 80 and an icon of 16 need a
					// column width of at least 144.
					header.OnLayoutUpdate.DoEveryTime(delegate (bool _upd, rect _rect, rect _clip)
					{
						image.RequestDisabled = _rect.w < (label.RelativeContentRect.w + image.RelativeContentRect.w) * 1.5f;
					});
				}

				header.AddChildGadget(label);
				if (image != null)
				{
					header.AddChildGadget(image);
				}

				headers[i] = header;
			}
			m_table.SetHeadings(headers);
			m_table.SetHeaderStyle("extension_options_table_header");

			m_table.ListBox.OnGadgetMoved.DoEveryTime(ListBoxReordered);

			// The splitter returned for (0, 3) stops taking mouse input. If no splitter is found,
			// this step is skipped.
			GridSplitter lastSplitter = m_table.Header.FindSplitter(0, 3);
			if (lastSplitter != null)
			{
				lastSplitter.HandleMouseEvents = false;
			}

			Button addOptionButton = FindGadget<Button>("button_add");
			if (addOptionButton != null)
			{
				addOptionButton.OnButtonClick.DoEveryTime(delegate
				{
					GMExtensionOption newOption = m_extension.CreateOption();
					// Focuses without panning. The new option is found only if its row is already
					// in the table by this point.
					FocusVariableEntry(newOption, false);
				});
			}

			Button addSectionButton = FindGadget<Button>("button_add_section");
			if (addSectionButton != null)
			{
				addSectionButton.OnButtonClick.DoEveryTime(delegate
				{
					GMExtensionOption newSection = m_extension.CreateOption();
					// A section is an option of type Label with a unique name generated from
					// "__extOptLabel".
					newSection.optName = m_extension.GetUniqueOptionName("__extOptLabel", newSection);
					newSection.optType = eExtensionOptionType.Label;

					FocusVariableEntry(newSection, false);
				});
			}
		}
		#endregion

		#region Setup
		/// <summary>
		/// Must be called before the window is used, because the table, the rows and the change
		/// watching all rely on the interface and extension stored here.
		/// </summary>
		public void SetupEditor(IWindowInterface _interface, GMExtension _obj)
		{
			m_interface = _interface;
			m_extension = _obj;
			PostSetup();


		}
		#endregion

		#region Functionality



		public void FocusVariableEntry(GMExtensionOption _res, bool _dopan = true)
		{
			// Rows are matched by reference to the option. If no row matches, nothing happens.
			TableRow option = m_table.GetRows().ToList().Find(delegate (TableRow _row)
			{
				GMExtensionOption opt = GetTableOption(_row);
				if (opt != null && opt == _res)
				{
					return true;
				}
				return false;
			});
			if (option != null)
			{
				m_table.ListBox.ScrollToItem(option);
				DnDExpressionInput input = option.FindGadget<DnDExpressionInput>("expr_name");
				if (input != null)
				{
					// Selects all of the name text before focusing, so that typing replaces the
					// whole name.
					input.TextBox.SelectAll();
					m_interface.SetFocus(input.TextBox, true, false, false);
					if (_dopan)
					{
						m_interface.PanToGadget(this);
					}
				}
			}
		}

		void ListBoxReordered(int _oldindex, int _newindex)
		{
			if (m_ignoreMovedEvent)
			{
				return;
			}
			if (m_extension != null)
			{
				// Rebuilds the whole option list from the current row order, keeping only
				// OptionTableRow rows. For example, dragging the third row to the top makes its
				// option first in the list.
				UndoManager.DoUndoableAction("Moved option", m_extension,
				delegate
				{
					m_extension.options = m_table.GetRows().OfType<OptionTableRow>().Select(r => r.Option).ToResourceList();
				});
			}
		}
		#endregion

		#region Post Setup
		void PostSetup()
		{
			// Order matters: the table must be found before Update fills it, and watching starts
			// only after the first build.
			Callback_LayoutCreated();
			Update();
			m_extension?.StartWatchingForChange(ExtensionChanged);
		}

		void ExtensionChanged(object _sender, string _propertyname)
		{
			if (ms_ignoreEvent)
			{
				return;
			}
			if (IgnoreNextEventFromThisObject)
			{
				return;
			}
			// Only changes to "options" rebuild the table; other property names are ignored.
			if (_propertyname == "options")
			{
				Update();
			}
		}
		#endregion

		#region Sorting
		/// <summary>
		/// Reconciles the rows with m_extension.options. It reuses a row whose option is still
		/// listed, creates rows for new options and destroys rows whose option has left the list.
		/// It then sorts the rows by list index and adds or moves each one in the list box to
		/// match.
		/// </summary>
		void Update()
		{
			m_ignoreMovedEvent = true;

			ResourceList<GMExtensionOption> optList = m_extension.options;

			List<TableRow> orderedList = new List<TableRow>();
			var prevOptTableRows = m_table.GetRows().OfType<OptionTableRow>().ToList();
			{
				if (optList != null)
				{
					// Build updated option list
					foreach (var prop in optList)
					{
						int found = prevOptTableRows.FindIndex(delegate (OptionTableRow _r)
						{
							return _r.Option == prop;
						});
						OptionTableRow opTableRow;

						if (found == -1)
						{
							// If we can't find a row, then we add a new one
							opTableRow = OptionTableRow.CreateNew("ExtensionEditor_OptionTableRow", m_interface, m_extension, prop);
							orderedList.Add(opTableRow);
						}
						else // We know a row already exists for this option
						{
							TableRow row = prevOptTableRows.FirstOrDefault(_r => _r.Option == prop);

							// An index beyond the current count is appended, because Insert would
							// fail there. The later Sort sets the final order in either case.
							if (found > orderedList.Count)
							{
								orderedList.Add(row);
							}
							else
							{
								orderedList.Insert(found, row);
							}
						}
					}
				}

				var opTableRows = from r in prevOptTableRows
								  select r.Option;
				// If the list is null, every previous row counts as unreferenced and is destroyed.
				if (optList != null) // Find rows that don't have matching options any more
				{
					opTableRows = from _p in opTableRows
								  where !optList.Contains(_p)
								  select _p;
				}
				var unreferencedRows = opTableRows.ToList();

				// Remove anything that used to exist
				foreach (var opt in unreferencedRows)
				{
					OptionTableRow row = prevOptTableRows.FirstOrDefault(_row => _row.Option == opt);
					if (row != null)
					{
						row.Destroy();
					}
				}
			}

			// Sort our new table rows so that we have the same order as the editor's list
			orderedList.Sort(SortTableRows);

			for (int i = 0; i < orderedList.Count; i++)
			{
				// A row already at index i is left alone. An index of -1 means the row is new, so
				// it is added at i.
				int index = m_table.ListBox.GetListItemIndex(orderedList[i]);
				if (index != i)
				{
					// Item doesn't exist in list box yet. Add it.
					if (index == -1)
					{
						m_table.AddRow(orderedList[i], i, false);
					}
					else // Move to new location in list
					{
						m_table.ListBox.MoveListItem(orderedList[i], i);
					}
				}
			}

			m_table.ListBox.UpdateRowColouring();

			RequireRender = true;
			m_ignoreMovedEvent = false;
		}

		/// <summary>
		/// Orders rows by their option's position in the extension's list. An option that is
		/// missing, or a null list, gives -1 and sorts first. For example, indexes 4 and 1 give 3,
		/// so a goes after b.
		/// </summary>
		int SortTableRows(TableRow a, TableRow b)
		{
			GMExtensionOption aOpt = GetTableOption(a);
			GMExtensionOption bOpt = GetTableOption(b);
			ResourceList<GMExtensionOption> ownerList = m_extension.options;

			int aIndex = ownerList?.IndexOf(aOpt) ?? -1;
			int bIndex = ownerList?.IndexOf(bOpt) ?? -1;

			return aIndex - bIndex;
		}

		static GMExtensionOption GetTableOption(TableRow row)
		{
			return (row as OptionTableRow).Option;
		}
		#endregion

		#region Destroy
		public override void Destroy()
		{
			// Stops watching first so that a destroyed window gets no more option changes.
			m_extension?.StopWatchingForChange(ExtensionChanged);
			base.Destroy();
		}
		#endregion

		#region Layouts

		/// <summary>
		/// Writes an "Options" element that holds the window info under "Window" plus the table
		/// layout. RestoreLayout reads back the same names.
		/// </summary>
		public void SaveLayout(XmlElement _rootNode, XmlDocument _doc)
		{
			XmlElement groupNode = _doc.CreateElement("Options");
			_rootNode.AppendChild(groupNode);

			new UserPrefs.WindowInfo(this, "Window").SaveLayout(_doc, groupNode);
			m_table.SaveLayout(groupNode, _doc);
		}

		public void RestoreLayout(XmlNode _rootNode)
		{
			XmlNode node = _rootNode.SelectSingleNode("Options");

			// A missing "Options" or "Window" node leaves the whole layout unchanged, including
			// the table's.
			if (node == null)
			{
				return;
			}

			XmlNode windowNode = node.SelectSingleNode("Window");

			if (windowNode == null)
			{
				return;
			}

			UserPrefs.WindowInfo wInfo = new UserPrefs.WindowInfo(this, "Window");

			wInfo.LoadLayout(windowNode);

			// The position and size are restored from the saved window info.
			Left = wInfo.left;
			Top = wInfo.top;
			Width = wInfo.width;
			Height = wInfo.height;

			m_table.RestoreLayout(node);
		}
		#endregion
	}
}
