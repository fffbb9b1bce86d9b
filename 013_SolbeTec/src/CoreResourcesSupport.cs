/*
 * Wraps setup, lookup, save and load of the Resources model behind a switch on a format string,
 * and turns the model's callback-based save and load into blocking calls that report to the
 * console. SetupCoreResources must run first. It installs the default file and message functions,
 * scans for resources, gives GMProject a new license module list and records the format in
 * ProjectFormat, which ResourceExists later switches on. Each save and load method passes success,
 * progress and failure callbacks and prints a dot per progress report. Most of them then poll a
 * local flag every millisecond until a callback sets it. Every alias names SolbeTec.Resources, so
 * the per-format methods all reach the same types, while the VERSIONED save and load use the
 * SaveParameters and task-based entry points.
 */
namespace SolbeTec
{
    using System;
    using System.Threading;
    // The five model versions this switch was written for stand as the one model (SolbeTec.Resources).
    using ResourcesLTS22 = SolbeTec.Resources;
    using ResourcesJUN23 = SolbeTec.Resources;
    using ResourcesAUG23 = SolbeTec.Resources;
    using ResourcesNOV23 = SolbeTec.Resources;
    using ResourcesVERS0 = SolbeTec.Resources;

    public static class CoreResourcesSupport
    {
        static public bool UseDefaultFolders = true;

        /// <summary>
        /// Empty until SetupCoreResources runs, and ResourceExists answers false for any format it
        /// does not list, so lookups made before setup always return false.
        /// </summary>
        static public string ProjectFormat = "";

        /// <summary>
        /// Runs the four setup steps for a listed format; an unknown or null string matches no
        /// case, so nothing is set up, yet it is still stored as ProjectFormat.
        /// </summary>
        static public void SetupCoreResources(string _format)
        {
            switch (_format)
            {
                // FindAllResources runs after the default file and message functions are
                // installed, so the scan has them in place.
                case "LTS22":
                    ResourcesLTS22.FileIO.SetDefaultFileFunctions();
                    ResourcesLTS22.MessageIO.SetDefaultMessageFunctions();
                    ResourcesLTS22.ResourceInfo.FindAllResources();
                    // LicenseModules gets a fresh AllOptionsList on every setup call, replacing
                    // whatever an earlier call assigned.
                    ResourcesLTS22.GMProject.LicenseModules = new ResourcesLTS22.AllOptionsList();
                    break;
                case "JUN23":
                    ResourcesJUN23.FileIO.SetDefaultFileFunctions();
                    ResourcesJUN23.MessageIO.SetDefaultMessageFunctions();
                    ResourcesJUN23.ResourceInfo.FindAllResources();
                    ResourcesJUN23.GMProject.LicenseModules = new ResourcesJUN23.AllOptionsList();
                    break;
                case "AUG23":
                    ResourcesAUG23.FileIO.SetDefaultFileFunctions();
                    ResourcesAUG23.MessageIO.SetDefaultMessageFunctions();
                    ResourcesAUG23.ResourceInfo.FindAllResources();
                    ResourcesAUG23.GMProject.LicenseModules = new ResourcesAUG23.AllOptionsList();
                    break;
                case "NOV23":
                    ResourcesNOV23.FileIO.SetDefaultFileFunctions();
                    ResourcesNOV23.MessageIO.SetDefaultMessageFunctions();
                    ResourcesNOV23.ResourceInfo.FindAllResources();
                    ResourcesNOV23.GMProject.LicenseModules = new ResourcesNOV23.AllOptionsList();
                    break;
                case "VERS0":
                    ResourcesVERS0.FileIO.SetDefaultFileFunctions();
                    ResourcesVERS0.MessageIO.SetDefaultMessageFunctions();
                    ResourcesVERS0.ResourceInfo.FindAllResources();
                    ResourcesVERS0.GMProject.LicenseModules = new ResourcesVERS0.AllOptionsList();
                    break;
                case "VERSIONED":
                    Resources.FileIO.SetDefaultFileFunctions();
                    Resources.MessageIO.SetDefaultMessageFunctions();
                    Resources.ResourceInfo.FindAllResources();
                    Resources.GMProject.LicenseModules = new Resources.AllOptionsList();
                    break;
            }
            // Stored whatever the switch matched: "DEC23" leaves the model untouched but sets
            // ProjectFormat to "DEC23", after which ResourceExists returns false for every name.
            ProjectFormat = _format;
        }

