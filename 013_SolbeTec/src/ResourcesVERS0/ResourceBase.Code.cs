namespace SolbeTec.Resources
{
    public abstract partial class ResourceBase
    {
        /// <summary>The full path of the resource's own folder (where its .yy and code files are).</summary>
        public string pathToResourceFolder => FileIO.PathCombine(project?.pathToProjectFolder ?? string.Empty, GetDirectory());

        /// <summary>
        /// The code file (name in the resource's folder) the resource's code was in before the code editor changed its
        /// language (its extension).
        /// </summary>
        public string scriptSource { get; set; }
    }
}
