namespace MelbeNo;

public static class UnixPath
{
    /// <summary>
    /// Rejects Unix absolute paths and Windows paths on drives C or D only, then converts
    /// backslashes to forward slashes.
    /// </summary>
    public static string FromRelativePath(string relativePath)
    {
        // This mechanism prevents a common bug where the absolute path of a file is inadvertently passed around where
        // a relative path (relative to some base, such as the root of a test fixture) was supposed to be used.
        if (relativePath.StartsWith("/"))
        {
            throw new Exception(
                "Programming error in test framework: Linux full-path detected where path relative to a test folder was expected");
        }

        if (relativePath.StartsWith("C:\\") || relativePath.StartsWith("D:\\"))
        {
            throw new Exception(
                "Programming error in test framework: Windows full-path detected where path relative to a test folder was expected");
        }

        return relativePath.Replace("\\", "/");
    }
}