        /// <summary>
        /// True only when the format is listed, a current project is open and a resource with that
        /// name is found; a null ProjectInfo.Current makes the ?. yield null, which compares as
        /// false.
        /// </summary>
        static public bool ResourceExists(string _resourceName)
        {
            switch (ProjectFormat)
            {
                case "LTS22":
                    return ResourcesLTS22.ProjectInfo.Current?.FindResourceByName(_resourceName) != null;
                case "JUN23":
                    return ResourcesJUN23.ProjectInfo.Current?.FindResourceByName(_resourceName) != null;
                case "AUG23":
                    return ResourcesAUG23.ProjectInfo.Current?.FindResourceByName(_resourceName) != null;
                case "NOV23":
                    return ResourcesNOV23.ProjectInfo.Current?.FindResourceByName(_resourceName) != null;
                case "VERS0":
                    return ResourcesVERS0.ProjectInfo.Current?.FindResourceByName(_resourceName) != null;
                case "VERSIONED":
                    return Resources.ProjectInfo.Current?.FindResourceByName(_resourceName) != null;
            }
            return false;
        }

        /// <summary>
        /// Blocks until the save reports success or failure, then returns the same project it was
        /// given, so the return value looks the same for both outcomes and the console text is the
        /// only sign of which one happened.
        /// </summary>
        static public ResourcesLTS22.GMProject SaveProjectLTS22(ResourcesLTS22.GMProject _project)
        {
            Console.Write("Saving...");
            bool isSaved = false;
            // The success and failure callbacks both set isSaved, so the wait below ends either
            // way; the progress callback only prints a dot.
            _project.FullSave(
                (_res) =>
                {
                    Console.WriteLine("Success");
                    isSaved = true;
                },
                (_res, _progress) =>
                {
                    Console.Write(".");
                },
                (_res) =>
                {
                    Console.WriteLine("Failed");
                    isSaved = true;
                }
            );
            // Polls every millisecond with no timeout, so the call returns only after one of the
            // two callbacks has run.
            while (!isSaved)
            {
                Thread.Sleep(1);
            }
            return _project;
        }

        /// <summary>
        /// Same blocking save as SaveProjectLTS22, for the JUN23 alias.
        /// </summary>
        static public ResourcesJUN23.GMProject SaveProjectJUN23(ResourcesJUN23.GMProject _project)
        {
            Console.Write("Saving...");
            bool isSaved = false;
            _project.FullSave(
                (_res) =>
                {
                    Console.WriteLine("Success");
                    isSaved = true;
                },
                (_res, _progress) =>
                {
                    Console.Write(".");
                },
                (_res) =>
                {
                    Console.WriteLine("Failed");
                    isSaved = true;
                }
            );
            while (!isSaved)
            {
                Thread.Sleep(1);
            }
            return _project;
        }

        /// <summary>
        /// Same blocking save as SaveProjectLTS22, for the AUG23 alias.
        /// </summary>
        static public ResourcesAUG23.GMProject SaveProjectAUG23(ResourcesAUG23.GMProject _project)
        {
            Console.Write("Saving...");
            bool isSaved = false;
            _project.FullSave(
                (_res) =>
                {
                    Console.WriteLine("Success");
                    isSaved = true;
                },
                (_res, _progress) =>
                {
                    Console.Write(".");
                },
                (_res) =>
                {
                    Console.WriteLine("Failed");
                    isSaved = true;
                }
            );
            while (!isSaved)
            {
                Thread.Sleep(1);
            }
            return _project;
        }

