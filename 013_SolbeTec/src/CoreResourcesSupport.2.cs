/*
 * Routes project setup, resource lookup, saving and loading to one of several parallel resource
 * libraries, chosen by a format string. SetupCoreResources must run first. It wires the chosen
 * library's file and message handlers, scans its resources, assigns its license modules and
 * records the format in ProjectFormat, which ResourceExists then switches on. Each SaveProject
 * overload and LoadProject method turns a callback-driven save or load into a blocking call. Its
 * callbacks write a completion flag or result into a captured local, and the calling thread sleeps
 * one millisecond at a time until that happens, printing progress dots to the console meanwhile.
 */
using System;
using System.Threading;
using Newtonsoft.Json;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Extensions;
using SolbeTec.Resources;
using SolbeTec.ResourcesVERS0;
using SolbeTec.ResourcesNOV23;
using SolbeTec.ResourcesAUG23;
using SolbeTec.ResourcesJUN23;
using SolbeTec.ResourcesLTS22;
using SolbeTec.Resources.YYPSerialiser;
using SolbeTec.GMLParserLibrary;

namespace SolbeTec
{
	/// <summary>
	/// All members are static, so ProjectFormat is process-wide: every caller sees the format from
	/// the last SetupCoreResources call.
	/// </summary>
	public static class CoreResourcesSupport
	{
		public static bool UseDefaultFolders = true;
		/// <summary>
		/// Empty until SetupCoreResources runs. While it is empty, or holds a string that matches
		/// no case, ResourceExists returns false.
		/// </summary>
		public static string ProjectFormat = "";

		/// <summary>
		/// For a known format the calls run in a fixed order: file functions, message functions,
		/// resource discovery, then a fresh AllOptionsList as license modules. An unknown format
		/// matches no case, so no library is set up, yet it is still stored in ProjectFormat.
		/// Calling again with another format sets that library up too, and nothing here undoes the
		/// earlier one.
		/// </summary>
		public static void SetupCoreResources(string _format)
		{
			switch (_format)
			{
                case "LTS22":
                    {
                        SolbeTec.ResourcesLTS22.FileIO.SetDefaultFileFunctions();
                        SolbeTec.ResourcesLTS22.MessageIO.SetDefaultMessageFunctions();
                        SolbeTec.ResourcesLTS22.ResourceInfo.FindAllResources();
                        SolbeTec.ResourcesLTS22.GMProject.LicenseModules = new ResourcesLTS22.AllOptionsList();
                    }
                    break;

                case "JUN23":
                    {
                        SolbeTec.ResourcesJUN23.FileIO.SetDefaultFileFunctions();
                        SolbeTec.ResourcesJUN23.MessageIO.SetDefaultMessageFunctions();
                        SolbeTec.ResourcesJUN23.ResourceInfo.FindAllResources();
                        SolbeTec.ResourcesJUN23.GMProject.LicenseModules = new ResourcesJUN23.AllOptionsList();
                    }
                    break;

                case "AUG23":
                    {
                        SolbeTec.ResourcesAUG23.FileIO.SetDefaultFileFunctions();
                        SolbeTec.ResourcesAUG23.MessageIO.SetDefaultMessageFunctions();
                        SolbeTec.ResourcesAUG23.ResourceInfo.FindAllResources();
                        SolbeTec.ResourcesAUG23.GMProject.LicenseModules = new ResourcesAUG23.AllOptionsList();
                    }
                    break;

                case "NOV23":
                    {
                        SolbeTec.ResourcesNOV23.FileIO.SetDefaultFileFunctions();
                        SolbeTec.ResourcesNOV23.MessageIO.SetDefaultMessageFunctions();
                        SolbeTec.ResourcesNOV23.ResourceInfo.FindAllResources();
                        SolbeTec.ResourcesNOV23.GMProject.LicenseModules = new ResourcesNOV23.AllOptionsList();
                    }
                    break;

				case "VERS0":
					{
						SolbeTec.ResourcesVERS0.FileIO.SetDefaultFileFunctions();
						SolbeTec.ResourcesVERS0.MessageIO.SetDefaultMessageFunctions();
						SolbeTec.ResourcesVERS0.ResourceInfo.FindAllResources();
						SolbeTec.ResourcesVERS0.GMProject.LicenseModules = new ResourcesVERS0.AllOptionsList();
					}
					break;

				case "VERSIONED":
					{
                        SolbeTec.Resources.FileIO.SetDefaultFileFunctions();
                        SolbeTec.Resources.MessageIO.SetDefaultMessageFunctions();
                        SolbeTec.Resources.ResourceInfo.FindAllResources();
                        SolbeTec.Resources.GMProject.LicenseModules = new SolbeTec.Resources.AllOptionsList();
                    }
                    break;
			}

			// Assigned after the library calls, so if one of them throws, ProjectFormat keeps its
			// previous value.
			ProjectFormat = _format;
		}

