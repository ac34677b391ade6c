/*
 * Extension methods that size a program by resolution and direction, total up play time, list
 * source ids, and check that every source file a program uses is present and valid. Validation
 * walks each distinct source file in the visual and audio layers. It records one result per source
 * id in an optional shared dictionary and stops at the first failure.
 */
namespace AuthoringTool
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Properties;

	public static class ProgramHelper
	{
		public static double GetWidth(this Program program)
		{
			var res = Define.ResolutionList[program.Resolution];
			if (program.Direction == LayoutDirection.Horizontal)
			{
				return res.Size.Width;
			}
			else
			{
				return res.Size.Height;
			}
		}

		public static double GetHeight(this Program program)
		{
			var res = Define.ResolutionList[program.Resolution];
			if (program.Direction == LayoutDirection.Horizontal)
			{
				return res.Size.Height;
			}
			else
			{
				return res.Size.Width;
			}
		}

		/// <summary>
		/// Programs play back to back, so each one's MaxPlayTime is summed; an empty list gives
		/// zero.
		/// </summary>
		public static TimeSpan GetTotalTimeSpan(this IEnumerable<Program> programList)
		{
			var total = new TimeSpan();
			foreach (var program in programList)
			{
				total += program.MaxPlayTime;
			}
			return total;
		}

		public static IEnumerable<long> GetAllSourceIds(this Program program)
		{
			// Ids are not deduplicated, so a source used twice appears twice.
			var layerList = program.GetLayerManager().GetAllLayers().SelectMany(layer => layer.GetContentFileManager().GetAllContentFiles().Select(content => content.SourceFileID));
			var audioList = program.AudioLayer.GetContentFileManager().GetAllContentFiles().Select(content => content.SourceFileID);
			return layerList.Concat(audioList);
		}

		public static ValidCheckResult IsValidProgram(this Program program, Dictionary<long, ValidCheckResult> checkedSourceList, out string targetName)
		{
			targetName = program.Name;

			if (program.Id == PassThrough.PassThroughID)
				return ValidCheckResult.OK;

			// A program with no play time in any layer fails before any file is touched.
			if ((int)program.MaxPlayTime.TotalSeconds <= 0)
				return ValidCheckResult.NoContent;

			var sourceManager = ProjectManager.GetSourceFileManager();
			var layerManager = program.GetLayerManager();
			var targetLayers = layerManager.GetAllLayers().Concat(new List<Layer>() { layerManager.GetAudioLayer() });
			var sourceFiles = targetLayers.SelectMany(layer => layer.GetContentFileManager().GetAllContentFiles()).Select(content => sourceManager.GetSourceFile(content.SourceFileID)).Distinct();
			foreach (var source in sourceFiles)
			{
				// Results from earlier calls that share the same dictionary are reused: a recorded
				// failure is returned at once, and a recorded OK skips the file checks.
				if (checkedSourceList?.ContainsKey(source.Id) == true)
				{
					if (checkedSourceList[source.Id] != ValidCheckResult.OK)
						return checkedSourceList[source.Id];
					continue;
				}

				if (!FileChecker.SourceFileExistsCheck(source))
				{
					source.Status = SourceFileStatus.NotFound;
					targetName = source.Name;
					checkedSourceList?.Add(source.Id, ValidCheckResult.NotExistSource);
					return ValidCheckResult.NotExistSource;
				}

				if (!ContentHelper.ValidateCodingType(source.FilePath, source.ContentType))
				{
					source.Status = SourceFileStatus.InvalidFile;
					targetName = source.Name;
					checkedSourceList?.Add(source.Id, ValidCheckResult.InvalidSource);
					return ValidCheckResult.InvalidSource;
				}

				// This call sets targetName itself through its out parameter.
				if (!ContentHelper.CheckWebContentSubItems(source.RootDir, out targetName))
				{
					source.Status = SourceFileStatus.InvalidFile;
					checkedSourceList?.Add(source.Id, ValidCheckResult.InvalidHtmlSubItem);
					return ValidCheckResult.InvalidHtmlSubItem;
				}

				// Only videos and pictures have their size refreshed, and a failed refresh marks
				// the file invalid.
				if (source.ContentType == ContentType.Video || source.ContentType == ContentType.Picture)
				{
					if (!ContentHelper.UpdateContentSize(source))
					{
						source.Status = SourceFileStatus.InvalidFile;
						targetName = source.Name;
						checkedSourceList?.Add(source.Id, ValidCheckResult.InvalidSource);
						return ValidCheckResult.InvalidSource;
					}
				}

				// A source that passes every check has any earlier failure status cleared.
				if (source.Status != SourceFileStatus.None)
				{
					source.Status = SourceFileStatus.None;
				}

				checkedSourceList?.Add(source.Id, ValidCheckResult.OK);
			}

			// On success no target is named.
			targetName = null;
			return ValidCheckResult.OK;
		}

		public static ValidCheckResult IsValidProgram(this Program program, out string targetName)
		{
			// Without a dictionary every check runs and no results are recorded.
			return program.IsValidProgram(null, out targetName);
		}
	}
}
