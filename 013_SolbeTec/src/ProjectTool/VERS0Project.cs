/*
 * Pairs a loaded GMProject with the VERS0Format that produced it and exposes path, validity, close
 * and save. Saving to a different path first saves a copy there and repoints the project, then
 * always runs a full save and blocks until its callbacks fire. Close stops file watching, closes
 * and deletes the project, and clears the current project only when it is this one.
 */
using SolbeTec.Resources;

namespace ProjectTool
{
	public class VERS0Project : IProject
	{
		private readonly GMProject mProject;
		private readonly VERS0Format mFormat;

		public VERS0Project(VERS0Format _format, GMProject _project)
		{
			mProject = _project;
			mFormat = _format;
		}

		public string GetPath()
		{
			return ProjectInfo.GetProjectPath(mProject);
		}

		public bool IsValid()
		{
			return mProject != null;
		}

		public bool Close()
		{
			// Returns false and leaves mProject untouched when no project is current.
			if (ProjectInfo.Current != null)
			{
				mProject.Watcher.StopWatching();
				ProjectInfo.CloseProject(mProject);
				// The project closed is this one: a converted project that the conversion chain closes after
				// loading the result must leave that result current.
				mProject.Delete();
				if (ProjectInfo.Current == mProject)
					ProjectInfo.Current = null;
				return true;
			}
			return false;
		}

		public bool Save(string _path)
		{
			bool isSaved = false;
			bool success = false;

			// A blank path, or the project's own path, skips the save-as step and saves in place.
			if (!string.IsNullOrWhiteSpace(_path) && _path != GetPath())
			{
				string name = System.IO.Path.GetFileNameWithoutExtension(_path);
				mProject.SaveAs(System.IO.Path.GetDirectoryName(_path), null);
				ProjectInfo.ChangeProjectPath(mProject, _path);

				// Delete extra resource_order file
				if (!string.Equals(name, mProject.name, StringComparison.OrdinalIgnoreCase))
				{
					// Example: saving to dir/Beta.yyp while the name is Alpha deletes
					// dir/Alpha.resource_order. The comparison ignores case, so "alpha" and
					// "Alpha" count as the same name and nothing is deleted.
					string orderPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(_path), mProject.name + ".resource_order");
					if (System.IO.File.Exists(orderPath))
					{
						System.IO.File.Delete(orderPath);
					}
				}

				mProject.name = name;
			}

			Console.Write("Saving...");
			mProject.FullSave(delegate (ResourceBase _res) { Console.WriteLine("Success"); isSaved = true; success = true; }
				, delegate (ResourceBase _res, float _progress) { Console.Write("."); }
				, delegate (ResourceBase _res) { Console.WriteLine("Failed"); isSaved = true; }
				);
			// The loop polls every millisecond until either callback sets isSaved, and only the
			// success callback makes the result true.
			while (!isSaved)
			{
				System.Threading.Thread.Sleep(1);
			}

			return success;
		}

		public IProjectFormat Format()
		{
			return mFormat;
		}

		public GMProject Project()
		{
			return mProject;
		}
	}
}
