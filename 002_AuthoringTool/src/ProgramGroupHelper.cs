/*
 * Resolves a group's program ids lazily through the project's program manager; a null group yields
 * null rather than an empty sequence.
 */
namespace AuthoringTool
{
	using System.Collections.Generic;
	using System.Linq;

	public static class ProgramGroupHelper
	{
		public static IEnumerable<Program> GetPrograms(this ProgramGroup group)
		{
			ProgramManager programManager = ProjectManager.Instance.ProgramManager;
			return group?.GroupList.Select(id => programManager.GetProgram(id));
		}
	}
}
