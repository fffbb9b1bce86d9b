/*
 * Holds the outcome of a project load: a case, a message and, on success, the loaded project. The
 * constructor is private, so results come only from the three factories, and each factory pairs
 * its case with a fixed or caller-given message.
 */
namespace ProjectTool
{
  public class LoadResult
  {
    public enum ResultCase
    {
      ConvertedAndReloadedOk,
      Failed,
      VersionedWhereVersionWasChangedInPlace
    }
    
    public readonly ResultCase Case;
    public string Message;
    public readonly IProject Project;

    LoadResult(string message, IProject project, ResultCase resultCase)
    {
      Case = resultCase;
      Message = message;
      Project = project;
    }

    public static LoadResult VersionedUpOrDowngraded(IProject project)
    {
      return new LoadResult("Versioned project successfully changed to target resource versions", project, ResultCase.VersionedWhereVersionWasChangedInPlace);
    }
    
    public static LoadResult ConvertedAndReloaded(IProject project)
    {
      return new LoadResult("Converted and re-loaded successfully", project, ResultCase.ConvertedAndReloadedOk);
    }

    public static LoadResult Failed(string message)
    {
      return new LoadResult(message, null, ResultCase.Failed);
    }

    /// <summary>
    /// Both non-failure cases count as success, and only Failed results carry a null Project.
    /// </summary>
    public bool Success => Case != ResultCase.Failed;
  }
}