		/// <summary>
		/// Answers only for the library named by ProjectFormat. If that library has no current
		/// project, or FindResourceByName returns null, the result is false. For example, after
		/// SetupCoreResources("JUN23") only the JUN23 current project is searched, even if another
		/// library also has one open.
		/// </summary>
		public static bool ResourceExists(string _resourceName)
		{
			switch (ProjectFormat)
			{
                case "LTS22": return (ResourcesLTS22.ProjectInfo.Current != null) ? ResourcesLTS22.ProjectInfo.Current.FindResourceByName(_resourceName) != null : false;
                case "JUN23": return (ResourcesJUN23.ProjectInfo.Current != null) ? ResourcesJUN23.ProjectInfo.Current.FindResourceByName(_resourceName) != null : false;
                case "AUG23": return (ResourcesAUG23.ProjectInfo.Current != null) ? ResourcesAUG23.ProjectInfo.Current.FindResourceByName(_resourceName) != null : false;
                case "NOV23": return (ResourcesNOV23.ProjectInfo.Current != null) ? ResourcesNOV23.ProjectInfo.Current.FindResourceByName(_resourceName) != null : false;
				case "VERS0":  return (ResourcesVERS0.ProjectInfo.Current != null) ? ResourcesVERS0.ProjectInfo.Current.FindResourceByName(_resourceName) != null : false;
				case "VERSIONED":  return (Resources.ProjectInfo.Current != null) ? Resources.ProjectInfo.Current.FindResourceByName(_resourceName) != null : false;
			}

			// Reached when ProjectFormat matches no case, including its empty initial value.
			return false;
		}

        /// <summary>
        /// The three callbacks are success, progress and failure. Success and failure both set
        /// isSaved, so the flag means finished rather than succeeded. The caller gets the same
        /// project back either way, with the outcome shown only as console text.
        /// </summary>
        public static ResourcesLTS22.GMProject SaveProject(ResourcesLTS22.GMProject _project)
        {
            Console.Write("Saving...");

            bool isSaved = false;
            _project.FullSave((ResourcesLTS22.ResourceBase _res) => { Console.WriteLine("Success"); isSaved = true; }, (ResourcesLTS22.ResourceBase _res, float _progress) => { Console.Write("."); }, (ResourcesLTS22.ResourceBase _res) => { Console.WriteLine("Failed"); isSaved = true; });

            // Blocks the calling thread until the success or failure callback runs. If FullSave
            // calls neither, this loop does not end.
            while (!isSaved)
            {
                Thread.Sleep(1); // wait for save to complete
            }

            return _project;
        }

        /// <summary>
        /// Same flow as the LTS22 overload, using the JUN23 types.
        /// </summary>
        public static ResourcesJUN23.GMProject SaveProject(ResourcesJUN23.GMProject _project)
        {
            Console.Write("Saving...");

            bool isSaved = false;
            _project.FullSave((ResourcesJUN23.ResourceBase _res) => { Console.WriteLine("Success"); isSaved = true; }, (ResourcesJUN23.ResourceBase _res, float _progress) => { Console.Write("."); }, (ResourcesJUN23.ResourceBase _res) => { Console.WriteLine("Failed"); isSaved = true; });

            while (!isSaved)
            {
                Thread.Sleep(1); // wait for save to complete
            }

            return _project;
        }

        /// <summary>
        /// Same flow as the LTS22 overload, using the AUG23 types.
        /// </summary>
        public static ResourcesAUG23.GMProject SaveProject(ResourcesAUG23.GMProject _project)
        {
            Console.Write("Saving...");

            bool isSaved = false;
            _project.FullSave((ResourcesAUG23.ResourceBase _res) => { Console.WriteLine("Success"); isSaved = true; }, (ResourcesAUG23.ResourceBase _res, float _progress) => { Console.Write("."); }, (ResourcesAUG23.ResourceBase _res) => { Console.WriteLine("Failed"); isSaved = true; });

            while (!isSaved)
            {
                Thread.Sleep(1); // wait for save to complete
            }

            return _project;
        }

