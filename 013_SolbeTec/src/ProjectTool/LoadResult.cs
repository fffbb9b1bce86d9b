/*
 * Holds the outcome of loading a project: a case, a message, the loaded project on success and, on
 * failure, an optional list of missing prefabs. Instances come only from the three static
 * factories, and each factory fixes the case and the default message.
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

		public List<string>? MissingPrefabs;

		/// <summary>
		/// The constructor is private, so Project is null only for failed results built by Failed.
		/// </summary>
		private LoadResult(string message, IProject? project, ResultCase resultCase, List<string>? missingPrefabs = null)
		{
			Case = resultCase;
			Message = message;
			Project = project;
			MissingPrefabs = missingPrefabs;
		}

		public static LoadResult VersionedUpOrDowngraded(IProject project)
		{
			return new LoadResult("Versioned project successfully changed to target resource versions", project, ResultCase.VersionedWhereVersionWasChangedInPlace);
		}

		public static LoadResult ConvertedAndReloaded(IProject project)
		{
			return new LoadResult("Converted and re-loaded successfully", project, ResultCase.ConvertedAndReloadedOk);
		}

		public static LoadResult Failed(string message, List<string>? missingPrefabs = null)
		{
			return new LoadResult(message, null, ResultCase.Failed, missingPrefabs);
		}

		/// <summary>
		/// Both non-failed cases count as success, including an in-place version change.
		/// </summary>
		public bool Success => Case != ResultCase.Failed;
	}
}
