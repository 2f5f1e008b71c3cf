/*
 * Opens the application's help file with Windows Forms Help, either at its default page or at a
 * numbered topic. The path is the executing assembly's directory, then a Help subfolder, then a
 * file name built from a fixed prefix. Failures are not passed to callers: a missing file becomes
 * an exception that is logged, and the topic entry point also swallows any other exception.
 */
using Microsoft.Win32;
using System;
using System.Windows.Forms;
using Nokia.NokiaPhotos.ClassLibrary;
using System.IO;
using System.Reflection;

namespace Nokia.NokiaPhotos.Utilities
{
    /// <summary>
    /// WinHelp Utils class
    /// </summary>
    public abstract class WinHelp
    {
        #region Constants

        private const string HELP_FOLDER = "Help";
        private const string HELP_FILE_PREFIX = "Nokiaphotos_";
        #endregion

        #region Properties
        public static string HelpFilename
        {
            get
            {
                string helpfile = System.IO.Path.Combine(HELP_FOLDER, WinHelpUtils.BuildHelpFileName(HELP_FILE_PREFIX));
                return helpfile;
            }
        }

        #endregion

        #region Public Methods

        public static void ShowNokiaPhotosHelp(NPHelpTopicIDs ntopicId)
        {
            try
            {
                string appDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string helpfile = Path.Combine(appDirectory, HelpFilename);
                ShowHelpTopic(helpfile, (int)(ntopicId));
            }
            catch (Exception){ }
        }

        public static void ShowHelp(string helpFileFullPath)
        {
            ShowHelpTopic(helpFileFullPath, 0);
        }
        public static void ShowHelpTopic(string helpFileFullPath, int topicId)
        {
            try
            {
                if (File.Exists(helpFileFullPath))
                {
                    // A topic id of 0 opens the file without navigation; any other id is passed as
                    // a TopicId string.
                    if (topicId == 0)
                    {
                        Help.ShowHelp(null, helpFileFullPath);
                    }
                    else
                    {
                        Help.ShowHelp(null, helpFileFullPath, HelpNavigator.TopicId, topicId.ToString());
                    }
                }
                else
                {
                    // Thrown only to be caught below and logged, so callers never see a
                    // missing-file error.
                    throw new FileNotFoundException("Error while opening help file", helpFileFullPath);
                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
            }
        }
        #endregion

    }
}
