/*
 * Reads a packaged extension from a stream: a version, name and folder, then a counted list of
 * includes, each of which reads its own functions and constants in turn. What follows the includes
 * depends on the version: 800 and above stores one file name per include, while older data carries
 * a decrypted block of compressed file bodies. Every constructor here reads its fields in a fixed
 * order from the shared stream, so each must be called at exactly the position its record starts.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ProjectTool.Legacy
{
    public class GMExtension : GMResource
    {
        #region Properties

        public string Folder { get; private set; }

        public IList<GMExtensionInclude> Includes { get; private set; }

        public IList<byte[]> ExtensionDLL { get; private set; }

        public IList<string> ExtensionDLLNames { get; private set; }

        #endregion

        #region Methods

        public GMExtension(GMAssets _a, Stream _s) {
            // At 800 or higher ExtensionDLLNames is filled and ExtensionDLL stays null; below 800
            // the reverse holds, and ExtensionDLL also stays null when the stored block is null.
            int ver = StreamHelper.ReadInteger(_s);
            Name = StreamHelper.ReadString(_s);
            Folder = StreamHelper.ReadString(_s);
            Includes = new List<GMExtensionInclude>();
            int n = StreamHelper.ReadInteger(_s);
            for (int i = 0; i < n; i++) {
                Includes.Add(new GMExtensionInclude(_s));
            }
            if (ver >= 800) {
                ExtensionDLLNames = new List<string>();
                // Reuses n, the include count, so exactly one name is read per include.
                for (int i = 0; i < n; i++) {
                    ExtensionDLLNames.Add(StreamHelper.ReadString(_s));
                }
            }
            else {
                byte[] data = StreamHelper.ReadStream(_s);
                if (data != null) {
                    // The MemoryStream reads from the data array itself, so once the leading
                    // integer is taken as the Decrypt argument, any change Decrypt makes to data
                    // from ms.Position + 1 onward is seen by the reads below.
                    MemoryStream ms = new MemoryStream(data);
                    GMAssets.Decrypt(StreamHelper.ReadInteger(ms), data, ms.Position + 1);
                    ExtensionDLL = new List<byte[]>();
                    for (int i = 0; i < Includes.Count; i++) {
                        // Bodies are read in include order, one for each include whose Kind is not
                        // 3.
                        if (Includes[i].Kind != 3) {
                            ExtensionDLL.Add(StreamHelper.ReadCompressedStream(ms));
                        }
                    }
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Reads one function record of an include; GMExtensionInclude calls this at the matching
    /// stream position.
    /// </summary>
    public class GMExtensionFunction : GMResource
    {
        public enum eReturnType
        {
            eString = 1,
            eReal = 2
        }
        #region Fields

        static int IdCount = 0;

        #endregion

        #region Properties

        public string ExtName { get; private set; }

        public int Kind { get; private set; }

        public int Id { get; private set; }

        public IList<int> Args { get; private set; }

        public int ArgCount { get; private set; }

        public int ReturnType { get; private set; }

        public string Help { get; private set; }

        public int Index { get; set; }
        #endregion

        #region Methods

        public GMExtensionFunction(Stream _s) {
            StreamHelper.ReadInteger(_s);
            Name = StreamHelper.ReadString(_s);
            ExtName = StreamHelper.ReadString(_s);
            Kind = StreamHelper.ReadInteger(_s);
            Id = StreamHelper.ReadInteger(_s);
            Args = new List<int>();
            int argCount = StreamHelper.ReadInteger(_s);
            // Always reads 17 argument slots, i from 0 to 16, whatever argCount is, so each record
            // has a fixed size; only the first argCount are kept, e.g. argCount 2 keeps slots 0
            // and 1 and skips the other 15.
            for (int i = 0; i <= 16; i++) {
                int v = StreamHelper.ReadInteger(_s);
                if (i < argCount) {
                    Args.Add(v);
                }
            }
            ReturnType = StreamHelper.ReadInteger(_s);
        }

        #endregion
    }

    /// <summary>
    /// One file within an extension, read as name, kind, init and final names, then counted
    /// functions and counted constants, in that order.
    /// </summary>
    public class GMExtensionInclude : GMResource
    {
        #region Properties

        public string Filename { get; set; }
        public string NewFilename { get; set; }

        public int Kind { get; private set; }

        public string Init { get; private set; }

        public string Final { get; private set; }

        public bool Uncompress { get; private set; }

        public IList<GMExtensionFunction> Functions { get; private set; }

        public IList<GMExtensionConstant> Constants { get; private set; }

        public Dictionary<string, long> ConfigOptions { get; private set; }

        public IList<KeyValuePair<string, long>> ProxyFiles { get; private set; }
        public int Index { get; set; }
        public bool Used { get; set; }

        #endregion

        #region Methods

        public GMExtensionInclude(Stream _s) {
            StreamHelper.ReadInteger(_s);
            Filename = StreamHelper.ReadString(_s);
            Kind = StreamHelper.ReadInteger(_s);
            Init = StreamHelper.ReadString(_s);
            Final = StreamHelper.ReadString(_s);
            Functions = new List<GMExtensionFunction>();
            int funcNb = StreamHelper.ReadInteger(_s);
            {
                for (int i = 0; i < funcNb; i++) {
                    Functions.Add(new GMExtensionFunction(_s));
                }
            }
            Constants = new List<GMExtensionConstant>();
            int constNb = StreamHelper.ReadInteger(_s);
            {
                for (int i = 0; i < constNb; i++) {
                    Constants.Add(new GMExtensionConstant(_s));
                }
            }
            // The Kind read from the stream is replaced by a code chosen from the file extension,
            // compared in lower case: "Lib.DLL" gives 1, a .gml file gives 2, and anything else,
            // including a name with no extension, gives 4.
            string ext = Path.GetExtension(Filename).ToLower();
            switch (ext) {
                case ".gml":
                    Kind = 2;
                    break;
                case ".dll":
                case ".so":
                case ".dylib":
                case ".sprx":
                case ".prx":
                case ".suprx":
                case ".ssprx":
                    Kind = 1;
                    break;
                default:
                    Kind = 4;
                    break;
            }
        }
        #endregion
    }
}
