/*
 * Checks a plugin's assembly file and loads it into a given load context. TryLoadGmAssembly
 * resolves the full path and reuses an assembly already loaded from it. Otherwise it validates the
 * PE and CLR headers of the file's bytes, compares the SHA-256 checksum, loads the file and stores
 * the assembly on the GmAssembly. Each step yields a Result, so the first failure ends the chain
 * with its error.
 */
using CorePlugins.ErrorHandling;
using CorePlugins.ErrorHandling.Errors;
using System.Reflection;
using System.Runtime.Loader;
using System.Security.Cryptography;

namespace CorePlugins.Loading
{
    public class AssemblyLoading
    {
        internal static Result<Ok> TryLoadGmAssembly(GmAssembly gmAssembly, AssemblyLoadContext loadContext)
        {
            string path;
            // GetFullPath throws on a malformed path, which is reported the same way as a missing
            // file.
            try { path = Path.GetFullPath(gmAssembly.Path); }
            catch (Exception) { return new AssemblyNotFoundError(gmAssembly); }

            if (!File.Exists(path))
            {
                return new AssemblyNotFoundError(gmAssembly);
            }

            // An assembly already loaded from this exact path is reused; header and checksum
            // checks are skipped for it.
            if (IsAssemblyAlreadyLoaded(path, out var assembly))
            {
                gmAssembly.Assembly = assembly;
                return new Ok();
            }

            var assemblyData = File.ReadAllBytes(path);

            return IsAssemblyDataValid(assemblyData, gmAssembly)
                .OnSuccess(_ => VerifyChecksum(path, gmAssembly.Checksum) ?
                    LoadAssemblyIntoContext(path, gmAssembly, loadContext) :
                    new AssemblyInvalidChecksumError(gmAssembly))
                .OnSuccess<Ok>(assembly =>
                {
                    gmAssembly.Assembly = assembly;
                    return new Ok();
                });
        }

        private static bool IsAssemblyAlreadyLoaded(string assemblyPath, out Assembly? loadedAssembly)
        {
            loadedAssembly = null;

            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                // Dynamic assemblies have no file location, so they are skipped; the paths must
                // match as exact strings.
                if (!assembly.IsDynamic && assembly.Location == assemblyPath)
                {
                    loadedAssembly = assembly;
                    return true;
                }
            }

            return false;
        }

        private static Result<Ok> IsAssemblyDataValid(byte[] assemblyData, GmAssembly assembly)
        {
            // 0x40 is the size of the DOS header; its field at 0x3C holds the offset of the PE
            // header.
            if (assemblyData.Length < 0x40)
            {
                return new AssemblyPortableExecutableFormatError(assembly);
            }

            var peHeaderOffset = BitConverter.ToInt32(assemblyData, 0x3C); // Offset to PE header
            if (peHeaderOffset < 0 || peHeaderOffset > assemblyData.Length - 4)
            {
                return new AssemblyPortableExecutableFormatError(assembly);
            }

            var ntSignature = BitConverter.ToInt32(assemblyData, peHeaderOffset); // NT Signature ("PE\0\0")

            if (ntSignature != 0x00004550) // PE header signature
            {
                return new AssemblyPortableExecutableFormatError(assembly);
            }

            var machineOffset = peHeaderOffset + 4; // Skip "PE\0\0"
            // The signature is followed by the 20-byte COFF header, so the optional header starts
            // 24 bytes past the PE offset.
            var optionalHeaderOffset = machineOffset + 20;

            if (optionalHeaderOffset > assemblyData.Length - 2)
            {
                return new AssemblyPortableExecutableFormatError(assembly);
            }

            var size = BitConverter.ToInt16(assemblyData, machineOffset + 16);
            // Magic 0x10B marks PE32; any other value is treated as PE32+, whose data directories
            // start 0x70 rather than 0x60 into the optional header.
            var is32Bit = BitConverter.ToInt16(assemblyData, optionalHeaderOffset) == 0x10B;

            var dataDictionaryOffset = optionalHeaderOffset + (is32Bit ? 0x60 : 0x70);
            // 0x78 bytes hold fifteen 8-byte directory entries, which reaches the CLR runtime
            // header entry.
            if (dataDictionaryOffset > assemblyData.Length - 0x78)
            {
                return new AssemblyPortableExecutableFormatError(assembly);
            }
            // The fifteenth entry, at 0x70, holds the CLR header's RVA and size read as one value;
            // zero means the file has no CLR header and so no managed code.
            var clrHeaderOffset = BitConverter.ToInt64(assemblyData, dataDictionaryOffset + 0x70);

            if (clrHeaderOffset == 0)
            {
                return new ClrHeaderFormatFormatError(assembly);
            }

            return new Ok();
        }

        private static Result<Assembly> LoadAssemblyIntoContext(string assemblyPath, GmAssembly gmAssembly, AssemblyLoadContext loadContext)
        {
            var absolutePath = Path.GetFullPath(assemblyPath);
            if (loadContext is null)
            {
                ErrorQueue.Enqueue(new NullAssemblyLoadContextError(gmAssembly));
                return null;
            }
            return loadContext.LoadFromAssemblyPath(absolutePath);
        }

        private static bool VerifyChecksum(string _assemblyPath, string _checksum)
        {
            var hash = "";
            // A blank expected checksum turns the check off, and the file is accepted without
            // hashing.
            if (string.IsNullOrWhiteSpace(_checksum)) { return true; }
            using (var sha256 = SHA256.Create())
            {
                using (var stream = File.OpenRead(_assemblyPath))
                {
                    hash = Convert.ToBase64String(sha256.ComputeHash(stream));
                }
            }

            // The expected value must be the Base64 form of the SHA-256 digest, compared
            // case-sensitively.
            return hash == _checksum;
        }
    }
}
