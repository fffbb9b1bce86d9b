/*
 * Models a macros resource and, when finalised, turns its stored macro files into a new script
 * resource. Construction stamps the model name and, for new models, the MVC version. Most
 * overrides defer to GMResource_Model, and the two config hooks are empty. Finalise creates and
 * registers a GMScript_Model with the same name. It then converts each distinct macro file among
 * the available configs, rewriting #macro NAME=VALUE lines as #macro NAME VALUE. The results are
 * queued as text files on one source-control action, which ends before the base Finalise runs. The
 * controller and view are built lazily through CreateAccess.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using Core.CoreOS.FileAPI;
using SolbeTec.Core;
using SolbeTec.Core.Utils;
using SolbeTec.Inspector;
using SolbeTec.FileAPI;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
	[DataContract]
	public class GMMacros_Model : GMResource_Model
	{
		/// <summary>
		/// Parsed from the 1.0 string on every read. Both constructors that start a fresh model
		/// stamp it into m_mvcversion.
		/// </summary>
		internal static MVCVersion LatestMVCVersion
		{
			get { return MVCVersion.Parse("1.0"); }
		}

		public GMMacros_Model() : base()
        {
			m_modelName   = "GMMacros";
			m_mvcversion  = LatestMVCVersion;
        }

		public GMMacros_Model(Guid _id, ModelManager _pModelManager) : base(_id, _pModelManager)
        {
			m_modelName   = "GMMacros";
			m_mvcversion  = LatestMVCVersion;
        }

		/// <summary>
		/// The cloning constructor sets only the name. It leaves m_mvcversion to the base
		/// constructor, which receives the model being cloned.
		/// </summary>
		public GMMacros_Model(Guid _id, ModelManager _pModelManager, GMMacros_Model _cloneModel) : base(_id, _pModelManager, _cloneModel)
        {
			m_modelName   = "GMMacros";
        }

		public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
        {
            base.Copy(_copyModel, _sendEvents);
        }

		internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
        {
            base.OverwriteWithModel(_copyModel, _changeList);
		}

		public override List<ModelBase> AllSubMVCModels()
        {
            return base.AllSubMVCModels();
        }

		/// <summary>
		/// CreateAccess builds the controller for this model. The controller property below calls
		/// this only while m_controller is still null.
		/// </summary>
		protected override void CreateController()
		{
			m_controller = CreateAccess(typeof(GMMacros_Controller));
		}

		protected override void CreateView()
		{
			m_view = CreateAccess(typeof(GMMacros_View));
		}

		internal override void DeleteMVCObjectReferences()
        {
            base.DeleteMVCObjectReferences();
        }

		internal override void DestroyMVCObjectReferences()
        {
            base.DestroyMVCObjectReferences();
        }

		internal override void DisposeMVCObjectReferences()
        {
            base.DisposeMVCObjectReferences();
        }

		internal override void PushConfig_Collections(string _configName)
        {
            base.PushConfig_Collections(_configName);
        }
	
		internal override void PopConfig_Collections()
        {
            base.PopConfig_Collections();
		}

		/// <summary>
		/// Empty body, so a call here has no effect for this model.
		/// </summary>
		protected override void MVCConfigsFunction(MethodBase _method, object[] _params)
		{
		}

		/// <summary>
		/// Adds no entries, so _configDeltas is left unchanged.
		/// </summary>
		protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
		{
		}

        public override void Finalise()
        {
            // Create a corresponding script resource
            var newScript = IDE.ModelManager.CreateObject<GMScript_Model>("GMScript");
            // The script takes the macros resource's name, and its id feeds the script and save
            // paths computed in the loop.
            newScript.name = name;
            ResourceManager.AddResource(newScript, true);

            // One source-control action collects every converted file and is ended once, after the
            // loop.
            var sc = new SourceControlAction("Macros: Copy to script resource");

            // Several configs can resolve to the same macro file, and this list ensures each path
            // is converted only once. For example, two configs sharing one path yield a single
            // read and a single queued file.
            var processedMacroPaths = new List<string>();

            foreach (var config in ConfigTree.GetAvailableConfigs())
            {
                var macroPath = ResourceManager.GetMacrosPath(id, config);
                if (processedMacroPaths.Contains(macroPath)) {
                    continue;
                }
                processedMacroPaths.Add(macroPath);

				// The script path always uses the default config. Only savePath varies per
				// iteration, through the config passed to GetConfigSavePath.
				var scriptPath = ResourceManager.GetScriptPath(newScript.id, "default");
				var savePath = ResourceManager.GetConfigSavePath(newScript.id, scriptPath, true, config);
                var saveDir = FileAPIPath.GetDirectoryName(savePath);
                // When the directory check does not return FileError.OK, a separate source-control
                // action creates the directory and is ended at once, before any file for it is
                // queued.
                if (FileSystem.DirectoryExists(saveDir).wait() != FileError.OK) {
                    var sd = new SourceControlAction("Macros: Create script resource directory");
                    sd.AddDirectory(saveDir);
                    sd.End(true);
                }

                // Read macro file, convert its format and save it as the script.
                FileSystem.ReadText(macroPath, (res, obj) =>
                {
                    StringBuilder sb = new StringBuilder();
                    using (var sr = new System.IO.StringReader(res.ToString()))
                    {
                        string line = string.Empty;
                        while ((line = sr.ReadLine()) != null)
                        {
                            // Lines not starting with #macro are copied unchanged. For example,
                            // #macroFOO=5 gives tmp FOO=5 and idx 3, which produces the output
                            // line #macro FOO 5.
                            if (line.StartsWith("#macro"))
                            {
                                string tmp = line.Substring(6);
                                // A #macro line with nothing after it, or with no =, is dropped
                                // from the output rather than copied.
                                if (!string.IsNullOrEmpty(tmp))
                                {
                                    int idx = tmp.IndexOf('=');
                                    if (idx >= 0)
                                    {
                                        sb.Append("#macro ");
                                        sb.Append(tmp.Substring(0, idx));
                                        sb.Append(' ');
                                        // Only the first = splits name from value, so #macroA=b=c
                                        // becomes #macro A b=c.
                                        sb.Append(tmp.Substring(idx + 1));
                                        sb.AppendLine();
                                    }
                                }
                            }
                            else
                            {
                                sb.AppendLine(line);
                            }
                        }
                    }

                    // Queues the converted text on sc under this config's save path.
                    sc.AddNewTextFile(savePath, sb.ToString());

                }, (err, path, obj) =>
                {
                    // A failed read is only logged. No file is queued for this path, and the loop
                    // continues with the next config.
                    Log.WriteLine(eLog.Developer, "Failed to read .yym macro file for conversion {0} to {1}", macroPath, savePath);
                }).wait();
            }

            // Ends the shared action once every distinct macro path has been handled, and only
            // then does base.Finalise run.
            sc.End(true);

            base.Finalise();
        }

		#region Public Properties

        /// <summary>
        /// Built on first access through CreateController and reused afterwards.
        /// </summary>
        public GMMacros_Controller controller
		{
			get
			{
				if (m_controller == null)
					CreateController();
				return m_controller as GMMacros_Controller;
			}
        }
        
        public GMMacros_View view
		{
			get
			{
				if (m_view == null)
					CreateView();
				return m_view as GMMacros_View;
			}
        }
        
        public Type parentType
        {
            get
            {
                return typeof(GMResource_Model);
            }
        }
        
        public GMResource_Model parent
        {
            get
            {
                return this;
            }
        }

		#endregion

		/// <summary>
		/// Returns null rather than throwing if the base clone is not a GMMacros_Model.
		/// </summary>
		public new GMMacros_Model Clone()
        {
            return base.Clone() as GMMacros_Model;
        }
    }
}
