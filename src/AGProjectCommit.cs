using System;

namespace DORLERO
{
	/// <summary>
	/// A commit of the project file in the backup Git repository (see AGP.GenCheck.cs)
	/// </summary>
	public class AGProjectCommit
	{
		public string CommitId { get; set; } = string.Empty;

		public string Author { get; set; } = string.Empty;

		public string Message { get; set; } = string.Empty;

		// Author date from LibGit2Sharp
		internal DateTimeOffset _CommitDate;

		public DateTime CommitDate { get { return _CommitDate.LocalDateTime; } }
	}
}
