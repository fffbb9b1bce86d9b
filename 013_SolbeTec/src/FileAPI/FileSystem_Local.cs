/*
 * Implements a local-disk file API in which every operation is packaged as a FileRequest and
 * handed to an injected IAsyncQueue instead of running inline. Each public method builds the
 * request with its priority and callbacks, wraps the work in an async FileOperation, and queues
 * it. The work itself only records a FileError in Result and stores an OnResult closure that later
 * calls Complete or Error, so outcomes are delivered when OnResult runs rather than from inside
 * the I/O. Exceptions are funnelled through TranslateException into FileError codes. Most writes
 * go to a .new file first and ExistDeleteMove then swaps it onto the target, while Tick asks the
 * queue to dispatch completed requests and Quit disposes it.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using System.Diagnostics;
using Core.CoreOS.FileAPI;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.FileAPI;

namespace SolbeTec.FileAPI
{
	/// <summary>
	/// Exposes the IFileSystem operations over System.IO; besides the queue and the OnFileProcessed
	/// event it keeps no shared state, and each request carries its own state in the closures it
	/// captures.
	/// </summary>
	public class FileSystem_Local : IFileSystem
	{	
		public const int MAX_CONCURRENT_REQUESTS = 16;
		
		/// <summary>
		/// Queue supplied by the constructor; every public operation ends by calling QueueRequest
		/// on it, and Tick and Quit are its only other users here.
		/// </summary>
		private IAsyncQueue FileQueue { get; set; }
		/// <summary>
		/// Raised once per file that DirectoryCopy visits, including files skipped by the extension
		/// filter, and it fires on the pool thread running the copy.
		/// </summary>
		public WeakEvent<System.Action> OnFileProcessed { get; } = new WeakEvent<System.Action>();
		
		//constructor..
		public FileSystem_Local(IAsyncQueue _asyncQueue)
		{
			// This instance never creates its own queue; Quit disposes the one passed in here.
			FileQueue = _asyncQueue;
		}
		
		public void Quit()
		{
			// Disposes the queue passed to the constructor; every other operation in this class
			// uses that same queue, so this call belongs after the last request.
			FileQueue.Dispose();
		}
		
		public void Tick(bool _applicationIsBackground)
		{
			// Each call asks the queue to dispatch its completed requests with an argument of -1,
			// because the operations here only store OnResult closures and never call the
			// callbacks themselves.
			FileQueue.DispatchCompletedRequests(-1);
		}
		
		//
		// Public API
		//
		
		// translate fileMode
		private FileMode TranslateFileMode(eFileMode _fileMode)
		{
			//don't really think this is best practice, but at this time don't think we need to publically expose FileMode..
			switch (_fileMode)
			{
				// Each eFileMode maps to the FileMode of the same name; any other value falls to
				// OpenOrCreate, so an unrecognised mode opens or creates rather than failing.
				case eFileMode.CreateNew: return FileMode.CreateNew;
				case eFileMode.Create: return FileMode.Create;
				case eFileMode.Open: return FileMode.Open;
				case eFileMode.OpenOrCreate: return FileMode.OpenOrCreate;
				case eFileMode.Truncate: return FileMode.Truncate;
				case eFileMode.Append: return FileMode.Append;
				default: return FileMode.OpenOrCreate;
			}
		}

		/// <summary>
		/// Splits a buffer into IFF-style chunks keyed by their four-character ID, each value being
		/// the payload bytes or, for container IDs, a nested dictionary from a recursive call.
		/// Returns null when a header or payload runs past the end, and an empty dictionary for an
		/// empty buffer. IDs must be unique at each level because Dictionary.Add throws
		/// ArgumentException on a repeat, which ReadIFF's catch turns into InvalidData.
		/// </summary>
		private Dictionary<string, object> ParseIFF(byte[] _data)
		{
			Dictionary<string, object> chunks = new Dictionary<string, object>();
			
			// pos always points at the next chunk header; it advances by 8 for the header, by the
			// payload size, then to the next even offset.
			int pos = 0;
			while (pos < _data.Length)
			{
				// Need at least 8 bytes for the ID and the Length
				if (pos + 8 > _data.Length)
				{
					// Fewer than 8 bytes left means a truncated header, for example 5 trailing
					// bytes after the last chunk; the whole parse is rejected rather than
					// returning the chunks read so far.
					return null;
				}
				
				// ================================
				// Process ID
				
				string id = string.Format("{0}{1}{2}{3}", (char)_data[pos], (char)_data[pos + 1], (char)_data[pos + 2], (char)_data[pos + 3]);
				// The ID bytes were cast straight to chars, one byte per character, before pos
				// moves past them.
				pos += 4;
				
				// ================================
				// Process Size
				
				uint chunkSize = BitConverter.ToUInt32(_data, pos); //chunkSize includes padding
				// The size was read as an unsigned 32-bit value with BitConverter, so its byte
				// order follows the platform's BitConverter.IsLittleEndian; pos now points at the
				// payload.
				pos += 4; // Move past the file size
								
				// ================================
				// Process Data

				if ((pos + chunkSize) > _data.Length)
				{
					// pos + chunkSize mixes int and uint, which C# evaluates as long, so a size
					// near 4 GB cannot wrap around and slip past this bound check.
					return null;
				}

				// The payload is copied out so each chunk owns its bytes and the recursive call
				// can parse it from offset 0.
				byte[] chunkData = new byte[chunkSize];
				Array.Copy(_data,pos, chunkData, 0, chunkSize);
				
				// ================================
				// Save Data
				
				// RECURSE, if this is a container
				if(id.Equals("FORM") || id.Equals("LIST") || id.Equals("CAT"))
				{
					// A nested container is parsed as a buffer of its own; if that inner parse
					// fails the entry holds null while the outer parse carries on.
					chunks.Add(id, ParseIFF(chunkData));
				}
				// .. ELSE just load this as a normal chunk
				else
				{
					// Non-container chunks keep their raw payload bytes as the dictionary value.
					chunks.Add(id, chunkData);
				}
				
				// ================================
				// Update / Move positioner
				pos += (int)chunkSize;
				
				// Chunks start on even offsets, so an odd position skips one pad byte: with pos 8
				// and a 5-byte payload, pos becomes 13 and then 14.
				if ((pos & 1) != 0) // must be an even multiple of two, and with any number, "result & 1" will give you the oddity
				{
					pos++;
				}
			}
			
			// Done, return!
			return chunks;
		}
		
		// translate exception type to FileError (for completion requests)
		private FileError TranslateException(System.Exception _e)
		{
			// Every translated exception is logged at developer level with its message before
			// being classified.
			Log.WriteLine(eLog.Developer, "File exception '" + _e.Message + "'");
			
			if (_e is DirectoryNotFoundException)
			{
				return FileError.DirectoryNotFound;
			}
			else if (_e is FileNotFoundException)
			{
				return FileError.FileNotFound;
			}
			else if (_e is PathTooLongException)
			{
				return FileError.PathTooLong;
			}
			else if (_e is IOException) //this one needs to follow other IOExceptions, since it derives from it
			{
				// Any other IOException, such as a sharing violation or a destination that already
				// exists for File.Move, is reported as Locked.
				return FileError.Locked;
			}
			else if (_e is UnauthorizedAccessException)
			{
				return FileError.Inaccessible;
			}
			else if (_e is ArgumentException || _e is ArgumentNullException || _e is InvalidOperationException || _e is XmlException)
			{
				// Parse failures land here: XmlDocument.LoadXml raises XmlException, and a
				// duplicate IFF chunk ID raises ArgumentException from Dictionary.Add.
				return FileError.InvalidData;
			}
			
			// Anything not matched above, including exceptions from JsonHelper of other types,
			// becomes UnknownError.
			return FileError.UnknownError;
		}

		/// <summary>
		/// Queues a UTF-8 text read whose completion value is the whole file as one string. The
		/// callbacks are attached with done before queuing, and the returned request is the
		/// caller's handle for the queued work.
		/// </summary>
		public IFileRequest ReadText(
				string _path,
				FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror,
				int _priority, 
				FileOpUpdateCallback _onupdate, object _userData)
		{
			FileRequest request = new FileRequest(_priority);
			
			request.done(_oncomplete, _onerror);

			// Code before the first await runs synchronously on whichever thread invokes
			// FileOperation, so the File.Exists check and opening the stream happen there; after
			// ReadToEndAsync the rest continues without returning to any captured synchronization
			// context because of ConfigureAwait(false).
			FileOperation del = async delegate ()
			{
				try
				{
					// A missing file is reported as FileNotFound with a fixed message instead of
					// an exception, so TranslateException is not called and nothing is logged for
					// it.
					if (!File.Exists(_path))
					{
						request.Result = FileError.FileNotFound;
						// Only a closure is stored; Error is called later, when OnResult is
						// invoked, with _userData captured from the original call.
						request.OnResult = delegate() { request.Error(request.Result, "file not found", _userData); };
						return;
					}
					
					using (var fs = new FileStream(_path, FileMode.Open, FileAccess.Read, FileShare.Read))
					{
						// A StreamReader given an explicit encoding still honours a byte order
						// mark, so a UTF-16 file with a BOM is decoded as UTF-16.
						using (StreamReader sr = new StreamReader(fs, System.Text.Encoding.UTF8))
						{
							Stopwatch timer = new Stopwatch();
							timer.Start();
							string data = await sr.ReadToEndAsync().ConfigureAwait(false);
							timer.Stop();
							// Reads over 1.5 seconds are logged; the reported size is data.Length,
							// the character count of the decoded string.
							if (timer.ElapsedMilliseconds > 1500)
							{
								Log.WriteLine(eLog.Developer, "Long file request '" + _path + "', took " + timer.ElapsedMilliseconds + "(ms), data size: " + data.Length.ToString("#,##0") + " bytes");
							}
							
							request.Result = FileError.OK;
							request.OnResult = delegate() { request.Complete(data, _userData); };
						}
					}
				}
				catch (System.Exception e)
				{
					// Exceptions from opening or reading, for example a sharing violation, go
					// through TranslateException, and e.Message becomes the error text.
					request.Result = TranslateException(e);
					request.OnResult = delegate() { request.Error(request.Result, e.Message, _userData); };
				}
			};

			// FileOperation wraps del in a fresh delegate, so each invocation starts a new run of
			// the read.
			request.FileOperation = delegate() { return del(); };

			// Queuing is the last step, after the callbacks and FileOperation are set, so the
			// queue never receives a request without its operation.
			FileQueue.QueueRequest(request);

			return request;
		}
		
		/// <summary>
		/// Queues a read of a whole file into a byte array sized from the stream length at open
		/// time; the completion value is that array.
		/// </summary>
		public IFileRequest ReadBinary(
				string _path,
				FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror,
				int _priority,
				FileOpUpdateCallback _onupdate, object _userData)
		{
			FileRequest request = new FileRequest(_priority);
			
			request.done(_oncomplete, _onerror);

			FileOperation del = async delegate ()
			{
				try
				{
					if (!File.Exists(_path))
					{
						request.Result = FileError.FileNotFound;
						request.OnResult = delegate() { request.Error(request.Result, "file not found", _userData); };
						return;
					}
					
					using (var fs = File.Open(_path, FileMode.Open, FileAccess.Read, FileShare.Read))
					{
						// The whole file is read into one array sized from fs.Length; a
						// zero-length file yields an empty array and still completes with OK.
						byte[] data = new byte[fs.Length];
						await fs.ReadAsync(data, 0, (int)fs.Length).ConfigureAwait(false);
						
						request.Result = FileError.OK;
						request.OnResult = delegate() { request.Complete(data, _userData); };
					}
				}
				catch (System.Exception e)
				{
					request.Result = TranslateException(e);
					request.OnResult = delegate() { request.Error(request.Result, e.Message, _userData); };
				}
			};

			request.FileOperation = delegate() { return del(); };

			FileQueue.QueueRequest(request);

			return request;
		}
		
		/// <summary>
		/// Same flow as ReadText, but the text is passed to JsonHelper.DeserializeObject and the
		/// completion value is the resulting Dictionary&lt;string, object&gt;.
		/// </summary>
		public IFileRequest ReadJSON(
				string _path,
				FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror,
				int _priority,
				FileOpUpdateCallback _onupdate, object _userData)
		{
			FileRequest request = new FileRequest(_priority);
			
			request.done(_oncomplete, _onerror);

			FileOperation del = async delegate ()
			{
				try
				{
					if (!File.Exists(_path))
					{
						request.Result = FileError.FileNotFound;
						request.OnResult = delegate() { request.Error(request.Result, "file not found", _userData); };
						return;
					}
					
					using (var fs = new FileStream(_path, FileMode.Open, FileAccess.Read, FileShare.Read))
					{
						using (StreamReader sr = new StreamReader(fs, System.Text.Encoding.UTF8))
						{
							string data = await sr.ReadToEndAsync().ConfigureAwait(false);
							// Deserialisation runs on the continuation after the read, and
							// whatever it throws is classified by TranslateException.
							Dictionary<string, object> dict = JsonHelper.DeserializeObject(data);

							request.Result = FileError.OK;
							request.OnResult = delegate() { request.Complete(dict, _userData); };
						}
					}
				}
				catch (System.Exception e)
				{
					request.Result = TranslateException(e);
					request.OnResult = delegate() { request.Error(request.Result, e.Message, _userData); };
				}
			};

			request.FileOperation = delegate() { return del(); };

			FileQueue.QueueRequest(request);

			return request;
		}
		
		/// <summary>
		/// Reads the file as UTF-8 text and parses it into an XmlDocument that becomes the
		/// completion value; malformed XML raises XmlException, which maps to InvalidData.
		/// </summary>
		public IFileRequest ReadXML(
				string _path,
				FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror,
				int _priority,
				FileOpUpdateCallback _onupdate, object _userData)
		{
			FileRequest request = new FileRequest(_priority);
			
			request.done(_oncomplete, _onerror);

			FileOperation del = async delegate ()
			{
				try
				{
					if (!File.Exists(_path))
					{
						request.Result = FileError.FileNotFound;
						request.OnResult = delegate() { request.Error(request.Result, "file not found", _userData); };
						return;
					}
					
					using (var fs = new FileStream(_path, FileMode.Open, FileAccess.Read, FileShare.Read))
					{
						using (StreamReader sr = new StreamReader(fs, System.Text.Encoding.UTF8))
						{
							string data = await sr.ReadToEndAsync().ConfigureAwait(false);
							
							XmlDocument xmlDoc = new XmlDocument();
							// With no resolver, LoadXml does not fetch external DTDs or entities
							// referenced by the file.
							xmlDoc.XmlResolver = null;
							xmlDoc.LoadXml(data);
							
							request.Result = FileError.OK;
							request.OnResult = delegate() { request.Complete(xmlDoc, _userData); };
						}
					}
				}
				catch (System.Exception e)
				{
					request.Result = TranslateException(e);
					request.OnResult = delegate() { request.Error(request.Result, e.Message, _userData); };
				}
			};

			request.FileOperation = delegate() { return del(); };

			FileQueue.QueueRequest(request);

			return request;
		}
		
		/// <summary>
		/// Unlike the other reads there is no File.Exists pre-check: a missing file throws
		/// FileNotFoundException from File.Open, which still becomes FileNotFound but carries the
		/// exception's message and is logged.
		/// </summary>
		public IFileRequest ReadIFF(
				string _path,
				FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror,
				int _priority,
				FileOpUpdateCallback _onupdate, object _userData)
		{
			FileRequest request = new FileRequest(_priority);
			
			request.done(_oncomplete, _onerror);

			FileOperation del = async () =>
			{
				try
				{
					using (var fs = File.Open(_path, FileMode.Open, FileAccess.Read, FileShare.Read))
					{
						byte[] data = new byte[fs.Length];
						// The whole file is buffered before parsing, since ParseIFF works on one
						// contiguous array.
						await fs.ReadAsync(data, 0, (int)fs.Length).ConfigureAwait(false);
						
						// A malformed file gives a null map, which is reported as InvalidData.
						Dictionary<string, object> chunkData = ParseIFF(data);
						if (chunkData == null)
						{
							request.Result = FileError.InvalidData;
							request.OnResult = delegate() { request.Error(request.Result, "invalid IFF data", _userData); };
							return;
						}
						
						request.Result = FileError.OK;
						// The completion value is the top-level chunk map, keyed by four-character
						// ID.
						request.OnResult = delegate() { request.Complete(chunkData, _userData); };
					}
				}
				catch (System.Exception e)
				{
					request.Result = TranslateException(e);
					request.OnResult = delegate() { request.Error(request.Result, e.Message, _userData); };
				}
			};

			request.FileOperation = delegate() { return del(); };

			FileQueue.QueueRequest(request);

			return request;
		}
		
		/// <summary>
		/// Potentially useful for streaming wav or dll files in, if we port the app to mobile platforms...
		/// </summary>
		public IFileRequest GetStream(
				string _path,
				FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror,
				int _priority, 
				object _userData)
		{
			// Completes with a StreamReader layered over a BufferedStream over the file; nothing
			// is read here, and the opening happens inside Task.Run.
			FileRequest request = new FileRequest(_priority);
			
			request.done(_oncomplete, _onerror);
			
			// the streams stay open until the result has been delivered
			request.FileOperation = delegate()
			{
				// Task.Run is used because this work is synchronous; the three streams are
				// declared outside the try so the catch path can dispose whichever were created.
				return Task.Run(new System.Action(() => {
					FileStream fs = null;
					BufferedStream bs = null;
					StreamReader sr = null;
					try
					{
						fs = File.Open(_path, FileMode.Open, FileAccess.Read, FileShare.Read);
						bs = new BufferedStream(fs);
						sr = new StreamReader(bs);

						request.Result = FileError.OK;
						request.OnResult = delegate()
						{
							// The reader is only usable while the completion callback runs: all
							// three streams are disposed as soon as Complete returns, so a
							// callback must consume it synchronously instead of keeping it.
							request.Complete(sr, _userData);
							sr?.Dispose();
							bs?.Dispose();
							fs?.Dispose();
						};
					}
					catch (System.Exception e)
					{
						request.Result = TranslateException(e);
						request.OnResult = delegate()
						{
							request.Error(request.Result, e.Message, _userData);
							// On failure the partial chain is disposed; the null-conditional calls
							// skip streams never created, so if BufferedStream construction threw,
							// only fs is disposed.
							sr?.Dispose();
							bs?.Dispose();
							fs?.Dispose();
						};
					}
				}));
			};
			
			FileQueue.QueueRequest(request);
			
			return request;
		}

		/// <summary>
		/// Encodes the text and hands it to WriteBinary, so the .new-file and Append rules there
		/// apply to text as well.
		/// </summary>
		public IFileRequest WriteText(
				string _path, string _data, 
				FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror, 
				eFileMode _fileMode, 
				int _priority, 
				FileOpUpdateCallback _onupdate, object _userData)
		{
			// Null or empty text becomes a zero-length payload rather than an error;
			// Encoding.UTF8.GetBytes adds no byte order mark.
			byte[] outbytes = string.IsNullOrEmpty(_data) ? new byte[0] : Encoding.UTF8.GetBytes(_data);
			return WriteBinary(_path, outbytes, _oncomplete, _onerror, _fileMode, _priority, _onupdate, _userData);
		}

		/// <summary>
		/// Replaces _dest with _src in three retried phases: check whether _dest exists, delete it
		/// if so, then move _src onto its name. Each phase tries up to 10 times with a 200 ms
		/// Thread.Sleep after each failure, blocking the calling thread for about 2 seconds per
		/// phase at worst. On return _ex is null on success or holds the last exception, and
		/// _lasterror its message; the caller decides what a non-null _ex means.
		/// </summary>
		private void ExistDeleteMove(string _src, string _dest, out System.Exception _ex, out string _lasterror)
		{
			_ex = null;
			_lasterror = "";
			bool exists = false;
			
			int maxRetries = 10;
			// maxRetries counts down; a success breaks out with it still above zero, so reaching 0
			// means all 10 attempts threw.
			for (; maxRetries > 0; maxRetries--)
			{
				try
				{
					exists = File.Exists(_dest);
					_ex = null;
				}
				catch (System.Exception e)
				{
					_lasterror = e.Message;
					_ex = e;
					Thread.Sleep(200);
					continue;
				}
				break;
			}
			// Giving up on the existence check returns with _ex set, so neither delete nor move is
			// attempted and _src stays on disk.
			if (maxRetries <= 0)
			{
				Log.WriteLine(eLog.Default, "Error, can't check file exists for file " + _dest + ". Exception \"" + _lasterror + "\"");
				return;
			}

			// maxRetries is reset before the delete phase so that, when _dest does not exist and
			// the loop is skipped, the check below sees 10 and carries on.
			maxRetries = 10;
			if (exists && _ex == null)
			{
				for (; maxRetries > 0; maxRetries--)
				{
					try
					{
						File.Delete(_dest);
						_ex = null;
					}
					catch (System.Exception e)
					{
						_lasterror = e.Message;
						_ex = e;
						Thread.Sleep(200);
						continue;
					}
					break;
				}
			}
			if (maxRetries <= 0)
			{
				Log.WriteLine(eLog.Default, "Error, can't delete file before moving for file " + _dest + ". Exception \"" + _lasterror + "\"");
				return;
			}

			// The move only runs when the earlier phases left no exception; File.Move throws
			// IOException if _dest still exists, which is why the delete comes first.
			if (_ex == null)
			{
				maxRetries = 10;
				for (; maxRetries > 0; maxRetries--)
				{
					try
					{
						File.Move(_src, _dest);
						_ex = null;
					}
					catch (System.Exception e)
					{
						_lasterror = e.Message;
						_ex = e;
						Thread.Sleep(200);
						continue;
					}
					break;
				}
				// After 10 failed moves the error is logged, _ex keeps the last exception, and
				// _src is left where it is.
				if (maxRetries <= 0)
				{
					Log.WriteLine(eLog.Default, "Error, can't move the file \""+ _src + "\" to \"" + _dest + "\".   Exception \"" + _lasterror + "\"");
				}
			}
		}

		/// <summary>
		/// Queues a byte write. Except for Append, the bytes go to _path plus ".new" and
		/// ExistDeleteMove then swaps that file onto _path, so the target is replaced only after
		/// the write completes. Success completes with null; failure reports a translated FileError
		/// and the last error text.
		/// </summary>
		public IFileRequest WriteBinary(
				string _path, byte[] _data, 
				FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror, 
				eFileMode _fileMode, 
				int _priority, 
				FileOpUpdateCallback _onupdate, object _userData)
		{
			FileRequest request = new FileRequest(_priority);
			
			request.done(_oncomplete, _onerror);

			// Writes need to write to a temporary file and then over-write when done. This is to avoid clothed flash files being corrupted when a crash occurs mid write. Not a perfect solution, but it is better.
			bool bWriteBak = true;
			// Append writes straight into _path, because appending to a fresh .new file and then
			// replacing the target would discard the existing contents.
			if (_fileMode == eFileMode.Append)
			{
				bWriteBak = false;
			}

			// For example, saving save.dat with Create writes save.dat.new first; the translated
			// _fileMode is applied to that .new path, not to the final target.
			string bakPath = bWriteBak ? _path + ".new" : _path;
			string lasterr = "";
			// ex and lasterr are captured by the operation and then by the OnResult closure, which
			// reads them when the result is delivered.
			System.Exception ex = null;
			FileOperation del = async delegate ()
			{
				try
				{
					// FileShare.None keeps other openers out of the file while it is written.
					using (var fs = File.Open(bakPath, TranslateFileMode(_fileMode), FileAccess.Write, FileShare.None))
					{
						Stopwatch timer = new Stopwatch();
						timer.Start();
						await fs.WriteAsync(_data, 0, _data.Length).ConfigureAwait(false);
						timer.Stop();
						if (timer.ElapsedMilliseconds > 1500)
						{
							Log.WriteLine(eLog.Developer, "Long write request '" + _path + "', took " + timer.ElapsedMilliseconds + "(ms), data size: " + _data.Length.ToString("#,##0") + " bytes");
						}
					}
					// The using block has already closed the stream before the swap, since a file
					// still open for writing could not be moved.
					if (bWriteBak)
					{
						ExistDeleteMove(bakPath, _path, out ex, out lasterr);
					}
				}
				catch (System.Exception e)
				{
					// Exceptions from the open or write get the path appended to their message and
					// are passed to NorraVio.BreakDebugger; exceptions inside ExistDeleteMove are
					// caught there and arrive through ex instead.
					lasterr = e.Message + " ( "+_path + " )";
					NorraVio.BreakDebugger(lasterr);
					ex = e;
				}

				// Result defaults to OK and is replaced only if some step left an exception,
				// whether thrown here or returned by ExistDeleteMove.
				request.Result = FileError.OK;
				if (ex != null)
					request.Result = TranslateException(ex);
				request.OnResult = delegate()
				{
					if (ex == null)
					{
						request.Complete(null, _userData);
					}
					else
					{
						request.Error(request.Result, lasterr, _userData);
					}
				};
				return;
			};

			request.FileOperation = delegate() { return del(); };

			FileQueue.QueueRequest(request);

			return request;
		}
		
		/// <summary>
		/// Serialises an XmlDocument into _path plus ".new" with tab indentation and swaps it into
		/// place with ExistDeleteMove. Every call goes through the .new file regardless of
		/// _fileMode, and success completes with FileError.OK as the value instead of null.
		/// </summary>
		public IFileRequest WriteXML(
				string _path, XmlDocument _data, 
				FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror, 
				eFileMode _fileMode, 
				int _priority, 
				FileOpUpdateCallback _onupdate, object _userData)
		{
			FileRequest request = new FileRequest(_priority);
			
			request.done(_oncomplete, _onerror);

			// Writes need to write to a temporary file and then over-write when done. This is to avoid clothed flash files being corrupted when a crash occurs mid write. Not a perfect solution, but it is better.
			string bakPath = _path + ".new";

			FileOperation del = async () =>
			{				
				System.Exception ex = null;
				string lasterr = "";
				try
				{
					XmlWriterSettings settings = new XmlWriterSettings();
					// Async must be enabled on the settings or XmlWriter.FlushAsync throws
					// InvalidOperationException.
					settings.Async = true;
					settings.Indent = true;
					settings.IndentChars = "\t";
					
					XmlWriter writer = XmlWriter.Create(bakPath, settings);
					// WriteContentTo writes all of the document's child nodes, including any XML
					// declaration node, to the writer.
					_data.WriteContentTo(writer);
					await writer.FlushAsync().ConfigureAwait(false);
					// The writer is closed before the swap so the .new file is no longer held open
					// when ExistDeleteMove moves it.
					writer.Close();
					
					ExistDeleteMove(bakPath, _path, out ex, out lasterr);
				}
				catch (System.Exception e)
				{
					lasterr = e.Message + " ( " +_path + " )";
					NorraVio.BreakDebugger(lasterr);
					ex = e;
				}
					
				request.Result = FileError.OK;
				if (ex != null)
					request.Result = TranslateException(ex);
				request.OnResult = delegate()
				{
					if (ex == null)
					{
						request.Complete(request.Result, _userData);
					}
					else
					{
						request.Error(request.Result, lasterr, _userData);
					}
				};
				return;
			};

			request.FileOperation = delegate() { return del(); };

			FileQueue.QueueRequest(request);

			return request;
		}
		
		/// <summary>
		/// Serialises _data and writes it through WriteBinary. _userData doubles as the indent
		/// flag: a bool value picks indentation and anything else means indented, while the same
		/// object is still passed on as user data to the callbacks.
		/// </summary>
		public IFileRequest WriteJSON(
				string _path, Dictionary<string, object> _data, 
				FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror, 
				eFileMode _fileMode, 
				int _priority, 
				FileOpUpdateCallback _onupdate, object _userData)
		{
			FileRequest dummyRequest = new FileRequest(_priority);

			try
			{
				bool indent = _userData is bool ? (bool)_userData : true;
				// Serialisation happens synchronously on the caller's thread, before anything is
				// queued.
				string json = JsonHelper.SerializeObject(_data, true, indent);
				byte[] outbytes = System.Text.Encoding.UTF8.GetBytes(json);
				return WriteBinary(_path, outbytes, _oncomplete, _onerror, _fileMode, _priority, _onupdate, _userData);
			}
			catch (System.InvalidOperationException e)
			{
				// On InvalidOperationException or ArgumentException from serialisation, the
				// returned request is not queued; it only holds InvalidData and an OnResult that
				// reports the message. Other exception types propagate to the caller.
				dummyRequest.Result = FileError.InvalidData;
				dummyRequest.OnResult = delegate() { dummyRequest.Error(dummyRequest.Result, e.Message, _userData); };
			}
			catch (System.ArgumentException e)
			{
				dummyRequest.Result = FileError.InvalidData;
				dummyRequest.OnResult = delegate() { dummyRequest.Error(dummyRequest.Result, e.Message, _userData); };
			}
			
			return dummyRequest;
		}
		
		/// <summary>
		/// Always queued at FileSystem.PRIORITY_HIGH with null user data; Directory.CreateDirectory
		/// also creates missing parents and succeeds when the directory already exists.
		/// </summary>
		public IFileRequest CreateDirectory(
				string _path,
				FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror)
		{
			FileRequest request = new FileRequest(FileSystem.PRIORITY_HIGH);
			
			request.done(_oncomplete, _onerror);

			FileOperation del = async delegate ()
			{
				await Task.Run(new System.Action(() => {
					try
					{
						Directory.CreateDirectory(_path);

						request.Result = FileError.OK;
						request.OnResult = delegate() { request.Complete(null, null); };
					}
					catch (System.Exception e)
					{
						request.Result = TranslateException(e);
						request.OnResult = delegate() { request.Error(request.Result, e.Message, null); };
					}
				})).ConfigureAwait(false);
			};

			request.FileOperation = delegate() { return del(); };

			FileQueue.QueueRequest(request);

			return request;
		}
		
		/// <summary>
		/// Both outcomes go through Complete with the FileError as the value, OK or
		/// DirectoryNotFound, so the completion callback must inspect it; the error callback only
		/// sees exceptions.
		/// </summary>
		public IFileRequest DirectoryExists(
				string _path,
				FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror)
		{
			FileRequest request = new FileRequest(FileSystem.PRIORITY_HIGH);
			
			request.done(_oncomplete, _onerror);

			FileOperation del = async delegate ()
			{
				try
				{
					// Here the try wraps the await rather than sitting inside Task.Run, so an
					// exception in the task surfaces at the await and is caught here.
					await Task.Run(new System.Action(() => {
						request.Result = Directory.Exists(_path) ? FileError.OK : FileError.DirectoryNotFound;
						request.OnResult = delegate() { request.Complete(request.Result, null); };
					})).ConfigureAwait(false);
				}
				catch (System.Exception e)
				{
					request.Result = TranslateException(e);
					request.OnResult = delegate() { request.Error(request.Result, e.Message, null); };
				}
			};

			request.FileOperation = delegate() { return del(); };

			FileQueue.QueueRequest(request);

			return request;
		}
		
		/// <summary>
		/// Reports presence through Complete with OK or FileNotFound as the value; translated
		/// exceptions are delivered through Complete as well rather than Error.
		/// </summary>
		public IFileRequest FileExists(
				string _path,
				FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror)
		{
			FileRequest request = new FileRequest(FileSystem.PRIORITY_HIGH);
			
			request.done(_oncomplete, _onerror);

			FileOperation del = async delegate ()
			{
				await Task.Run(new System.Action(() => {
					try
					{
						request.Result = File.Exists(_path) ? FileError.OK : FileError.FileNotFound;
						request.OnResult = delegate() { request.Complete(request.Result, null); };
					}
					catch (System.NotSupportedException)
					{
						request.Result = FileError.FileNotFound;
					}
					catch (System.Exception e)
					{
						request.Result = TranslateException(e);
						request.OnResult = delegate() { request.Complete(request.Result, null); };
					}
				})).ConfigureAwait(false);
			};

			request.FileOperation = delegate() { return del(); };

			FileQueue.QueueRequest(request);

			return request;
		}
		
		/// <summary>
		/// Completes with the full paths of files and directories under _path that match
		/// _searchPattern; SearchOption.AllDirectories makes it recurse.
		/// </summary>
		public IFileRequest GetDirectoryEntries(
				string _path, string _searchPattern, SearchOption _searchOption,
				FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror, object _userdata)
		{
			FileRequest request = new FileRequest(FileSystem.PRIORITY_HIGH);
			
			request.done(_oncomplete, _onerror);
			
			FileOperation del = async delegate ()
			{
				await Task.Run(new System.Action(() => {
					try
					{
						string[] results = Directory.GetFileSystemEntries(_path, _searchPattern, _searchOption);
						
						request.Result = FileError.OK;
						request.OnResult = delegate() { request.Complete(results, _userdata); };
					}
					catch (System.Exception e)
					{
						request.Result = TranslateException(e);
						request.OnResult = delegate() { request.Error(request.Result, e.Message, _userdata); };
					}
				})).ConfigureAwait(false);
			};
			
			request.FileOperation = delegate() { return del(); };
			
			FileQueue.QueueRequest(request);
			
			return request;
		}
		
		/// <summary>
		/// Like GetDirectoryEntries but returns files only; no match completes with an empty array,
		/// not an error.
		/// </summary>
		public IFileRequest GetFiles(
				string _path, string _searchPattern, SearchOption _searchOption,
				FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror, object _userdata)
		{
			FileRequest request = new FileRequest(FileSystem.PRIORITY_HIGH);
			
			request.done(_oncomplete, _onerror);
			
			FileOperation del = async delegate ()
			{
				await Task.Run(new System.Action(() => {
					try
					{
						string[] results = Directory.GetFiles(_path, _searchPattern, _searchOption);

						request.Result = FileError.OK;
						request.OnResult = delegate() { request.Complete(results, _userdata); };
					}
					catch (System.Exception e)
					{
						request.Result = TranslateException(e);
						request.OnResult = delegate() { request.Error(request.Result, e.Message, _userdata); };
					}
				})).ConfigureAwait(false);
			};
			
			request.FileOperation = delegate() { return del(); };
			
			FileQueue.QueueRequest(request);
			
			return request;
		}
		
		/// <summary>
		/// Copies one file, creating the destination's folder first and overwriting any existing
		/// destination via File.Create. There is no Task.Run here, so the directory checks and
		/// opens run synchronously on the thread that starts the operation, up to the first await.
		/// </summary>
		public IFileRequest CopyFile(
				string _srcfile, string _destfile, 
				FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror,
				int _priority, FileOpUpdateCallback _onupdate, object _userData)
		{
			FileRequest request = new FileRequest(_priority);
			
			request.done(_oncomplete, _onerror);
			
            FileOperation del = async delegate ()
			{
				try
				{
					string destPath = FileAPIPath.GetDirectoryName(_destfile);
					if (!Directory.Exists(destPath))
					{
						Directory.CreateDirectory(destPath);
					}

					using (var SourceStream = File.Open(_srcfile, FileMode.Open, FileAccess.Read, FileShare.Read))
					{
						using (var DestinationStream = File.Create(_destfile))
						{
							await SourceStream.CopyToAsync(DestinationStream).ConfigureAwait(false);
						}    	
					}

					// Runs after both streams are closed, so the stamp records when the copy
					// finished.
					File.SetLastWriteTime(_destfile, System.DateTime.Now);

					//success..
					request.Result = FileError.OK;
					request.OnResult = delegate() { request.Complete(null, _userData); };
				}
				catch (System.Exception e)
				{
					request.Result = TranslateException(e);
					request.OnResult = delegate() { request.Error(request.Result, e.Message, _userData); };
				}
			};

			request.FileOperation = delegate() { return del(); };

			FileQueue.QueueRequest(request);

			return request;
		}
		
		
		/// <summary>
		/// Recursively mirrors sourceDirName into destDirName, overwriting files that already exist
		/// there and stamping each copy with the current time. A missing source throws
		/// DirectoryNotFoundException, which CopyDirectory turns into DirectoryNotFound.
		/// </summary>
		private void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs, string _excludeExt = null)
		{
			// Get the subdirectories for the specified directory.
			DirectoryInfo dir = new DirectoryInfo(sourceDirName);
			
			if (!dir.Exists)
			{
				throw new System.IO.DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
			}
			
			// Subdirectories are listed before the destination is created, so a destination placed
			// directly inside the source is not in this list and is not copied into itself.
			DirectoryInfo[] dirs = dir.GetDirectories();
			
			// Create destination directory.
			if (!Directory.Exists(destDirName))
			{
				Directory.CreateDirectory(destDirName);
			}
			
			// Get the files in the directory and copy them to the new location.
			FileInfo[] files = dir.GetFiles();
			foreach (FileInfo file in files)
			{
				string temppath = FileAPIPath.Combine(destDirName, file.Name);
				// FileInfo.Extension includes the dot and the comparison is case-sensitive, so
				// _excludeExt must be written like .tmp to skip a.tmp, and it will not skip A.TMP.
				if ((_excludeExt == null) || (file.Extension != _excludeExt))
				{
					file.CopyTo(temppath, true);
					File.SetLastWriteTime(temppath, System.DateTime.Now);
				}
				// Raised for every file listed, copied or excluded, after any copy of it has
				// finished.
				OnFileProcessed.Throw();
			}
			
			// If copying subdirectories, copy them and their contents to new location.
			if (copySubDirs)
			{
				foreach (DirectoryInfo subdir in dirs)
				{
					string temppath = FileAPIPath.Combine(destDirName, subdir.Name);
					// The recursion passes copySubDirs and _excludeExt down unchanged, so the
					// filter applies at every depth.
					DirectoryCopy(subdir.FullName, temppath, copySubDirs, _excludeExt);
				}
			}
		}


		/// <summary>
		/// Moves one file on a pool thread, creating the destination folder first. File.Move with
		/// two arguments throws IOException if the destination exists, which TranslateException
		/// reports as Locked.
		/// </summary>
		public IFileRequest MoveFile(
				string _srcfile, string _destfile,
				FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror,
				int _priority,
				object _userData)
		{
			FileRequest request = new FileRequest(_priority);
			
			request.done(_oncomplete, _onerror);
			
			FileOperation del = async delegate ()
			{
				await Task.Run(new System.Action(() => {
					try
					{
						string destPath = FileAPIPath.GetDirectoryName(_destfile);
						if (!Directory.Exists(destPath))
						{
							Directory.CreateDirectory(destPath);
						}

						File.Move(_srcfile, _destfile);
						// File.Move keeps the file's old timestamps, so its last write time is set
						// to now explicitly.
						File.SetLastWriteTime(_destfile, System.DateTime.Now);

						//success..
						request.Result = FileError.OK;
						request.OnResult = delegate() { request.Complete(null, _userData); };
					}
					catch (System.Exception e)
					{
						request.Result = TranslateException(e);
						request.OnResult = delegate() { request.Error(request.Result, e.Message, _userData); };
					}
				})).ConfigureAwait(false);
			};
			
			request.FileOperation = delegate() { return del(); };
			
			FileQueue.QueueRequest(request);
			
			return request;
		}

		/// <summary>
		/// Creates the parent of _destdir, then hands the move to DoMoveDirectory; exceptions it
		/// rethrows are translated like any other.
		/// </summary>
		public IFileRequest MoveDirectory(
				string _srcdir, string _destdir,
				FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror,
				int _priority,
				object _userData)
		{
			FileRequest request = new FileRequest(_priority);
			
			request.done(_oncomplete, _onerror);
			
			FileOperation del = async delegate ()
			{
				await Task.Run(new System.Action(() => {
					try
					{
						// GetDirectoryName of _destdir gives its parent, so moving to Projects/New
						// creates Projects if missing but leaves New to the move itself, since
						// Directory.Move fails if the destination exists.
						string destPath = FileAPIPath.GetDirectoryName(_destdir);
						if (!Directory.Exists(destPath))
						{
							Directory.CreateDirectory(destPath);
						}

						DoMoveDirectory(_srcdir, _destdir);

						//success..
						request.Result = FileError.OK;
						request.OnResult = delegate() { request.Complete(null, _userData); };
					}
					catch (System.Exception e)
					{
						request.Result = TranslateException(e);
						request.OnResult = delegate() { request.Error(request.Result, e.Message, _userData); };
					}
				})).ConfigureAwait(false);
			};
			
			request.FileOperation = delegate() { return del(); };
			
			FileQueue.QueueRequest(request);
			
			return request;
		}
		
		/// <summary>
		/// Moves a directory, handling renames that differ only in letter case by going through a
		/// temporary sibling name. If the final move fails after that detour it tries to move the
		/// folder back to _srcdir before rethrowing, and after success it stamps _destdir's last
		/// write time.
		/// </summary>
		private void DoMoveDirectory(string _srcdir, string _destdir)
		{
				string actualSrc = _srcdir;

				// Paths are compared after ToLowerInvariant, so Sprites to sprites takes this
				// branch: the folder goes to a name like 3f9c_Sprites first, then to sprites.
				if (_srcdir.ToLowerInvariant() == _destdir.ToLowerInvariant())
				{
					// This will allow paths to be changed using different capitalization (and other edge cases where the source and destination are the same)
					// This is done by moving the folder to a temporary name before renaming it to the requested name
					string secondaryDestination = GetTempFilePath(_srcdir);

					try
					{
						// we do the extra step because the path is the same (different case)
						Directory.Move(_srcdir, secondaryDestination);
						// actualSrc only changes once the detour has succeeded, so later code can
						// tell whether the folder is sitting under the temporary name.
						actualSrc = secondaryDestination;
					}
					catch (System.Exception)
					{
						// an error occurred while testing the drive (if we get here). For example a filepath that is too long,
						// we'll allow this new Move() function to attempt to handle the same situation.

					}
				}

				// New Move() function, reverts back to follow GMS 1.4 by providing an error for the user to resolve manually (due to the confusion experienced by team members and community members)

				try
				{
					Directory.Move(actualSrc, _destdir);
				}
				catch (System.Exception err)
				{

					// Restoring is tried only when the detour happened and the temp folder still
					// exists; if that fails the folder stays under the temp name and a critical
					// log names both paths.
					if (actualSrc != _srcdir && Directory.Exists(actualSrc))
					{
						// We could get here if an error occurred while attempting to move the folder to a temp location
						// So we fallback to this workflow and attempt to move it back.
						try
						{
							Directory.Move(actualSrc, _srcdir);
						}
						catch (System.Exception)
						{
							Log.WriteLine(eLog.Critical, "Unable to restore temp directory '" + actualSrc + "' to original path '" + _srcdir + "'");
						}
					}
					throw (err);
				}

				// As a folder, for the directory where _destdir is "myAudioGroups\audiogroup7", originally setup in Mac OS with:
				//    "myAudioGroups/audiogroup7/_0a7751923965d429f4eaa1c568189983bee.ogg"
				// and performed the rename to a destination in Windows:
				//    "myAudioGroups\audiogroup7_rename\_0a7751923965d429f4eaa1c568189983bee.ogg"
				// But File.SetLastWriteTime can fail, because it was lower case 'D', in windows it should be 'd'
				// While Mac OS would not flinch at this, Windows will experience a "DirectoryNotFoundException"
				// This also results with the "Last write time" set to the wrong drive for the file (now within project)
				// 
				// This fix does cause an leftover empty directory:
				// ... _0a7751923965d429f4eaa1c568189983bee.ogg"
				// but that can be removed, or overwritten in the future

				try
				{
					// Only IOException, which includes DirectoryNotFoundException, is caught; a
					// failed timestamp is logged and does not undo the completed move.
					Directory.SetLastWriteTime(_destdir, System.DateTime.Now);
				}
				catch (System.IO.IOException ex)
				{
					Log.WriteLine(eLog.Developer, "Unable to set Directory LastWriteTime on '" + _destdir + "', " + ex.ToString());
					Log.WriteLine(eLog.Developer, "   ...this may lead to unwanted 'Please reload the project' dialogs");
				}

		}

		/// <summary>
		/// Builds a sibling path for _path whose name is four GUID characters, an underscore and
		/// the original name, retrying until it matches no entry listed in the parent directory.
		/// The listing is taken once, and after 500 colliding attempts _path itself is returned.
		/// </summary>
		private string GetTempFilePath(string _path)
		{
			string filename = System.IO.Path.GetFileName(_path);
			string directory = System.IO.Path.GetDirectoryName(_path);

			// Generates a random temp name beside the original entry
			Func<string> GetTempFile = delegate ()
			{
				// The first four characters of a GUID in its default format are hex digits, giving
				// 16^4 = 65536 possible prefixes.
				return System.IO.Path.Combine(directory, Guid.NewGuid().ToString().Substring(0, 4) + "_" + filename);
			};
			
			string tempfile = GetTempFile();
			string[] entries = Directory.GetFileSystemEntries(directory);

			int attempts = 0;
			int maxattempts = 500;

			// Need to prevent a fail loop so there's a safety chute based on attempts (500 is quite a lot)
			while (attempts++ < maxattempts)
			{
				// We'll check the folder contents for the presense of our temp file and keep re-generating 
				// until we have found one we can use

				if (!entries.Contains(tempfile))
				{
					// We need a temp file name that does not exist in the target directory already so return with it here immediately
					return tempfile;
				}

				// Otherwise, the temp name was already taken - so we'll generate another
				tempfile = GetTempFile();
			}

			// With no free name found the original path comes back; DoMoveDirectory then tries to
			// move the folder onto itself, swallows any exception from that, and keeps actualSrc
			// as _srcdir.
			return _path;
		}
		
		
		/// <summary>
		/// Queues a recursive copy of _srcdir into _destdir on a pool thread, always including
		/// subdirectories; files whose extension equals _excludeExt are skipped, and
		/// OnFileProcessed fires per file as it goes.
		/// </summary>
		public IFileRequest CopyDirectory(
				string _srcdir, string _destdir,
				FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror,
				int _priority,
				object _userData,
				string _excludeExt=null)
		{
			FileRequest request = new FileRequest(_priority);
			
			request.done(_oncomplete, _onerror);
			
			FileOperation del = async delegate ()
			{
				await Task.Run(new System.Action(() => {
					try
					{
						DirectoryCopy(_srcdir, _destdir, true, _excludeExt);
						
						//success..
						request.Result = FileError.OK;
						request.OnResult = delegate() { request.Complete(null, _userData); };
					}
					catch (System.Exception e)
					{
						request.Result = TranslateException(e);
						request.OnResult = delegate() { request.Error(request.Result, e.Message, _userData); };
					}
				})).ConfigureAwait(false);
			};
			
			request.FileOperation = delegate() { return del(); };
			
			FileQueue.QueueRequest(request);
			
			return request;
		}
		
		/// <summary>
		/// File.Delete does not throw when the file is absent, so deleting a missing file completes
		/// with OK; a missing parent directory does throw and maps to DirectoryNotFound.
		/// </summary>
		public IFileRequest DeleteFile(
				string _srcfile,
				FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror,
				int _priority,
				object _userData)
		{
			FileRequest request = new FileRequest(_priority);
			
			request.done(_oncomplete, _onerror);
			
			FileOperation del = async delegate ()
			{
				await Task.Run(new System.Action(() => {
					try
					{
						File.Delete(_srcfile);
						
						//success..
						request.Result = FileError.OK;
						request.OnResult = delegate() { request.Complete(null, _userData); };
					}
					catch (System.Exception e)
					{
						request.Result = TranslateException(e);
						request.OnResult = delegate() { request.Error(request.Result, e.Message, _userData); };
					}
				})).ConfigureAwait(false);
			};
			
			request.FileOperation = delegate() { return del(); };
			
			FileQueue.QueueRequest(request);
			
			return request;
		}
		
		/// <summary>
		/// Deletes _srcdir and everything under it; an absent directory is skipped and still
		/// completes with OK.
		/// </summary>
		public IFileRequest DeleteDirectory(
				string _srcdir,
				FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror,
				int _priority,
				object _userData)
		{
			FileRequest request = new FileRequest(_priority);
			
			request.done(_oncomplete, _onerror);
			
			FileOperation del = async delegate ()
			{
				await Task.Run(new System.Action(() => {
					try
					{
						if (Directory.Exists(_srcdir))
						{
							Directory.Delete(_srcdir, true);
						}
						
						request.Result = FileError.OK;
						request.OnResult = delegate() { request.Complete(null, _userData); };
					}
					catch (System.Exception e)
					{
						request.Result = TranslateException(e);
						request.OnResult = delegate() { request.Error(request.Result, e.Message, _userData); };
					}
				})).ConfigureAwait(false);
			};
			
			request.FileOperation = delegate() { return del(); };
			
			FileQueue.QueueRequest(request);
			
			return request;
		}

		/// <summary>
		/// Changes the process-wide current directory, which affects every relative path used
		/// afterwards by any request. Failures of any kind are logged and reported as
		/// DirectoryNotFound through Complete with a null value, not Error, so the caller has to
		/// check request.Result.
		/// </summary>
		public IFileRequest SetWorkingDirectory(
				string _path,
				FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror)
		{
			FileRequest request = new FileRequest(FileSystem.PRIORITY_HIGH);
			
			request.done(_oncomplete, _onerror);

			FileOperation del = async delegate ()
			{
				await Task.Run(new System.Action(() => {
					try
					{
						Directory.SetCurrentDirectory(_path);

						request.Result = FileError.OK;
						request.OnResult = delegate() { request.Complete(null, null); };
					}
					catch (System.Exception ex)
					{
						Log.WriteLine(eLog.Developer, ex.ToString());

						request.Result = FileError.DirectoryNotFound;
						request.OnResult = delegate() { request.Complete(null, null); };
					}
				})).ConfigureAwait(false);
			};

			request.FileOperation = delegate() { return del(); };

			FileQueue.QueueRequest(request);

			return request;
		}
	
		/// <summary>
		/// The FileInfo is created on the pool thread, but Exists and Length are first read inside
		/// OnResult, so the file is examined when the result is delivered. A missing file calls
		/// Error with FileNotFound while Result stays OK; otherwise the completion value is the
		/// length in bytes as a long.
		/// </summary>
		public IFileRequest GetFileSize(string _path, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror, int _priority, object _userData)
		{
			FileRequest request = new FileRequest(_priority);
			
			request.done(_oncomplete, _onerror);
			
			FileOperation del = async delegate ()
			{
				await Task.Run(new System.Action(() => {
					try
					{
						FileInfo info = new FileInfo(_path);
						
						request.Result = FileError.OK;
						request.OnResult = delegate() {
							if (!info.Exists)
							{
								request.Error(FileError.FileNotFound, "fileNotFound", _userData);
							}
							else
							{
								request.Complete(info.Length, _userData);
							}
						};
						
					}
					catch (System.Exception e)
					{
						request.Result = TranslateException(e);
						request.OnResult = delegate() { request.Error(request.Result, e.Message, _userData); };
					}
				})).ConfigureAwait(false);
			};
			
			request.FileOperation = delegate() { return del(); };
			
			FileQueue.QueueRequest(request);
			
			return request;
		}
	
		/// <summary>
		/// Same timing as GetFileSize, but completes with the FileInfo object itself, whose cached
		/// state was filled in by the Exists check at delivery.
		/// </summary>
		public IFileRequest GetFileInfo(string _path, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror, int _priority, object _userData)
		{
			FileRequest request = new FileRequest(_priority);
			
			request.done(_oncomplete, _onerror);
			
			FileOperation del = async delegate ()
			{
				await Task.Run(new System.Action(() => {
					try
					{
						FileInfo info = new FileInfo(_path);
						
						request.Result = FileError.OK;
						request.OnResult = delegate() {
							if (!info.Exists)
							{
								request.Error(FileError.FileNotFound, "fileNotFound", _userData);
							}
							else
							{
								request.Complete(info, _userData);
							}
						};
						
					}
					catch (System.Exception e)
					{
						request.Result = TranslateException(e);
						request.OnResult = delegate() { request.Error(request.Result, e.Message, _userData); };
					}
				})).ConfigureAwait(false);
			};
			
			request.FileOperation = delegate() { return del(); };
			
			FileQueue.QueueRequest(request);
			
			return request;
		}
	
		/// <summary>
		/// Directories are reported as exactly FileAttributes.Directory, without their other flags;
		/// files get File.GetAttributes, and a path that is neither goes to Error with
		/// FileNotFound.
		/// </summary>
		public IFileRequest GetFileAttributes(string _path, FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror, int _priority, object _userData)
		{
			FileRequest request = new FileRequest(_priority);
			
			request.done(_oncomplete, _onerror);
			
			FileOperation del = async delegate ()
			{
				await Task.Run(new System.Action(() => {
					try
					{
						// we need to do this because some files may be combinations of these bits and thus return incorrectly
						if (Directory.Exists(_path))
						{
							FileAttributes attr = FileAttributes.Directory;

							request.Result = FileError.OK;
							request.OnResult = delegate()
							{
								request.Complete(attr, _userData);
							};
						}
						else if (File.Exists(_path))
						{
							FileAttributes attr = File.GetAttributes(_path);

							request.Result = FileError.OK;
							request.OnResult = delegate()
							{
								request.Complete(attr, _userData);
							};
						}
						else
						{
							request.OnResult = delegate()
							{
								request.Error(FileError.FileNotFound, "file not found", _userData);
							};
						}
						
					}
					catch (System.Exception e)
					{
						request.Result = TranslateException(e);
						request.OnResult = delegate() { request.Error(request.Result, e.Message, _userData); };
					}
				})).ConfigureAwait(false);
			};
			
			request.FileOperation = delegate() { return del(); };
			
			FileQueue.QueueRequest(request);
			
			return request;
		}
	}
}