        /// <summary>
        /// Unlike the other overloads, this one accepts a null project. FullSave is skipped, the
        /// null test ends the wait loop at once, and null is returned after printing only
        /// "Saving...".
        /// </summary>
        public static ResourcesNOV23.GMProject SaveProject(ResourcesNOV23.GMProject _project)
		{
			Console.Write("Saving...");

			bool isSaved = false;
			if (_project != null)
            {
                _project.FullSave((ResourcesNOV23.ResourceBase _res) => { Console.WriteLine("Success"); isSaved = true; }, (ResourcesNOV23.ResourceBase _res, float _progress) => { Console.Write("."); }, (ResourcesNOV23.ResourceBase _res) => { Console.WriteLine("Failed"); isSaved = true; });
            }

			while (!isSaved && _project != null)
			{
				Thread.Sleep(1); // wait for save to complete
			}

			return _project;
		}

		public static ResourcesVERS0.GMProject SaveProject(ResourcesVERS0.GMProject _project)
		{
			Console.Write("Saving...");

			bool isSaved = false;
			_project.FullSave((ResourcesVERS0.ResourceBase _res) => { Console.WriteLine("Success"); isSaved = true; }, (ResourcesVERS0.ResourceBase _res, float _progress) => { Console.Write("."); }, (ResourcesVERS0.ResourceBase _res) => { Console.WriteLine("Failed"); isSaved = true; });

			while (!isSaved)
			{
				Thread.Sleep(1); // wait for save to complete
			}

			return _project;
		}

		/// <summary>
		/// This library's FullSave takes one SaveParameters object instead of three callbacks, and
		/// its failure callback carries an exception. That exception is returned, so a null result
		/// means the success callback ran.
		/// </summary>
		public static Exception SaveProject(Resources.GMProject _project)
		{
			Console.Write("Saving...");

			bool complete = false;
			Exception ex = null;
			_project.FullSave(new Resources.ResourceBase.SaveParameters((Resources.ResourceBase _onSuccess) => { Console.WriteLine("Success"); complete = true; }, (float _progress) => { Console.Write("."); }, (Resources.ResourceBase _res, Exception _serialiseException) => { Console.WriteLine("Failed: " + _serialiseException.Message); complete = true; ex = _serialiseException; }));

			while (!complete)
			{
				Thread.Sleep(1); // wait for save to complete
			}

			return ex;
		}

		/// <summary>
		/// The boolean returned by LoadProject gates the wait. When it is false, no callback is
		/// awaited and null is returned. When it is true, the method waits for success or failure.
		/// Only success stores a project, cast with as, so a failure, or a loaded resource that is
		/// not a GMProject, also yields null.
		/// </summary>
		public static ResourcesLTS22.GMProject LoadProjectLTS22(string _path)
        {
            ResourcesLTS22.GMProject proj = null;

            bool isLoaded = false;
            Console.Write("Loading...");

            if (ResourcesLTS22.ProjectInfo.LoadProject(_path, true, (ResourcesLTS22.ResourceBase _res) => { Console.WriteLine("Success"); proj = _res as ResourcesLTS22.GMProject; isLoaded = true; }
                                                                    , (ResourcesLTS22.ResourceBase _res, float _progress) => { Console.Write("."); }
                                                                    , (ResourcesLTS22.ResourceBase _res) => { Console.WriteLine("Failed"); isLoaded = true; }))
            { 
                while (!isLoaded)
                {
                    Thread.Sleep(1); // wait for load to complete
                }
            }

            return proj;
        }
		
        /// <summary>
        /// Same flow as LoadProjectLTS22, against the JUN23 library.
        /// </summary>
        public static ResourcesJUN23.GMProject LoadProjectJUN23(string _path)
        {
            ResourcesJUN23.GMProject proj = null;

            bool isLoaded = false;
            Console.Write("Loading...");

            if (ResourcesJUN23.ProjectInfo.LoadProject(_path, true, (ResourcesJUN23.ResourceBase _res) => { Console.WriteLine("Success"); proj = _res as ResourcesJUN23.GMProject; isLoaded = true; }
                                                                  , (ResourcesJUN23.ResourceBase _res, float _progress) => { Console.Write("."); }
                                                                  , (ResourcesJUN23.ResourceBase _res) => { Console.WriteLine("Failed"); isLoaded = true; }))
            { 
                while (!isLoaded)
                {
                    Thread.Sleep(1); // wait for load to complete
                }
            }

            return proj;
        }