        /// <summary>
        /// Like SaveProjectLTS22, but a null project is tolerated: the ?. skips FullSave and the
        /// loop condition fails at once, so it prints "Saving..." and returns null.
        /// </summary>
        static public ResourcesNOV23.GMProject SaveProjectNOV23(ResourcesNOV23.GMProject _project)
        {
            Console.Write("Saving...");
            bool isSaved = false;
            _project?.FullSave(
                (_res) =>
                {
                    Console.WriteLine("Success");
                    isSaved = true;
                },
                (_res, _progress) =>
                {
                    Console.Write(".");
                },
                (_res) =>
                {
                    Console.WriteLine("Failed");
                    isSaved = true;
                }
            );
            while (!isSaved && _project != null)
            {
                Thread.Sleep(1);
            }
            return _project;
        }

        /// <summary>
        /// Same blocking save as SaveProjectLTS22, for the VERS0 alias.
        /// </summary>
        static public ResourcesVERS0.GMProject SaveProjectVERS0(ResourcesVERS0.GMProject _project)
        {
            Console.Write("Saving...");
            bool isSaved = false;
            _project.FullSave(
                (_res) =>
                {
                    Console.WriteLine("Success");
                    isSaved = true;
                },
                (_res, _progress) =>
                {
                    Console.Write(".");
                },
                (_res) =>
                {
                    Console.WriteLine("Failed");
                    isSaved = true;
                }
            );
            while (!isSaved)
            {
                Thread.Sleep(1);
            }
            return _project;
        }

        /// <summary>
        /// Returns null when the save succeeds and the serialisation exception when it fails, so
        /// callers can act on the cause rather than only the console text.
        /// </summary>
        static public Exception SaveProject(Resources.GMProject _project)
        {
            Console.Write("Saving...");
            bool complete = false;
            Exception ex = null;
            _project.FullSave(new Resources.ResourceBase.SaveParameters
                (
                 (_onSuccess) =>
                 {
                     Console.WriteLine("Success");
                     complete = true;
                 },
                (_progress) =>
                {
                    Console.Write(".");
                },
                (_res, _serialiseException) =>
                {
                    Console.WriteLine("Failed: " + _serialiseException.Message);
                    ex = _serialiseException;
                    // This Volatile write comes after ex is set and pairs with the Volatile read
                    // in the loop, so once the loop sees complete as true it also sees the
                    // exception stored just before.
                    Volatile.Write(ref complete, true);
                }
            ));
            while (!Volatile.Read(ref complete))
            {
                Thread.Sleep(1);
            }
            return ex;
        }

        /// <summary>
        /// Returns the loaded project, or null when LoadProject returns false, when the failure
        /// callback runs, or when the loaded resource is not a GMProject, since the as cast then
        /// yields null.
        /// </summary>
        static public ResourcesLTS22.GMProject LoadProjectLTS22(string _path)
        {
            ResourcesLTS22.GMProject proj = null;
            bool isLoaded = false;
            Console.Write("Loading...");
            bool success = ResourcesLTS22.ProjectInfo.LoadProject(
            _path, true,
            (_res) =>
            {
                Console.WriteLine("Success");
                proj = _res as ResourcesLTS22.GMProject;
                isLoaded = true;
            },
            (_res, _progress) =>
            {
                Console.Write(".");
            },
            (_res) =>
            {
                Console.WriteLine("Failed");
                isLoaded = true;
            }
        );

            // Waits only when LoadProject returned true; on false no callback is awaited and proj
            // is returned still null.
            if (success)
            {
                while (!isLoaded)
                {
                    Thread.Sleep(1);
                }
            }
            return proj;
        }

        /// <summary>
        /// Same blocking load as LoadProjectLTS22, for the JUN23 alias.
        /// </summary>
        static public ResourcesJUN23.GMProject LoadProjectJUN23(string _path)
        {
            ResourcesJUN23.GMProject proj = null;
            bool isLoaded = false;
            Console.Write("Loading...");
            bool success = ResourcesJUN23.ProjectInfo.LoadProject(
            _path, true,
            (_res) =>
            {
                Console.WriteLine("Success");
                proj = _res as ResourcesJUN23.GMProject;
                isLoaded = true;
            },
            (_res, _progress) =>
            {
                Console.Write(".");
            },
            (_res) =>
            {
                Console.WriteLine("Failed");
                isLoaded = true;
            }
        );

            if (success)
            {
                while (!isLoaded)
                {
                    Thread.Sleep(1);
                }
            }
            return proj;
        }

