/*
 * Gives the rest of the program one static entry point for file work: each file operation forwards
 * to a single IFileSystem backend installed by Initialise, and returns null instead when none is
 * installed. Before forwarding, most paths pass through PreprocessPath, which rejects blank paths,
 * expands macros, optionally swaps in a differently cased existing entry, and rewrites separators
 * for the running OS; FileExists and DeleteFile run their own variants of that chain. The many
 * overloads only fill in defaults and call the full-argument method of their family. Tick drives
 * the installed backend each frame, and Quit shuts it down and clears it so Initialise can install
 * another.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.Concurrent;

using System.IO;
using System.Xml;
using Core.CoreOS.FileAPI;
using SolbeTec.Core.Utils;
using SolbeTec;
using System.Runtime.Serialization.Json;
using System.Security.AccessControl;
using System.Security.Principal;

namespace SolbeTec.FileAPI
{
	public static class FileSystem
	{
        /// <summary>
        /// When true, FindCaseInsensitivePath replaces an incoming path with an existing entry
        /// found by caseInsensitiveFinder; the default false leaves every path as spelled. The flag
        /// is read on each call, so changing it affects only calls made afterwards.
        /// </summary>
        public static bool ConvertToCaseinsensitive { get; set; } = false;

		/// <summary>A dialog for the user to pick a file to open (the OS layer's; see Core.CoreOS.FileAPI.FileDialog).</summary>
		public static IOpenFileDialog OpenFileDialog() => new FileDialog(false);

		/// <summary>Shows the file or folder in the OS's file browser (headless: the IDE console says where).</summary>
		/// <summary>Lets the changes under _path's sub-folder be reported again (this file system leaves none out).</summary>
		public static void CancelIgnoreSubDirectoryChanges(string _path, string _subDirectory)
		{
		}

		/// <summary>
		/// Only macro expansion is applied here, with no VerifyPath, case lookup or separator
		/// rewriting, so the console shows the path exactly as expanded and a blank path is not
		/// rejected.
		/// </summary>
		public static void OpenLocation(string _path) => StudioConsole.WriteLine("Open location: " + MacroExpansion.Expand(_path));

		/// <summary>Opens the file with the OS's program for it (headless: the IDE console says which).</summary>
		public static void OpenFile(string _path) => StudioConsole.WriteLine("Open file: " + MacroExpansion.Expand(_path));

		/// <summary>A dialog for the user to pick where to save a file.</summary>
		public static ISaveFileDialog SaveFileDialog() => new FileDialog(true);
		/// <summary>
		/// Reads the backend's event directly, so it may only be used after Initialise has
		/// installed a backend; before that, or after Quit, ms_FileSystem is null and the property
		/// access throws.
		/// </summary>
		public static WeakEvent<Action> OnFileProcessed { get { return ms_FileSystem.OnFileProcessed; } }
        
        /// <summary>
        /// Priority values handed through to the backend, with HIGH negative and LOW positive
        /// around NORMAL. Every overload that omits a priority passes a literal 0, the same as
        /// PRIORITY_NORMAL.
        /// </summary>
        public const int PRIORITY_NORMAL		= 0;
		public const int PRIORITY_HIGH		= -999;
		public const int PRIORITY_LOW			= 999;

		/// <summary>
		/// The one backend that every file operation forwards to; it is null until Initialise and
		/// again after Quit, and each forwarding method tests it before touching the path.
		/// </summary>
		static private IFileSystem ms_FileSystem = null;
        /// <summary>
        /// Created once when the class is first used, wrapping a SystemIOAdapter; only
        /// FindCaseInsensitivePath consults it, and only while ConvertToCaseinsensitive is on.
        /// </summary>
        private static readonly Resources.CaseInsensitiveIO caseInsensitiveFinder = new Resources.CaseInsensitiveIO(new Resources.SystemIOAdapter());

		/// <summary>
		/// Normalises a path for the running OS and returns an empty string for null, empty or
		/// blank input. Example on Windows: " C:\ " trims to "C:\", loses its trailing backslash to
		/// become "C:", gains "/" because it ends with a colon, and comes back as "C:\". On other
		/// systems "data\sub/" becomes "data\sub" and then "data/sub".
		/// </summary>
		public static string PlatformSafePath(string _path)
        {
            string path_separator = "";
            if (!string.IsNullOrEmpty(_path))
            {
                _path = _path.Trim();
                // Backslashes are trimmed before slashes, so the order decides mixed endings:
                // "dir/\" becomes "dir", while "dir\/" keeps its backslash and becomes "dir\"
                // before separators are rewritten.
                _path = _path.TrimEnd('\\');
                _path = _path.TrimEnd('/');
                // A path made only of separators, such as "/" or "\\", is empty by now, so the
                // method returns an empty string instead of a root.
                if (!string.IsNullOrEmpty(_path))
                {
                    // handle Windows drive paths
                    if (_path.EndsWith(":"))
                    {
                        // Appending a separator turns a bare drive such as "D:" into its root,
                        // "D:\" once converted; on Windows the bare form would instead refer to
                        // that drive's current directory.
                        _path += "/";
                    }

                    // Every separator in the path is rewritten, not only trailing ones, and
                    // Win32NT is the only platform value that selects backslashes.
                    if (System.Environment.OSVersion.Platform == PlatformID.Win32NT)
                    {
                        path_separator = _path.Replace('/', '\\');
                    }
                    else
                    {
                        path_separator = _path.Replace('\\', '/');
                    }
                }
            }
            // path_separator holds the whole normalised path, not a separator character, and stays
            // empty when nothing survived trimming.
            return path_separator;
        }

        /// <summary>
        /// Installs a backend only when none is installed; a second call is ignored until Quit
        /// clears the field. Passing null leaves the facade uninitialised, so every operation keeps
        /// returning null and a later call can still install one.
        /// </summary>
        public static void Initialise( IFileSystem _fileSystem )
		{
            if (ms_FileSystem == null)
            {
                ms_FileSystem = _fileSystem;
            }
        }

		//----------------------------------------------------------------------//

		public static void Quit()
		{
			// Must follow Initialise, since the backend is dereferenced directly; it is shut down
			// first and only then cleared, so a later Initialise can install a fresh backend.
			ms_FileSystem.Quit();
			ms_FileSystem = null;
		}

        //----------------------------------------------------------------------//

        public static void Tick(bool _applicationIsBackground)
		{
			// Does nothing before Initialise or after Quit, so the caller's loop need not check
			// whether a backend exists.
			if ( ms_FileSystem != null )
			{
				ms_FileSystem.Tick( _applicationIsBackground );
			}
		}
		//--------------------------------------------------------------------------//

		static void VerifyPath(string _path)
		{
            // Whitespace-only paths are rejected as well as null and empty ones. The critical log
            // records the caller's stack trace, then the ArgumentException propagates out of the
            // public method, so the bad path reaches neither macro expansion nor the backend.
            if (string.IsNullOrWhiteSpace(_path))
            {
                Log.WriteLine(eLog.Critical, "VerifyPath null path:\n{0}", System.Environment.StackTrace);

                throw new ArgumentException("Paths submitted to the file system should not be null or empty");
            }
		}

		//----------------------------------------------------------------------//

		public static IFileRequest ReadText( string _path, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror, int _priority, FileOpUpdateCallback _onupdate, object _userData )
		{
			// The null check runs before PreprocessPath, so before Initialise even a blank path
			// returns null instead of throwing.
			if ( ms_FileSystem == null )
			{
				return null;
			}

            // Throws ArgumentException for a blank path; otherwise the backend receives the
            // expanded, optionally case-resolved path with OS separators.
            _path = PreprocessPath(_path);

            return ms_FileSystem.ReadText( _path, _oncomplete, _onerror, _priority, _onupdate, _userData );
		}

		//--------------------------------------------------------------------------//

		public static IFileRequest ReadText( string _path )
		{
			// Overloads in each family differ only in how many trailing arguments they default:
			// priority 0, null callbacks, null update callback and null user data.
			return ReadText( _path, null, null, 0, null, null );
		}

		public static IFileRequest ReadText( string _path, FileOpCompleteCallback _oncomplete )
		{
			return ReadText( _path, _oncomplete, null, 0, null, null );
		}

		public static IFileRequest ReadText( string _path, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror )
		{
			return ReadText( _path, _oncomplete, _onerror, 0, null, null );
		}

		public static IFileRequest ReadText( string _path, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror, int _priority )
		{
			return ReadText( _path, _oncomplete, _onerror, _priority, null, null );
		}

		public static IFileRequest ReadText( string _path, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror, int _priority, FileOpUpdateCallback _onupdate )
		{
			return ReadText( _path, _oncomplete, _onerror, _priority, _onupdate, null );
		}
		
		/// <summary>
		/// Uses the same path handling as ReadText but has no update callback; the user data goes
		/// straight to the backend.
		/// </summary>
		public static IFileRequest GetStream( string _path, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror, int _priority, Object _userData ) 
		{
			if ( ms_FileSystem == null )
			{
				return null;
			}
            _path = PreprocessPath(_path);

            return ms_FileSystem.GetStream(_path, _oncomplete, _onerror, _priority, _userData);
		}

		public static IFileRequest ReadJSON( string _path, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror, int _priority, FileOpUpdateCallback _onupdate, object _userData )
		{
			if ( ms_FileSystem == null )
			{
				return null;
			}

            _path = PreprocessPath(_path);

            // Only the path is altered before forwarding; callbacks, priority and user data reach
            // the backend unchanged.
            return ms_FileSystem.ReadJSON( _path, _oncomplete, _onerror, _priority, _onupdate, _userData );
		}

		//--------------------------------------------------------------------------//

		public static IFileRequest ReadJSON( string _path )
		{
			return ReadJSON( _path, null, null, 0, null, null );
		}

		public static IFileRequest ReadJSON( string _path, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror )
		{
			return ReadJSON( _path, _oncomplete, _onerror, 0, null, null );
		}

		public static IFileRequest ReadJSON( string _path, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror, int _priority )
		{
			return ReadJSON( _path, _oncomplete, _onerror, _priority, null, null );
		}

		public static IFileRequest ReadJSON( string _path, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror, int _priority, FileOpUpdateCallback _onupdate )
		{
			return ReadJSON( _path, _oncomplete, _onerror, _priority, _onupdate, null );
		}

		public static IFileRequest ReadXML( string _path, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror, int _priority, FileOpUpdateCallback _onupdate, object _userData )
		{
			if (ms_FileSystem == null)
			{
				return null;
			}

            _path = PreprocessPath(_path);

            return ms_FileSystem.ReadXML(_path, _oncomplete, _onerror, _priority, _onupdate, _userData);
		}
		
		//--------------------------------------------------------------------------//

		public static IFileRequest ReadXML( string _path, FileOpCompleteCallback _oncomplete )
		{
			return ReadXML( _path, _oncomplete, null, 0, null, null );
		}

		public static IFileRequest ReadXML( string _path )
		{
			return ReadXML( _path, null, null, 0, null, null );
		}

		public static IFileRequest ReadXML( string _path, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror )
		{
			return ReadXML( _path, _oncomplete, _onerror, 0, null, null );
		}

		public static IFileRequest ReadXML( string _path, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror, int _priority )
		{
			return ReadXML( _path, _oncomplete, _onerror, _priority, null, null );
		}

		public static IFileRequest ReadXML( string _path, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror, int _priority, FileOpUpdateCallback _onupdate )
		{
			return ReadXML( _path, _oncomplete, _onerror, _priority, _onupdate, null );
		}

		//----------------------------------------------------------------------//

		public static IFileRequest ReadBinary( string _path, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror, int _priority, FileOpUpdateCallback _onupdate, object _userData )
		{
			if (ms_FileSystem == null)
			{
				return null;
			}

            _path = PreprocessPath(_path);

            return ms_FileSystem.ReadBinary(_path, _oncomplete, _onerror, _priority, _onupdate, _userData);
		}

		//--------------------------------------------------------------------------//

		public static IFileRequest ReadBinary( string _path )
		{
			return ReadBinary( _path, null, null, 0, null, null );
		}

		public static IFileRequest ReadBinary( string _path, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror )
		{
			return ReadBinary( _path, _oncomplete, _onerror, 0, null, null );
		}

		public static IFileRequest ReadBinary( string _path, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror, int _priority )
		{
			return ReadBinary( _path, _oncomplete, _onerror, _priority, null, null );
		}

		public static IFileRequest ReadBinary( string _path, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror, int _priority, FileOpUpdateCallback _onupdate )
		{
			return ReadBinary( _path, _oncomplete, _onerror, _priority, _onupdate, null );
		}

        //----------------------------------------------------------------------//

        public static IFileRequest ReadIFF(string _path, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror, int _priority, FileOpUpdateCallback _onupdate, object _userData)
		{
			if (ms_FileSystem == null)
			{
				return null;
			}

            _path = PreprocessPath(_path);

            // As with the other read families, a null return means no backend is installed, not
            // that the read failed.
            return ms_FileSystem.ReadIFF(_path, _oncomplete, _onerror, _priority, _onupdate, _userData);
		}

		//--------------------------------------------------------------------------//

		public static IFileRequest ReadIFF( string _path )
		{
			return ReadIFF( _path, null, null, 0, null, null );
		}

		public static IFileRequest ReadIFF( string _path, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror )
		{
			return ReadIFF( _path, _oncomplete, _onerror, 0, null, null );
		}

		public static IFileRequest ReadIFF( string _path, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror, int _priority )
		{
			return ReadIFF( _path, _oncomplete, _onerror, _priority, null, null );
		}

		public static IFileRequest ReadIFF( string _path, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror, int _priority, FileOpUpdateCallback _onupdate )
		{
			return ReadIFF( _path, _oncomplete, _onerror, _priority, _onupdate, null );
		}

		//----------------------------------------------------------------------//

		public static IFileRequest WriteText( string _path, string _data, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror, eFileMode _openMode, int _priority, FileOpUpdateCallback _onupdate, object _userData )
		{
			if ( ms_FileSystem == null )
			{
				return null;
			}

            _path = PreprocessPath(_path);

            // _data and _openMode pass through untouched; only the path is preprocessed.
            return ms_FileSystem.WriteText( _path, _data, _oncomplete, _onerror, _openMode, _priority, _onupdate, _userData );
		}

		//--------------------------------------------------------------------------//

		public static IFileRequest WriteText( string _path, string _data, eFileMode _openMode = eFileMode.Create )
		{
			// This overload defaults to eFileMode.Create, whereas the callback overloads of the
			// write families default to OpenOrCreate, so which overload a caller picks changes the
			// open mode unless one is named.
			return WriteText( _path, _data, null, null, _openMode, 0, null, null );
		}

		public static IFileRequest WriteText( string _path, string _data, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror )
		{
			// Omitting the mode here gives OpenOrCreate, unlike the short overload above.
			return WriteText( _path, _data, _oncomplete, _onerror, eFileMode.OpenOrCreate, 0, null, null );
		}

		public static IFileRequest WriteText( string _path, string _data, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror, eFileMode _openMode )
		{
			return WriteText( _path, _data, _oncomplete, _onerror, _openMode, 0, null, null );
		}	

		public static IFileRequest WriteText( string _path, string _data, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror, eFileMode _openMode, int _priority )
		{
			return WriteText( _path, _data, _oncomplete, _onerror, _openMode, _priority, null, null );
		}

		public static IFileRequest WriteText( string _path, string _data, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror, eFileMode _openMode, int _priority, FileOpUpdateCallback _onupdate )
		{
			return WriteText( _path, _data, _oncomplete, _onerror, _openMode, _priority, _onupdate, null );
		}

        //----------------------------------------------------------------------//

        public static IFileRequest WriteJSON( string _path, Dictionary<string,object> _data, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror, eFileMode _openMode, int _priority, FileOpUpdateCallback _onupdate, object _userData )
		{
			if ( ms_FileSystem == null )
			{
				return null;
			}

            _path = PreprocessPath(_path);

            return ms_FileSystem.WriteJSON( _path, _data, _oncomplete, _onerror, _openMode, _priority, _onupdate, _userData );
		}

		//--------------------------------------------------------------------------//

		public static IFileRequest WriteJSON( string _path, Dictionary<string,object> _data, eFileMode _openMode )
		{
			// No default mode is offered here; the caller must state one.
			return WriteJSON( _path, _data, null, null, _openMode, 0, null, null );
		}

		public static IFileRequest WriteJSON( string _path, Dictionary<string,object> _data, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror )
		{
			// Like the other write overloads that take callbacks but no mode, this uses
			// OpenOrCreate.
			return WriteJSON( _path, _data, _oncomplete, _onerror, eFileMode.OpenOrCreate, 0, null, null );
		}

		public static IFileRequest WriteJSON( string _path, Dictionary<string,object> _data, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror, eFileMode _openMode )
		{
			return WriteJSON( _path, _data, _oncomplete, _onerror, _openMode, 0, null, null );
		}	

		public static IFileRequest WriteJSON( string _path, Dictionary<string,object> _data, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror, eFileMode _openMode, int _priority )
		{
			return WriteJSON( _path, _data, _oncomplete, _onerror, _openMode, _priority, null, null );
		}

		public static IFileRequest WriteJSON( string _path, Dictionary<string,object> _data, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror, eFileMode _openMode, int _priority, FileOpUpdateCallback _onupdate )
		{
			return WriteJSON( _path, _data, _oncomplete, _onerror, _openMode, _priority, _onupdate, null );
		}

		//----------------------------------------------------------------------//

		public static IFileRequest WriteXML( string _path, XmlDocument _data, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror, eFileMode _openMode, int _priority, FileOpUpdateCallback _onupdate, object _userData )
		{
			if ( ms_FileSystem == null )
			{
				return null;
			}

            _path = PreprocessPath(_path);

            return ms_FileSystem.WriteXML( _path, _data, _oncomplete, _onerror, _openMode, _priority, _onupdate, _userData );
		}

		//--------------------------------------------------------------------------//

		public static IFileRequest WriteXML( string _path, XmlDocument _data )
		{
			// The shortest XML overload also uses OpenOrCreate, unlike the shortest WriteText
			// overload.
			return WriteXML( _path, _data, null, null, eFileMode.OpenOrCreate, 0, null, null );
		}

		public static IFileRequest WriteXML( string _path, XmlDocument _data, eFileMode _openMode )
		{
			return WriteXML( _path, _data, null, null, _openMode, 0, null, null );
		}

		public static IFileRequest WriteXML( string _path, XmlDocument _data, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror )
		{
			return WriteXML( _path, _data, _oncomplete, _onerror, eFileMode.OpenOrCreate, 0, null, null );
		}

		public static IFileRequest WriteXML( string _path, XmlDocument _data, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror, eFileMode _openMode )
		{
			return WriteXML( _path, _data, _oncomplete, _onerror, _openMode, 0, null, null );
		}	

		public static IFileRequest WriteText( string _path, XmlDocument _data, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror, eFileMode _openMode, int _priority )
		{
			// Takes an XmlDocument, so overload resolution chooses it over the string WriteText
			// with the same argument count; it routes to WriteXML and therefore the backend's XML
			// writer.
			return WriteXML( _path, _data, _oncomplete, _onerror, _openMode, _priority, null, null );
		}

		public static IFileRequest WriteXML( string _path, XmlDocument _data, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror, eFileMode _openMode, int _priority, FileOpUpdateCallback _onupdate )
		{
			return WriteXML( _path, _data, _oncomplete, _onerror, _openMode, _priority, _onupdate, null  );
		}
		
		//----------------------------------------------------------------------//

		public static IFileRequest WriteBinary( string _path, byte[] _data, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror, eFileMode _openMode, int _priority, FileOpUpdateCallback _onupdate, object _userData )
		{
			if (ms_FileSystem == null)
			{
				return null;
			}

            _path = PreprocessPath(_path);

            return ms_FileSystem.WriteBinary(_path, _data, _oncomplete, _onerror, _openMode, _priority, _onupdate, _userData);
		}

		//--------------------------------------------------------------------------//

		public static IFileRequest WriteBinary( string _path, byte[] _data, eFileMode _openMode )
		{
			return WriteBinary( _path, _data, null, null, _openMode, 0, null, null );
		}

		public static IFileRequest WriteBinary( string _path, byte[] _data, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror )
		{
			// OpenOrCreate default, as in the other write families.
			return WriteBinary( _path, _data, _oncomplete, _onerror, eFileMode.OpenOrCreate, 0, null, null );
		}

		public static IFileRequest WriteBinary( string _path, byte[] _data, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror, eFileMode _openMode )
		{
			return WriteBinary( _path, _data, _oncomplete, _onerror, _openMode, 0, null, null );
		}	

		public static IFileRequest WriteBinary( string _path, byte[] _data, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror, eFileMode _openMode, int _priority )
		{
			return WriteBinary( _path, _data, _oncomplete, _onerror, _openMode, _priority, null, null );
		}

		public static IFileRequest WriteBinary( string _path, byte[] _data, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror, eFileMode _openMode, int _priority, FileOpUpdateCallback _onupdate )
		{
			return WriteBinary( _path, _data, _oncomplete, _onerror, _openMode, _priority, _onupdate, null );
		}

		//----------------------------------------------------------------------//

        public static IFileRequest CreateDirectory(string _path, FileOpCompleteCallback _oncomplete = null, FileOpErrorCallback _onerror = null)
		{
			if (ms_FileSystem == null)
			{
				return null;
			}

            _path = PreprocessPath(_path);

            // Only the path is preprocessed; no priority or user data is passed for directory
            // creation.
            return ms_FileSystem.CreateDirectory(_path, _oncomplete, _onerror);
		}

		//----------------------------------------------------------------------//

		public static IFileRequest DirectoryExists( string _path, FileOpCompleteCallback _oncomplete = null, FileOpErrorCallback _onerror = null)
		{
            if (ms_FileSystem == null)
            {
                return null;
            }

            _path = PreprocessPath(_path);

            // Goes through the full PreprocessPath chain, so a blank path throws here, unlike
            // FileExists.
            return ms_FileSystem.DirectoryExists( _path, _oncomplete, _onerror );
		}

		//----------------------------------------------------------------------//

		public static IFileRequest FileExists(string _path, FileOpCompleteCallback _oncomplete = null, FileOpErrorCallback _onerror = null)
		{
			if (ms_FileSystem == null)
			{
				return null;
			}

			// Macros are expanded before the case-insensitive lookup, and VerifyPath is not used,
			// so an empty path does not throw here.
			_path = FindCaseInsensitivePath(string.IsNullOrEmpty(_path) ? _path : MacroExpansion.Expand(_path));

			// An empty path at this point is answered locally with FileNotFound and never reaches
			// the backend.
			if (string.IsNullOrEmpty(_path))
            {
				// The request is built with PRIORITY_HIGH and given the caller's callbacks; its
				// Result is preset to FileNotFound, OnResult completes with that result and no
				// data, and its operation body is empty, so the outcome is fixed here rather than
				// by any file access.
				FileRequest noFile = new FileRequest(PRIORITY_HIGH);
				noFile.done(_oncomplete, _onerror);

				noFile.Result = FileError.FileNotFound;
				noFile.OnResult = () => noFile.Complete(noFile.Result, null);

				noFile.FileOperation = async () => { };
                // Returned like a backend request, so a missing path is reported as FileNotFound
                // rather than as null or an exception.
                return noFile;
            }

			// Platform separators are applied after the lookup, in the same order as
			// PreprocessPath.
			_path = PlatformSafePath(_path);

            // A whitespace-only path is not empty, so if expansion and lookup leave it as it is,
            // it passes the check above and PlatformSafePath trims it to an empty string that is
            // then sent to the backend.
            return ms_FileSystem.FileExists(_path, _oncomplete, _onerror);
		}

		//----------------------------------------------------------------------//

		public static IFileRequest GetDirectoryEntries( string _path, string _searchPattern, SearchOption _searchOption, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror, Object _userdata )
		{
			if ( ms_FileSystem == null )
			{
				return null;
			}

            _path = PreprocessPath(_path);

            // Only _path is preprocessed; the search pattern reaches the backend as given, without
            // macro expansion or separator rewriting.
            return ms_FileSystem.GetDirectoryEntries( _path, _searchPattern, _searchOption, _oncomplete, _onerror, _userdata );
		}
		
		public static IFileRequest GetDirectoryEntries( string _path, string _searchPattern, SearchOption _searchOption, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror = null )
		{
			return GetDirectoryEntries( _path, _searchPattern, _searchOption, _oncomplete, _onerror, null );
		}
		
		public static IFileRequest GetDirectoryEntries( string _path, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror )
		{
			// When omitted, the pattern defaults to *.* and the search to the top directory only;
			// GetFiles uses the same defaults.
			return GetDirectoryEntries( _path, "*.*", SearchOption.TopDirectoryOnly, _oncomplete, _onerror );
		}
		
		public static IFileRequest GetDirectoryEntries( string _path, string _searchPattern, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror = null )
		{
			return GetDirectoryEntries( _path, _searchPattern, SearchOption.TopDirectoryOnly, _oncomplete, _onerror );
		}
		
		public static IFileRequest GetDirectoryEntries( string _path, SearchOption _searchOption, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror )
		{
			return GetDirectoryEntries( _path, "*.*", _searchOption, _oncomplete, _onerror );
		}

		//----------------------------------------------------------------------//
	
		public static IFileRequest GetFiles( string _path, string _searchPattern, SearchOption _searchOption, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror, Object _userdata )
		{
			if ( ms_FileSystem == null )
			{
				return null;
			}

            _path = PreprocessPath(_path);

            // Same forwarding as GetDirectoryEntries, with the pattern and search option
            // untouched.
            return ms_FileSystem.GetFiles( _path, _searchPattern, _searchOption, _oncomplete, _onerror, _userdata );
		}

		//----------------------------------------------------------------------//

		public static IFileRequest GetFiles( string _path, string _searchPattern, SearchOption _searchOption, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror )
		{
			return GetFiles( _path, _searchPattern, _searchOption, _oncomplete, _onerror, null );
		}
		
		public static IFileRequest GetFiles( string _path, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror )
		{
			return GetFiles( _path, "*.*", SearchOption.TopDirectoryOnly, _oncomplete, _onerror );
		}
		
		public static IFileRequest GetFiles( string _path, string _searchPattern, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror )
		{
			return GetFiles( _path, _searchPattern, SearchOption.TopDirectoryOnly, _oncomplete, _onerror );
		}
		
		public static IFileRequest GetFiles( string _path, SearchOption _searchOption, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror )
		{
			return GetFiles( _path, "*.*", _searchOption, _oncomplete, _onerror );
		}

        //----------------------------------------------------------------------//

        public static IFileRequest CopyFile( string _srcfile, string _destfile, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror, int _priority, FileOpUpdateCallback _onupdate, object _userData )
		{
			if ( ms_FileSystem == null )
			{
				return null;
			}

            // Both paths are validated, source first, so a blank source or destination throws
            // ArgumentException before the backend is called.
            _srcfile = PreprocessPath(_srcfile);
            _destfile = PreprocessPath(_destfile);

            return ms_FileSystem.CopyFile( _srcfile, _destfile, _oncomplete, _onerror, _priority, _onupdate, _userData );
		}
		
		public static IFileRequest CopyFile( string _srcfile, string _destfile, FileOpCompleteCallback _oncomplete = null, FileOpErrorCallback _onerror = null )
		{
			return CopyFile( _srcfile, _destfile, _oncomplete, _onerror, 0, null, null );
		}

        //----------------------------------------------------------------------//

        public static IFileRequest CopyDirectory(string _srcdir, string _destdir, FileOpCompleteCallback _oncomplete = null, FileOpErrorCallback _onerror = null, int _priority = PRIORITY_NORMAL, object _userData = null, string _excludeExt = null )
		{
			if ( ms_FileSystem == null )
			{
				return null;
			}

            _srcdir = PreprocessPath(_srcdir);
            _destdir = PreprocessPath(_destdir);

            // _excludeExt is passed through unchanged; any filtering by extension is done by the
            // backend.
            return ms_FileSystem.CopyDirectory( _srcdir, _destdir, _oncomplete, _onerror, _priority, _userData, _excludeExt);
		}
		
		public static IFileRequest MoveFile( string _srcfile, string _destfile, FileOpCompleteCallback _oncomplete = null, FileOpErrorCallback _onerror = null, int _priority = PRIORITY_NORMAL, object _userData = null)
		{
			if ( ms_FileSystem == null )
			{
				return null;
			}

            _srcfile = PreprocessPath(_srcfile);
            _destfile = PreprocessPath(_destfile);

            // Both ends of the move go through PreprocessPath, so with ConvertToCaseinsensitive on
            // each may be resolved to an existing entry of different casing.
            return ms_FileSystem.MoveFile( _srcfile, _destfile, _oncomplete, _onerror, _priority, _userData);
		}

        //----------------------------------------------------------------------//

        public static IFileRequest MoveDirectory(string _srcdir, string _destdir, FileOpCompleteCallback _oncomplete = null, FileOpErrorCallback _onerror = null, int _priority = PRIORITY_NORMAL, object _userData = null)
		{
			if ( ms_FileSystem == null )
			{
				return null;
			}

            _srcdir = PreprocessPath(_srcdir);
            _destdir = PreprocessPath(_destdir);

            return ms_FileSystem.MoveDirectory( _srcdir, _destdir, _oncomplete, _onerror, _priority, _userData);
		}
		
		//----------------------------------------------------------------------//

		public static IFileRequest DeleteFile( string _srcfile, FileOpCompleteCallback _oncomplete = null, FileOpErrorCallback _onerror = null, int _priority = PRIORITY_NORMAL, object _userData = null )
		{
			if ( ms_FileSystem == null )
			{
				return null;
			}

			VerifyPath(_srcfile);

            // DeleteFile skips the case-insensitive lookup that PreprocessPath applies, so with
            // ConvertToCaseinsensitive on, the backend receives the expanded path as spelled
            // rather than a differently cased existing entry.
            _srcfile = PlatformSafePath(MacroExpansion.Expand(_srcfile));

            return ms_FileSystem.DeleteFile( _srcfile, _oncomplete, _onerror, _priority, _userData );
		}

		//----------------------------------------------------------------------//

		public static IFileRequest DeleteDirectory( string _srcdir, FileOpCompleteCallback _oncomplete = null, FileOpErrorCallback _onerror = null, int _priority = PRIORITY_NORMAL, object _userData = null)
		{
			if ( ms_FileSystem == null )
			{
				return null;
			}

            // Unlike DeleteFile, directory deletion uses the full PreprocessPath chain, case
            // lookup included.
            _srcdir = PreprocessPath(_srcdir);

            return ms_FileSystem.DeleteDirectory( _srcdir, _oncomplete, _onerror, _priority, _userData );
		}

		//----------------------------------------------------------------------//

		public static IFileRequest SetWorkingDirectory( string _path, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror )
		{
			if ( ms_FileSystem == null )
			{
				return null;
			}

            _path = PreprocessPath(_path);

            // The path is preprocessed like any other, so macros are expanded before the backend
            // sets the directory.
            return ms_FileSystem.SetWorkingDirectory( _path, _oncomplete, _onerror );
		}

        //----------------------------------------------------------------------//

        public static IFileRequest GetFileSize(string _path, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror, int _priority = PRIORITY_NORMAL, object _userData = null)
        {
            if (ms_FileSystem == null)
            {
                return null;
            }

            _path = PreprocessPath(_path);

            // Size, info and attribute queries all take a default PRIORITY_NORMAL and null user
            // data.
            return ms_FileSystem.GetFileSize(_path, _oncomplete, _onerror, _priority, _userData);
        }

        //----------------------------------------------------------------------//

        public static IFileRequest GetFileInfo( string _path, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror, int _priority = PRIORITY_NORMAL, object _userData = null )
		{
			if ( ms_FileSystem == null )
			{
				return null;
			}

            _path = PreprocessPath(_path);

            return ms_FileSystem.GetFileInfo( _path, _oncomplete, _onerror, _priority, _userData );
		}

        //----------------------------------------------------------------------//

        public static IFileRequest GetFileAttributes(string _path, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror, int _priority = PRIORITY_NORMAL, object _userData = null)
        {
            if (ms_FileSystem == null)
            {
                return null;
            }

            _path = PreprocessPath(_path);

            return ms_FileSystem.GetFileAttributes(_path, _oncomplete, _onerror, _priority, _userData);
        }

        //----------------------------------------------------------------------//

        public static bool GrantEveryoneAccess(string _fullPath)
        {
            // The path is used as given: no validation, macro expansion, case lookup or separator
            // rewriting is applied, and the backend is not involved, so this works before
            // Initialise.
            try
            {
                DirectoryInfo dInfo = new DirectoryInfo(_fullPath);
                DirectorySecurity dSecurity = dInfo.GetAccessControl();
                // WorldSid is the built-in Everyone group; well-known SIDs like this need no
                // domain, so null is passed for it.
                SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                // Adds an Allow rule for full control that files and subfolders inherit;
                // NoPropagateInherit limits that inheritance to the directory's direct children,
                // so deeper levels do not inherit it.
                dSecurity.AddAccessRule(new FileSystemAccessRule(sid, FileSystemRights.FullControl,
                     InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.NoPropagateInherit, AccessControlType.Allow));
                // Nothing changes on disk until SetAccessControl writes the modified security
                // descriptor back.
                dInfo.SetAccessControl(dSecurity);
            }
            catch (PlatformNotSupportedException e)
            {
                // Only PlatformNotSupportedException is absorbed, and it goes to the process
                // console rather than through Log; any other exception propagates to the caller.
                Console.WriteLine("PlatformNotSupportedException: {0}", e.Message);
                // ignore this error.
            }


            // Returns true whenever no other exception escaped, including when the rule was
            // skipped as unsupported, so the result does not show that access was granted.
            return true;
        }

        //---------------------------------------------------------------------------------
        // local utilities

        static string PreprocessPath(string _path)
        {
            // The order matters: validation sees the raw argument, the case lookup sees the
            // expanded path before its separators are rewritten, and PlatformSafePath runs last so
            // the backend gets OS separators.
            VerifyPath(_path);
            _path = FindCaseInsensitivePath(MacroExpansion.Expand(_path));
            return PlatformSafePath(_path);
        }

		static string FindCaseInsensitivePath(string _path)
        {
			if (!ConvertToCaseinsensitive)
            {
				return _path;
            }

			// A null result means no matching entry was found, so the path goes on as spelled; a
			// path that does not exist yet, such as a file about to be written, therefore keeps
			// the caller's casing.
			string foundpath = caseInsensitiveFinder.FindEntryPlatformSafe(_path);
            if (foundpath == null)
            {
				return _path;
            }

			return foundpath;
        }
    }
}
