/*
 * Supplies the save step for an extension resource as one command. With file watching paused, the
 * command saves every document linked from the extension's files that provide text, choosing the
 * save call by whether the document is visualized.
 */
using System.Collections.Generic;
using System.Linq;
using SolbeTec.Resources;
using SolbeTec.Resources.ExecutableCommandFramework;
// ReSharper disable CommentTypo

namespace ExtensionsEditor
{
  public class GMExtensionAdapter : IDEResourceAdapter
  {
    public GMExtensionAdapter( ResourceBase _res ) : base( _res ) {}

    public override IEnumerable<IExecutableCommand> GetSaveCommands()
    {
      GMExtension self = (GMExtension) Resource;

      yield return ExecutableCommand.Of( $"GMExtensionAdapter -- save {self.name}", () =>
      {
        self.WhileNotWatchingFilesDo( () =>
        {
          foreach ( DocumentLink dl in self.files.OfType<IProvideText>()
                                      .SelectMany( x => x.DocumentLinks ) )
          {
            string path = dl.Path;

            // Code files also receive the resource's modified flag, while visualized documents go
            // through SaveDnDFile.
            if ( dl.IsDocumentVisualized == false )
              SaveHelper.SaveCodeFile( path, false, self.isModified );
            else
              SaveHelper.SaveDnDFile( path, false );
          }
        } );
      } );
    }
  }
}
