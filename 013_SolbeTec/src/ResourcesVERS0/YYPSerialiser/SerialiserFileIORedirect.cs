using System.IO;

namespace SolbeTec.Resources.YYPSerialiser
{
    /// <summary>
    /// The file store the serialiser and the prefab customisation read and write through: paths in, bytes out.
    /// Derive from it to give a job another store (an in-memory one under test). Folders are implied by the files
    /// written into them, so creating one does nothing unless the store has real folders.
    /// </summary>
    public abstract class SerialiserFileIORedirect
    {
        public abstract byte[] ReadDataFile(string path);
        public abstract bool WriteDataFile(string path, byte[] fileImage);
        public abstract bool CheckFileExists(string path);
        public abstract bool CheckFolderExists(string path);
        public abstract string PathCombine(params string[] paths);
        public abstract string GetFileName(string path);

        public virtual bool CreateFolder(string path) => true;
    }

    /// <summary>The disk, through FileIO's functions.</summary>
    public class FileIOSerialiserFileIO : SerialiserFileIORedirect
    {
        public override byte[] ReadDataFile(string path) => FileIO.ReadDataFile(path);

        public override bool WriteDataFile(string path, byte[] fileImage)
        {
            string folder = FileIO.FolderName(path);
            if (!string.IsNullOrEmpty(folder) && !FileIO.CheckFolderExists(folder))
                FileIO.CreateFolder(folder);
            return FileIO.WriteDataFile(path, fileImage);
        }

        public override bool CheckFileExists(string path) => FileIO.CheckFileExists(path);
        public override bool CheckFolderExists(string path) => FileIO.CheckFolderExists(path);
        public override string PathCombine(params string[] paths) => FileIO.PathCombine(paths);
        public override string GetFileName(string path) => FileIO.GetFileName(path);
        public override bool CreateFolder(string path) => FileIO.CheckFolderExists(path) || FileIO.CreateFolder(path);
    }
}
