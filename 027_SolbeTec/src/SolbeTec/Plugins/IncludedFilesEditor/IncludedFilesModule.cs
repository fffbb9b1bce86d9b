using System;
using System.IO;
using System.Linq;

using CorePlugins.Attributes;

using SolbeTec.FileAPI;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Resources;
using SolbeTec.Utils;

namespace SolbeTec.Plugins.IncludedFilesEditor
{
	/// <summary>
	/// The included files editor (written from its entry point and callers): the open project's included files, those
	/// in its datafiles folder. Adding copies a file into the folder, renaming and removing rename and delete the file
	/// there; the watcher (IncludedFilesWatcher) keeps the project's entries in step and the list follows its events.
	/// The picked file's export to each target is its copy mask, a bit a target (Targets.TargetList).
	/// </summary>
	[Module("Included Files", "Edits the project's included files")]
	public class IncludedFilesModule : IProvideIDE
	{
		private static Window ms_window;
		private ModulePackage m_ide;
		private ListBox m_files;
		private TextBox m_name;
		private ListBox m_targets;

		public void Initialise(ModulePackage _ide)
		{
			m_ide = _ide;
			if (ms_window != null || ProjectInfo.Current == null)
			{
				if (ms_window != null)
					_ide.WindowManager.SetFocus(ms_window, true, false, false);
				PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
				return;
			}
			ms_window = _ide.WindowManager.CreateLayout("IncludedFilesWindow").FirstOrDefault() as Window;
			m_files = ms_window.FindGadget<ListBox>("included_files");
			m_name = ms_window.FindGadget<TextBox>("file_name");
			m_targets = ms_window.FindGadget<ListBox>("platformList");
			ms_window.FindGadget<Button>("add_file").OnButtonClick.DoEveryTime(AddFile);
			ms_window.FindGadget<Button>("rename_file").OnButtonClick.DoEveryTime(RenameFile);
			ms_window.FindGadget<Button>("remove_file").OnButtonClick.DoEveryTime(RemoveFile);
			ms_window.FindGadget<Button>("AllButton").OnButtonClick.DoEveryTime(() => SetMask(-1));
			ms_window.FindGadget<Button>("NoneButton").OnButtonClick.DoEveryTime(() => SetMask(0));
			m_files.OnGadgetSelected.DoEveryTime((_item, _index) => ShowFile());
			foreach (var target in Targets.TargetList)
			{
				// The Reddit target is offered only with its feature.
				if (target.Key == Targets.kTARGET_REDDIT && !IDE.Reddit_FeatureAllowed)
					continue;
				var check = new CheckBox { LayoutID = new LayoutID(target.Value), LocalisedLabel = target.Value, Tag = target.Key };
				check.OnUpdated.DoEveryTime(_checked => SetTarget((int)check.Tag, _checked));
				m_targets.AddListItem(check);
			}

			IncludedFilesWatcher.OnIncludedFileCreated += FilesChanged;
			IncludedFilesWatcher.OnIncludedFileDeleted += FilesChanged;
			IncludedFilesWatcher.OnIncludedFileModified += FilesChanged;
			ms_window.OnDestroyed.DoOnce(_ => Shutdown());
			// The data folder is scanned now and watched while the editor is open.
			IncludedFilesWatcher.RestartFileWatcher();
			ShowFiles();
			_ide.WindowManager.AddWindow(ms_window, false, false);
			_ide.WindowManager.SetFocus(ms_window, true, false, false);
		}

		private string DataFolder => Path.Combine(Path.GetDirectoryName(ProjectInfo.Current.pathToYYP), "datafiles");

		private GMIncludedFile Selected => m_files.SelectedItem?.Tag as GMIncludedFile;

		private string FullPath(GMIncludedFile _file) => Path.Combine(Path.GetDirectoryName(ProjectInfo.Current.pathToYYP), _file.fullFilePath);

		private void FilesChanged(GMIncludedFile _file) => ShowFiles();

		/// <summary>Lists the project's included files, keeping the one picked.</summary>
		private void ShowFiles()
		{
			var picked = Selected;
			m_files.RemoveAllListItems();
			foreach (var file in ProjectInfo.Current.IncludedFiles.OrderBy(f => f.fullFilePath))
				m_files.AddListItem(new Label { Caption = file.fullFilePath, Tag = file });
			var again = m_files.Items.FirstOrDefault(i => i.Tag == picked);
			if (again != null)
				m_files.SelectListItem(m_files.Items.IndexOf(again));
			else
				ShowFile();
		}

		/// <summary>Shows the picked file's name and the targets it is exported to.</summary>
		private void ShowFile()
		{
			var file = Selected;
			m_name.Text = file?.name ?? string.Empty;
			foreach (CheckBox check in m_targets.Items.OfType<CheckBox>())
				check.SetChecked(file != null && (file.CopyToMask & (1L << (int)check.Tag)) != 0);
		}

		private void AddFile()
		{
			var dialog = FileSystem.OpenFileDialog();
			dialog.ShowDialog((_path, _filter) =>
			{
				string source = _path as string;
				Directory.CreateDirectory(DataFolder);
				File.Copy(source, Path.Combine(DataFolder, Path.GetFileName(source)), true);
			});
		}

		private void RenameFile()
		{
			var file = Selected;
			if (file == null || string.IsNullOrWhiteSpace(m_name.Text) || m_name.Text == file.name)
				return;
			string from = FullPath(file);
			File.Move(from, Path.Combine(Path.GetDirectoryName(from), m_name.Text));
		}

		private void RemoveFile()
		{
			var file = Selected;
			if (file != null)
				File.Delete(FullPath(file));
		}

		private void SetTarget(int _target, bool _export)
		{
			var file = Selected;
			if (file == null)
				return;
			file.CopyToMask = _export ? file.CopyToMask | (1L << _target) : file.CopyToMask & ~(1L << _target);
		}

		private void SetMask(long _mask)
		{
			var file = Selected;
			if (file == null)
				return;
			file.CopyToMask = _mask;
			ShowFile();
		}

		[PluginFunction("close_included_files_editor", "close_project_layout", "Close the included files editor", "function")]
		public void Close() => ms_window?.Close();

		private void Shutdown()
		{
			IncludedFilesWatcher.OnIncludedFileCreated -= FilesChanged;
			IncludedFilesWatcher.OnIncludedFileDeleted -= FilesChanged;
			IncludedFilesWatcher.OnIncludedFileModified -= FilesChanged;
			ms_window = null;
			PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
		}
	}
}
