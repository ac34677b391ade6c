/*
 * A fixed program for an HDMI input, marked by Id -255 so that validation skips it; its default
 * play time is read from a setting in seconds.
 */
namespace AuthoringTool
{
	using System;
	using Properties;

	public class PassThrough : Program
	{
		public static readonly string PlaylistName = "HDMI-IN";
		public static readonly long PassThroughID = -255;

		public TimeSpan DefaultPlayTime => new TimeSpan(0, 0, AuthoringTool.Properties.Settings.Default.PassThroughDefaultTime);

		public PassThrough() : base()
		{
			this.Id = PassThroughID;
			this.Name = Resources.PassThroughProgram;
		}
	}
}
