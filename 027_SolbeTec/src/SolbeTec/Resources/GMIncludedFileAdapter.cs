/*
 * Adapter for included-file resources; after the base refresh, it asks code editors open on the
 * file's full path to reload it through a command.
 */
using SolbeTec.Utils;
using SolbeTec.Plugins;

namespace SolbeTec.Resources
{
	public class GMIncludedFileAdapter : IDEResourceAdapter
	{
		public GMIncludedFileAdapter(ResourceBase _res)
			: base(_res)
		{
		}

		public override void Refresh()
		{
			base.Refresh();

			var includedFile = Resource as GMIncludedFile;

			// refresh code editors open for this included file
			Command.execute("ce_refresh_document", includedFile.fullFilePath);
		}
	}
}