        /// <summary>
        /// Same flow as LoadProjectLTS22, against the AUG23 library.
        /// </summary>
        public static ResourcesAUG23.GMProject LoadProjectAUG23(string _path)
        {
            ResourcesAUG23.GMProject proj = null;

            bool isLoaded = false;
            Console.Write("Loading...");

            if (ResourcesAUG23.ProjectInfo.LoadProject(_path, true, (ResourcesAUG23.ResourceBase _res) => { Console.WriteLine("Success"); proj = _res as ResourcesAUG23.GMProject; isLoaded = true; }
                                                                  , (ResourcesAUG23.ResourceBase _res, float _progress) => { Console.Write("."); }
                                                                  , (ResourcesAUG23.ResourceBase _res) => { Console.WriteLine("Failed"); isLoaded = true; }))
            { 
                while (!isLoaded)
                {
                    Thread.Sleep(1); // wait for load to complete
                }
            }

            return proj;
        }

        /// <summary>
        /// Same flow as LoadProjectLTS22, against the NOV23 library.
        /// </summary>
        public static ResourcesNOV23.GMProject LoadProjectNOV23(string _path)
		{
			ResourcesNOV23.GMProject proj = null;

			bool isLoaded = false;
			Console.Write("Loading...");

			if (ResourcesNOV23.ProjectInfo.LoadProject(_path, true, (ResourcesNOV23.ResourceBase _res) => { Console.WriteLine("Success"); proj = _res as ResourcesNOV23.GMProject; isLoaded = true; }
																			   , (ResourcesNOV23.ResourceBase _res, float _progress) => { Console.Write("."); }
																			   , (ResourcesNOV23.ResourceBase _res) => { Console.WriteLine("Failed"); isLoaded = true; }))
			{ 
				while (!isLoaded)
				{
					Thread.Sleep(1); // wait for load to complete
				}
			}

			return proj;
		}

		/// <summary>
		/// Same flow as LoadProjectLTS22, against the VERS0 library.
		/// </summary>
		public static ResourcesVERS0.GMProject LoadProjectVERS0(string _path)
        {
            ResourcesVERS0.GMProject proj = null;

            bool isLoaded = false;
            Console.Write("Loading...");

            if (ResourcesVERS0.ProjectInfo.LoadProject(_path, true, (ResourcesVERS0.ResourceBase _res) => { Console.WriteLine("Success"); proj = _res as ResourcesVERS0.GMProject; isLoaded = true; }
                                                                  , (ResourcesVERS0.ResourceBase _res, float _progress) => { Console.Write("."); }
                                                                  , (ResourcesVERS0.ResourceBase _res) => { Console.WriteLine("Failed"); isLoaded = true; }))
            { 
                while (!isLoaded)
                {
                    Thread.Sleep(1); // wait for load to complete
                }
            }

            return proj;
        }

		/// <summary>
		/// Waits on the Task returned by LoadProjectOnTask instead of a flag. proj stays null on
		/// failure, and the failure callback prints the serialiser exception's message.
		/// </summary>
		public static Resources.GMProject LoadProjectVERSIONED(string _path)
		{
			Resources.GMProject proj = null;

			Console.Write("Loading...");

			SerialiserSettings serialiserSettings = new SerialiserSettings(true, false, null);
			var task = Resources.ProjectInfo.LoadProjectOnTask(_path, true, serialiserSettings, false, (Resources.ResourceBaseLoadSuccess _onSuccess) => { Console.WriteLine("Success"); proj = _onSuccess.Resource as Resources.GMProject; }
																		   , (float _progress) => { Console.Write("."); }
																		   , (Resources.ResourceBaseLoadFailed _onFailed) => { Console.WriteLine("Failed: " + _onFailed.SerialiseException.Message); });
			// Task.Wait blocks until the load task ends and rethrows a task fault wrapped in an
			// AggregateException, so an exception inside the load reaches the caller instead of
			// producing a null result.
			task.Wait();

			return proj;
		}
	}
}
