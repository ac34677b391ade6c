using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;

namespace AuthoringTool
{
    public static class SelectorSettingHelper
    {
        /// <summary>
        /// An empty setting returns NoProgram with its own name. Otherwise the first non-OK program
        /// result is returned, with targetName set by that check.
        /// </summary>
        public static ValidCheckResult IsValidSelectorSetting(this SelectorSetting setting, out string targetName)
        {
            targetName = null;

            if (setting.ProgramKeyPairs.Count <= 0)
            {
                targetName = setting.Name;
                return ValidCheckResult.NoProgram;
            }

            var ProgramManager = ProjectManager.GetProgramManager();

            Dictionary<Int64, ValidCheckResult> validSchedule = new Dictionary<long, ValidCheckResult>();

            // Distinct checks a program bound to several keys only once. validSchedule is shared
            // across all the programs.
            foreach (var program in setting.ProgramKeyPairs.Select(pair => pair.ProgramId).Distinct().Select(id => ProgramManager.GetProgram(id)))
            {
                ValidCheckResult ret = program.IsValidProgram(validSchedule, out targetName);
                if (ret != ValidCheckResult.OK)
                {
                    return ret;
                }
            }
            return ValidCheckResult.OK;
        }

    }
}