        /// <summary>
        /// Same blocking load as LoadProjectLTS22, for the AUG23 alias.
        /// </summary>
        static public ResourcesAUG23.GMProject LoadProjectAUG23(string _path)
        {
            ResourcesAUG23.GMProject proj = null;
            bool isLoaded = false;
            Console.Write("Loading...");
            bool success = ResourcesAUG23.ProjectInfo.LoadProject(
            _path, true,
            (_res) =>
            {
                Console.WriteLine("Success");
                proj = _res as ResourcesAUG23.GMProject;
                isLoaded = true;
            },
            (_res, _progress) =>
            {
                Console.Write(".");
            },
            (_res) =>
            {
                Console.WriteLine("Failed");
                isLoaded = true;
            }
        );

            if (success)
            {
                while (!isLoaded)
                {
                    Thread.Sleep(1);
                }
            }
            return proj;
        }

        /// <summary>
        /// Same blocking load as LoadProjectLTS22, for the NOV23 alias.
        /// </summary>
        static public ResourcesNOV23.GMProject LoadProjectNOV23(string _path)
        {
            ResourcesNOV23.GMProject proj = null;
            bool isLoaded = false;
            Console.Write("Loading...");
            bool success = ResourcesNOV23.ProjectInfo.LoadProject(
            _path, true,
            (_res) =>
            {
                Console.WriteLine("Success");
                proj = _res as ResourcesNOV23.GMProject;
                isLoaded = true;
            },
            (_res, _progress) =>
            {
                Console.Write(".");
            },
            (_res) =>
            {
                Console.WriteLine("Failed");
                isLoaded = true;
            }
        );

            if (success)
            {
                while (!isLoaded)
                {
                    Thread.Sleep(1);
                }
            }
            return proj;
        }

        /// <summary>
        /// Same blocking load as LoadProjectLTS22, for the VERS0 alias.
        /// </summary>
        static public ResourcesVERS0.GMProject LoadProjectVERS0(string _path)
        {
            ResourcesVERS0.GMProject proj = null;
            bool isLoaded = false;
            Console.Write("Loading...");
            bool success = ResourcesVERS0.ProjectInfo.LoadProject(
            _path, true,
            (_res) =>
            {
                Console.WriteLine("Success");
                proj = _res as ResourcesVERS0.GMProject;
                isLoaded = true;
            },
            (_res, _progress) =>
            {
                Console.Write(".");
            },
            (_res) =>
            {
                Console.WriteLine("Failed");
                isLoaded = true;
            }
        );

            if (success)
            {
                while (!isLoaded)
                {
                    Thread.Sleep(1);
                }
            }
            return proj;
        }

        /// <summary>
        /// Waits on the task returned by LoadProjectOnTask instead of polling a flag, and returns
        /// the project set by the success callback, or null if that callback never sets one.
        /// </summary>
        static public Resources.GMProject LoadProjectVERSIONED(string _path)
        {
            Resources.GMProject proj = null;

            Console.Write("Loading...");

            var serialiserSettings = new Resources.YYPSerialiser.SerialiserSettings(true);

            var task = Resources.ProjectInfo.LoadProjectOnTask(_path, true, serialiserSettings, false,
                _onSuccess =>
                {
                    Console.WriteLine("Success");
                    proj = _onSuccess.Resource as Resources.GMProject;
                },
                (_progress) =>
                {
                    Console.Write(".");
                },
                (_onFailed) =>
                {
                    // Only prints the failure; proj stays null, and that null is how the caller
                    // learns of it.
                    Console.WriteLine("Failed: " + _onFailed.SerialiseException.Message);
                });

            // Wait blocks the calling thread; if the task faults, Wait rethrows its exception
            // wrapped in an AggregateException instead of returning.
            task.Wait();
            return proj;
        }
    }
}
