/*
 * When any resource in the caller's list is a GMIncludedFile, this runs the included-files editor
 * command, opens editors for those files and removes them from the list, so the caller is left
 * holding only the other resources.
 */
using System.Collections.Generic;
using System.Linq;

using SolbeTec.Inspector;
using SolbeTec.Plugins;
using SolbeTec.Resources;
using SolbeTec.FileAPI;
using SolbeTec.Utils;
using SolbeTec.GUI.Gadgets;

namespace SolbeTec.Plugins.IncludedFiles
{
	class IncFileInspectorExt : InspectorResourceExt
	{
		public override System.Type SupportedType { get { return typeof(GMIncludedFile); } }

		public override void OpenResourceEditors(ref List<ResourceBase> _resources)
		{
			// open included file editor
			var ifiles = from GMIncludedFile _incFile in from _res in _resources select _res as GMIncludedFile
						 where _incFile != null
						 select _incFile;
			bool openIFile = ifiles.Any();
			if (openIFile)
			{
				Command.execute("open_included_files_editor");
				ResourcesHelper.OpenResourceEditors(ifiles, null, null);
				// The ref parameter lets the caller see the shortened list, and Except also
				// collapses any duplicate entries that remain.
				_resources = _resources.Except(ifiles).ToList();
			}
		}
	}
}
