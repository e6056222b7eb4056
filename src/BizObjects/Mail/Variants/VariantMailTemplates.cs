/*
 * Provides the fixed set of mail template codekeys whose variant placeholders need individual
 * processing after variant rendering. The list is built on the first read of TemplateCodekeyList,
 * and the same instance is returned on every later read.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.Variants
{
    [ComVisible(true)]
    public class VariantMailTemplates
    {
        /// <summary>
        /// Cached list of codekeys for templates which contain variant placeholders which have to be processed individually after variant rendering.
        /// </summary>
        private static List<string> _templateCodekeyList;

        /// <summary>
        /// Returns one shared, mutable list, so adding or removing entries through it affects every
        /// later caller. List.Contains compares strings ordinally and case-sensitively, so a
        /// codekey has to match exactly.
        /// </summary>
        public static List<string> TemplateCodekeyList
        {
            get
            {
                if (_templateCodekeyList == null)
                {
                    // The ModuleItemStatusOverride keys cover the first, override and final alerts
                    // for themes, modules, documents, tests, training titles and videos, plus the
                    // begin notification.
                    _templateCodekeyList = new List<string>()
                    {
                        "AdminTool.Inhalt.Trainings.UserList.INVITE",
                        "Jobs.EducationTime.QualificationNotification",
                        "ModuleItemStatusOverride.FinalAlert.Theme",
                        "ModuleItemStatusOverride.OverrideAlert.Theme",
                        "ModuleItemStatusOverride.FirstAlert.Theme",
                        "ModuleItemStatusOverride.BeginNotification",
                        "ModuleItemStatusOverride.FinalAlert.Module",
                        "ModuleItemStatusOverride.OverrideAlert.Module",
                        "ModuleItemStatusOverride.FirstAlert.Module",
                        "ModuleItemStatusOverride.FinalAlert.Document",
                        "ModuleItemStatusOverride.OverrideAlert.Document",
                        "ModuleItemStatusOverride.FirstAlert.Document",
                        "ModuleItemStatusOverride.FinalAlert.Test",
                        "ModuleItemStatusOverride.OverrideAlert.Test",
                        "ModuleItemStatusOverride.FirstAlert.Test",
                        "ModuleItemStatusOverride.FinalAlert.TrainingTitle",
                        "ModuleItemStatusOverride.OverrideAlert.TrainingTitle",
                        "ModuleItemStatusOverride.FirstAlert.TrainingTitle",
                        "ModuleItemStatusOverride.FinalAlert.Video",
                        "ModuleItemStatusOverride.OverrideAlert.Video",
                        "ModuleItemStatusOverride.FirstAlert.Video",
                        "AdminTool.Re-Zertifizierung.ResponsiblePerson.Information"
                    };
                }

                return _templateCodekeyList;
            }
        } 
    }
}
