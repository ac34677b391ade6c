/*
 * Holds the source file an error refers to, fixed at construction.
 */
namespace AuthoringTool
{
	public class ErrorContents
	{
		public SourceFile SourceFile { get; private set; }

		public ErrorContents(SourceFile sf)
		{
			SourceFile = sf;
		}
	}
}
