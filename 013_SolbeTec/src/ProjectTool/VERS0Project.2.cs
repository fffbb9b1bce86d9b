/*
 * Wraps a loaded GMProject and answers path, validity and format queries, and it closes and saves
 * the project. Save can move the project to a new path before a full save, and it blocks until a
 * callback reports success or failure.
 */
using System;
using System.IO;
using System.Threading;
using SolbeTec;
using SolbeTec.ResourcesVERS0;
using GMTool;
using ResourceBase = SolbeTec.ResourcesVERS0.ResourceBase;

namespace ProjectTool
{
  public class VERS0Project : IProject
  {
    readonly GMProject mProject;
    readonly VERS0Format mFormat;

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
      // Returns false and does nothing when no project is current. Otherwise it stops watching,
      // closes and deletes the current project and clears it.
      if (ProjectInfo.Current != null)
      {
        mProject.Watcher.StopWatching();
        ProjectInfo.CloseProject(mProject);
        ProjectInfo.Current.Delete();
        ProjectInfo.Current = null;
        return true;
      }
      return false;
    }

    public bool Save(string _path)
    {
      bool isSaved = false;
      bool success = false;
      // The project moves only for a non-blank path that differs from the current one; otherwise
      // it is saved in place.
      if (!string.IsNullOrWhiteSpace(_path) && _path != GetPath())
      {
        string oldNameNoext = Path.GetFileNameWithoutExtension(_path);
        
        // tell project to save as a new path
        mProject.SaveAs(Path.GetDirectoryName(_path));
        ProjectInfo.ChangeProjectPath(mProject, _path);
        
        if (!string.Equals(oldNameNoext, mProject.name, StringComparison.OrdinalIgnoreCase))
        {
          // if name changed, remove the resource_order file matching the original name
          string resourceOrderPath = Path.Combine(Path.GetDirectoryName(_path), mProject.name + ".resource_order");
          
          if (File.Exists(resourceOrderPath))
          {
            File.Delete(resourceOrderPath);
          }
        }

        // The project takes the target file's name only after any stale resource_order file has
        // been removed.
        mProject.name = oldNameNoext;
      }

      Console.Write("Saving...");
      mProject.FullSave(
        (ResourceBase _res) => {Console.WriteLine("Success"); isSaved = true; success = true; },
        (ResourceBase _res, float _progress) => {Console.Write(".");},
        (ResourceBase _res) => {Console.WriteLine("Failed"); isSaved = true;});
      // Only the success callback sets success, so a failed save returns false.
      while (!isSaved)
      {
        Thread.Sleep(1);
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
