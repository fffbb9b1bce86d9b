using YYResources = SolbeTec.Resources;

namespace ProjectTool
{
    /// <summary>
    /// Wraps a GMProject loaded by VERSFormat.
    /// </summary>
    public class VERSProject : IProject
    {
        private readonly YYResources.GMProject mProject;

        private readonly VERSFormat mFormat;

        public VERSProject(VERSFormat _format, YYResources.GMProject _project)
        {
            mProject = _project;
            mFormat = _format;
        }

        /// <summary>
        /// Gets the path to where this project is stored
        /// </summary>
        public string GetPath()
        {
            return mProject?.pathToYYP ?? "";
        }

        /// <summary>
        /// Checks to see if this was a valid instance of the game project
        /// </summary>
        public bool IsValid()
        {
            return mProject != null;
        }

        /// <summary>
        /// Closes the project
        /// </summary>
        public bool Close()
        {
            // Acts on the global ProjectInfo.Current rather than checking this project, and
            // returns false when no project is current.
            if (YYResources.ProjectInfo.Current != null)
            {
                // The watcher is stopped before the project is closed and its info deleted, then
                // the global is cleared.
                mProject.Watcher.StopWatching();
                YYResources.ProjectInfo.CloseProject(mProject);
                YYResources.ProjectInfo.Current.Delete();
                YYResources.ProjectInfo.Current = null;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Saves the project to a specific path in the supported format for this project
        /// </summary>
        /// <param name="_path">The path to where the project should be saved (this overrides the original save path)</param>
        public bool Save(string _path)
        {           
            bool success = false;
            bool isSaved = false;

            // If we're saving to a new path then we need to copy all 
            // resources to this new path first as it won't know how to do this
            if (false == string.IsNullOrWhiteSpace(_path) && _path != GetPath())
            {
                // This forces the save to save everything back out to disk 
                // as the loading code will have loaded other projects version of the code resources which will cause save of EVs and Code to be skipped

                string ShortName = System.IO.Path.GetFileNameWithoutExtension(_path);
                // Read before SerialiserSetpathToYYP so it holds the folder in use until then, and
                // the copy below comes from there.
                string srcDir = mProject.pathToProjectFolder;

                // Cleared so the full save writes every file to the new location.
                mProject.isReadOnly = false;
                mProject.SerialiserSetpathToYYP(_path);
                mProject.CopyResourceFilesFrom(srcDir);

                // The project takes the target file's name, e.g. "out/NewGame.yyp" gives
                // "NewGame".
                string previousName = mProject.name;
                mProject.name = ShortName;

                // Explicitly delete a pre-existing resource_order file of the same name as in this new location
                // this is because GMProject Full Save will only update the resource order file if the name is different
                // from any possible existing resource order file, even if its not there to be overwritten.  we will
                // here though use base.Save to do the saving, but we still need to ensure that the order file is created

                if (!string.Equals(ShortName, previousName, System.StringComparison.OrdinalIgnoreCase))
                {
                    // One more thing - we want to do the save at a point of generating a resource order
                    // file.  This is so that regardless of what the target folder for the yyp was (e.g. imports)
                    // and contained.  The reason it doesn't generate one right now is because when we save the target
                    // location but with the same project name as what is being overwritten, the save process skips over saving
                    // the yyp, which skips over generating a resource order file.
                    //
                    // So we need to delete a pre-existing <ProjectName>.resource_order file in the target location.

                    string orderFileName = System.IO.Path.Combine( System.IO.Path.GetDirectoryName(_path), mProject.name + ".resource_order");
                    if(System.IO.File.Exists(orderFileName))
                    {
                        System.IO.File.Delete(orderFileName);
                    }
                }
            }
            
            System.Console.Write("Saving...");
            // FullSave reports through callbacks. The failure callback sets only isSaved, so
            // success stays false.
            mProject.FullSave(new YYResources.ResourceBase.SaveParameters(
                _successSaving: ( _res ) => {
                    System.Console.WriteLine("Success");
                    isSaved = true;
                    success = true;
                },
                _progressUpdate: ( _progress ) => {
                    System.Console.Write(".");
                },
                _failedSaving: ( _res, _serialiseException ) =>
                {
                    System.Console.WriteLine("Failed: " + _serialiseException.Message);
                    isSaved = true;
                })
            );

            // Blocks, polling every millisecond, until one of the two callbacks has run.
            while (false == isSaved)
            {
                System.Threading.Thread.Sleep(1);
            }
            
            return success;
        }

        /// <summary>
        /// Gets the format of this project
        /// </summary>
        /// <returns></returns>
        public IProjectFormat Format()
        {
            return mFormat;
        }

        /// <summary>
        /// Accessor for the base project
        /// </summary>
        /// <returns></returns>
        public YYResources.GMProject Project()
        {
            return mProject;
        }
    }
}
