/*
 * Searches text in open editor buffers and reports each hit as a result. When a replace string is
 * given and the resource has an open text editor panel, it also replaces every hit in place. Hits
 * inside comments can be skipped. Previews are rebuilt around the replaced text, and an edited
 * file is saved once at the end.
 */
using System.Collections.Generic;
using System.Linq;

using SolbeTec.Core.Utils;
using SolbeTec.GMLParserLibrary;
using SolbeTec.Plugins.CodeEditor2.Buffer;
using SolbeTec.Plugins.CodeEditor2.GUI;
using SolbeTec.Plugins.CodeEditor2.Model;
using SolbeTec.Resources;
using SolbeTec.Utils;

namespace SolbeTec.Plugins.CodeEditor2.Drivers;

/// <summary>
/// Automatic Search and Replace implementation for the editor.
/// </summary>
public sealed class SearchReplaceDriver2 : ISearchReplaceDriver
{
    public string GetDocumentLines( SearchReplace.Result result )
    {
        // A subresource takes precedence over its owning resource; the result is null if no
        // document is found.
        Document doc = DocumentManager.FindDocument( result.subresource ?? result.resource );

        return doc?.Lines.ToString();
    }


    public void SearchBuffer( SearchReplace.Result _fileResult, SearchReplace.SearchParams _p, SearchReplace.SearchResultHit _onHit )
    {
        // We currently only support automatic string replacement within open buffers.
        if ( !_fileResult.isBuffer )
        {
            return;
        }

        List<SearchReplace.Occurrence> results = SearchReplace.FindOccurrences(_fileResult.context, _p.SearchString, _p.CaseSensitive, _p.WholeWord, _p.IgnoreComments ); 

        if ( results.Any() )
        {
            List<SearchReplace.Result> hitList = new List<SearchReplace.Result>();

            SearchReplace.Occurrence lastHit = null;
            int lineOffset = 0;

            TextEditorPanel doc = null;

            // Replacing needs both a replace string and an editor panel showing the resource;
            // without a panel, hits are only reported.
            if ( _p.ReplaceString != null )
            {
                ResourceBase res = _fileResult.subresource ?? _fileResult.resource;
                doc = DocumentWorkspaceManager.FindEditor( res )?.GetPanelForAsset<TextEditorPanel>( res );
            }

            bool didReplace = false;

            List< GMLLexer.RangeInfo > comments = null;

            if ( _p.IgnoreComments )
            {
                comments = SearchReplace.GetComments( _fileResult.script, _fileResult.context );
            }

            foreach ( SearchReplace.Occurrence hit in results )
            {
                // Ignore if we're searching something within a comment.
                if ( comments != null )
                {
                    if ( SearchReplace.IsComment( _p.SearchString, comments, hit, _fileResult.context, _p.CaseSensitive ) )
                    {
                        continue;
                    }
                }

                if ( doc != null )
                {
                    // Some kind of change since last replace, adjust the char position for any difference
                    if ( lastHit != null && hit.lineNum == lastHit.lineNum )
                    {
                        // Hit positions refer to the original line, so each earlier replacement on
                        // that line shifts later ones by the length difference. For example,
                        // replacing 'ab' with 'xyz' at chars 0 and 5 moves the second edit to char
                        // 6. This relies on same-line hits arriving consecutively in column order.
                        lineOffset += ( _p.ReplaceString.Length - _p.SearchString.Length );
                    }
                    else
                    {
                        lineOffset = 0;
                    }

                    lastHit = hit;

                    int lineToReplace = hit.lineNum;
                    int charFrom = hit.charNum + lineOffset;
                    int charTo = charFrom + _p.SearchString.Length;
                    string replaceStr = _p.ReplaceString;

                    // The delete and insert are bracketed by BeginEdit and End as one edit, with
                    // the panel's selection and cursor passed in.
                    TextEditInfo info = doc.Document.Lines.BeginEdit( false, doc.Selection, doc.Cursor );
                    doc.Document.Lines.Delete( lineToReplace, charFrom, charTo - charFrom );               
                    doc.Document.Lines.Insert( lineToReplace, charFrom, replaceStr );
                    info.End();

                    SearchReplace.m_modifiedFiles.Add( doc.Document.SourceFile );

                    didReplace = true;
                }

                // Always do a buffer-based result hit
                SearchReplace.Result result = _fileResult.Copy();

                result.lineNum = hit.lineNum;
                // The reported column applies the same offset, so it points at the text on the
                // edited line.
                result.charNum = hit.charNum + lineOffset;

                // GetSensibleContext takes charNum by ref and may move it to fit the trimmed
                // preview.
                if ( doc != null )
                {
                    // recalc the preview context with the new string
                    result.context = SearchReplace.GetSensibleContext( hit.context.Replace( _p.SearchString, _p.ReplaceString ), ref result.charNum, hit.matched.Length );
                    result.matched = _p.ReplaceString;
                }
                else
                {
                    result.context = SearchReplace.GetSensibleContext( hit.context, ref result.charNum, hit.matched.Length );
                    result.matched = hit.matched;
                }

                result.DnDHash = hit.DndHash;

                hitList.Add( result );
            }

            // make sure we save changes to open editor
            if ( didReplace && doc != null )
            {
                // Saved once per file, after all of its replacements.
                SaveHelper.SaveCodeFile( doc.Document.SourceFile );
            }

            if ( hitList.Count > 0 )
            {
                // Every hit for this file goes out in a single callback; nothing is sent when all
                // hits fell inside comments.
                _onHit?.Invoke( hitList );
            }
        }
    }


    public void CancelSelection( SearchReplace.Result result )
    {
        if ( result.DocView is TextEditorPanel panel )
        {
            panel.Selection.Cancel();
        }
    }
}
