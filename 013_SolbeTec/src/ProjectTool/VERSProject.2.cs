/*
 * Wraps a loaded GMProject together with the format that produced it, so the loader can query its
 * path and validity, save it and close it. Saving to a new path re-points serialisation and copies
 * resource files before a full save. Save then waits for the save callbacks before returning.
 */
using SolbeTec;
using SolbeTec.Data;
using SolbeTec.Resources;

namespace  ProjectTool;

public class VERSProject : IProject
{
    public VERSProject(VERSFormat _format, SolbeTec.Resources.GMProject _project)
    {
        mProject = _project;
        mFormat = _format;
    }

    public string GetPath()
    {
        // Returns an empty string when no project is held.
        return mProject?.pathToYYP ?? "";
    }

    public bool IsValid()
    {
        return null != mProject;
    }

    public bool Close()
    {
        // Acts only when a global current project exists: it stops file watching, closes this
        // project, deletes the current project info and clears it. Otherwise it returns false and
        // changes nothing.
        if (null != SolbeTec.Resources.ProjectInfo.Current)
        {
            mProject.Watcher.StopWatching();
            SolbeTec.Resources.ProjectInfo.CloseProject(mProject);
            SolbeTec.Resources.ProjectInfo.Current.Delete();
            SolbeTec.Resources.ProjectInfo.Current = null;
            return true;
        }
        return false;
    }

    public bool Save(string _path)
    {
        bool isSaved = false;
        bool success = false;
        // Only a non-empty path that differs from the current one moves the project; otherwise the
        // full save goes to where the project already is.
        if (!string.IsNullOrWhiteSpace(_path) && (_path != GetPath()))
        {
            string newNameIfWeRenameTheProject = Path.GetFileNameWithoutExtension(_path);
            // trigger a save of all resource's files where-ever they are
            string oldProjectFolder = mProject.pathToProjectFolder;
            mProject.isReadOnly = false; // don't let it block the serialisation/save
            mProject.SerialiserSetpathToYYP(_path); // set-up where to save the project
            mProject.CopyResourceFilesFrom(oldProjectFolder); // where it makes sense copies sprites etc to the new location
            string oldProjectName = mProject.name;
            mProject.name = newNameIfWeRenameTheProject;
            // When the name changes, compared case-insensitively, any .resource_order file already
            // named after the new project in the target folder is deleted.
            if (false == string.Equals(newNameIfWeRenameTheProject, oldProjectName, StringComparison.OrdinalIgnoreCase))
            {
                string resourceOrderPath = Path.Combine(Path.GetDirectoryName(_path) ?? string.Empty,
                    mProject.name + ".resource_order");
                if (File.Exists(resourceOrderPath))
                {
                    File.Delete(resourceOrderPath);
                }
            }
        }

        Console.Write("Saving...");
        // FullSave reports through callbacks. isSaved records that either callback has run, and
        // success is set only by the success callback.
        mProject.FullSave(new
            SolbeTec.Resources.ResourceBase.SaveParameters(
                _onSuccess: _res =>
                {
                    Console.WriteLine("Success");
                    isSaved = true;
                    success = true;
                },
                _onProgressBarUpdate: _progress =>
                {
                    Console.Write(".");
                },
                _onFailed: (_res, _serialiseException) =>
                {
                    Console.WriteLine("Failed: " + _serialiseException.Message);
                    isSaved = true;
                })
        );

        // Polls every millisecond until a callback has run, so the method blocks until the save
        // ends.
        while (false == isSaved)
        {
            Thread.Sleep(1);
        }

        return success;
    }

    public IProjectFormat Format()
    {
        return mFormat;
    }

    public SolbeTec.Resources.GMProject Project()
    {
        return mProject;
    }

    readonly SolbeTec.Resources.GMProject mProject;
    readonly VERSFormat mFormat;
}
