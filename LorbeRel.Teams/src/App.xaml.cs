/*
 * Starts the WPF application. The constructor first checks the runtime's file version. Then, only
 * when AppSingleInstance.EnsureSingleInstance returns true, it enables ShareData, starts JIT
 * profile recording, reads optional stage settings and loads the XAML components. Any exception
 * during that startup is logged to a file under the roaming application data folder, passed to
 * ShareData.SendUnhandled and shown to the user before the process exits with -1. A
 * BadImageFormatException, whether thrown directly or one level down as an inner exception, is
 * first rewrapped with the failing assembly's resolved path, size and MD5 hash.
 */
using System;
using System.Linq;
using System.Windows;
using LorbeRel.Teams.Boot;
using LorbeRel.Teams.ShareData;
using LorbeRel.Teams.Resources;

namespace LorbeRel.Teams
{
    public partial class App : Application
    {
        private const string BringToFrontEventName = "LorbeRel.Teams.com : adebe0da-e8e8-4237-99dc-bf0f393da385";
        /// <summary>
        /// Caption for every message box this class shows.
        /// </summary>
        private const string ErrorCaption = "LorbeRel Teams";

        public App()
        {
            // On an unsupported runtime, IsSupportedNetFrameworkVersion has already shown a
            // message and called Shutdown, so the constructor stops here without loading
            // components.
            if (!IsSupportedNetFrameworkVersion())
            {
                // will exit because of error above.
                return;
            }

            try
            {
                // When this returns false, nothing below runs and InitializeComponent is skipped.
                if (AppSingleInstance.EnsureSingleInstance(this, BringToFrontEventName))
                {
                    ShareData.ShareData.Enable();
                    // Profiling starts before ConfigureEnvironment and InitializeComponent so that
                    // the methods they JIT-compile are recorded too.
                    CreateProfileOptimization();
                    ConfigureEnvironment();

                    InitializeComponent();
                }
            }
            catch (Exception ex)
            {
                // check inner exception for error
                var badImageFormatEx = (ex as BadImageFormatException) ?? ex.InnerException as BadImageFormatException;
                // Only the outer exception and its direct inner exception are inspected; a more
                // deeply nested one is logged unwrapped.
                if (badImageFormatEx != null)
                    ex = WrapBadImageFormatException(badImageFormatEx);

                LogException(ex);
                ShareData.ShareData.SendUnhandled(ex);
                ShowErrorAndExit(ex);
            }
        }

        private void ConfigureEnvironment()
        {
            try
            {
                // stage.ini is optional and is looked up beside the executing assembly. Without
                // it, AppMode and IsTestApi keep their existing values.
                string stageFilePath = GetFullPath("stage.ini");
                if (!System.IO.File.Exists(stageFilePath))
                    return;

                var iniFile = new IniFile(stageFilePath);
                Boot.Modules.InfrastructureModule.AppMode = StageMapper.Map(iniFile.Read("stage", "modes"));
                // IsTestApi is true only for the value test in any casing, such as TEST.
                Boot.Modules.InfrastructureModule.IsTestApi = iniFile.Read("api", "modes").Equals("test", StringComparison.OrdinalIgnoreCase);
            }
            catch (System.IO.IOException ex)
            {
                // Only IO errors are absorbed here; any other exception reaches the constructor's
                // handler and ends the application.
                LogException(ex);
            }
        }

        private bool IsSupportedNetFrameworkVersion()
        {
            try
            {
                // The file version of the assembly that defines int is taken as the runtime
                // version. For example, 4.6 fails, 4.7 and 4.8 pass, and any 3.x fails.
                var netFrameworkVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(typeof(int).Assembly.Location);
                if ((netFrameworkVersion.FileMajorPart == 4 && netFrameworkVersion.FileMinorPart < 7) ||
                     netFrameworkVersion.FileMajorPart < 4)
                {
                    MessageBox.Show(LorbeRel.Teams.Resources.Texts.App_Required_NET_Framework_47_or_higher, ErrorCaption);
                    Shutdown(-1);
                    return false;
                }
            }
            catch (Exception ex)
            {
                // If the version cannot be read, startup continues as though the runtime were
                // supported.
                LogException(ex);
                // ignore
            }

            return true;
        }

        private void ShowErrorAndExit(Exception ex)
        {
            Shutdown(-1);
            MessageBox.Show(LorbeRel.Teams.Resources.Texts.FileCorruptedErrorTryReinstall + "\n" + ex.Message, ErrorCaption);
            // Ends the process once the user has dismissed the message box.
            System.Environment.Exit(-1);
        }

        /// <summary>
        /// ProfileOptimization.SetProfileRoot & ProfileOptimization.StartProfile are documented at
        /// https://docs.microsoft.com/en-us/dotnet/api/system.runtime.profileoptimization
        /// Requires .NET Framework 4.0 or higher
        /// </summary>
        private static void CreateProfileOptimization()
        {
            try
            {
                // Resolves to a ProfileOptimization folder inside the LorbeRelTeams application
                // data folder.
                var profileRoot = System.IO.Path.Combine(GetAppDataFullPath(), "ProfileOptimization\\");
                if (!System.IO.Directory.Exists(profileRoot))
                    System.IO.Directory.CreateDirectory(profileRoot);

                System.Runtime.ProfileOptimization.SetProfileRoot(profileRoot);
                // The profile file is written under the root set on the line before, so
                // SetProfileRoot must be called first. If either access error below occurs,
                // startup continues without profiling.
                System.Runtime.ProfileOptimization.StartProfile("LorbeRelTeams.profile");
            }
            catch (UnauthorizedAccessException)
            {
                // no access to create, ignore
            }
            catch (System.IO.IOException)
            {
                // error creating directory, ignore
            }
        }

        private static void LogException(Exception ex)
        {
            try
            {
                // Each entry starts with a local timestamp and the tag App. A failure while
                // writing is swallowed, so logging cannot itself abort startup.
                System.IO.File.AppendAllText(
                    System.IO.Path.Combine(GetAppDataFullPath(), "logInit"),
                     $"{DateTime.Now}|App|{ex}");
            }
            catch (Exception) // ignore
            {
            }
        }
        #region Bad Image Format Exception

        private static ApplicationException WrapBadImageFormatException(BadImageFormatException badImageFormatException)
        {
            var fileName = badImageFormatException.FileName?.Split(' ', ',').FirstOrDefault();
            var (size, checksum, fullName) = GetAdditionalFileInfo(fileName + ".dll");
            return new ApplicationException(
                $"BadImageFormatException FileName: '{fullName}'; Length: {size}; HResult: '{badImageFormatException.HResult:X}'; Crc: {checksum}",
                badImageFormatException);
        }

        private static (long size, string checksum, string fullName) GetAdditionalFileInfo(string fileName)
        {
            // A size of -1 means the file was missing or unreadable, and checksum then holds the
            // reason.
            long size = -1;
            string checksum;
            string fullName = fileName;
            try
            {
                fullName = GetFullPath(fileName);
                var fileInfo = new System.IO.FileInfo(fullName);
                if (fileInfo.Exists)
                {
                    size = fileInfo.Length;
                    // The hash is formatted as hyphen-separated hex byte pairs, such as "9E-10-…".
                    using (var fs = fileInfo.OpenRead())
                    using (var md5 = System.Security.Cryptography.MD5.Create())
                        checksum = BitConverter.ToString(md5.ComputeHash(fs));
                }
                else
                {
                    checksum = $"{fullName} doesn't exist";
                }
            }
            catch (Exception ex) // ignore all errors
            {
                LogException(ex);
                // On any error, the message takes the checksum's place and size stays -1.
                checksum = ex.Message;
            }
            return (size, checksum, fullName);
        }

        private static string GetFullPath(string fileName)
        {
            // Paths are resolved against the executing assembly's directory, not the current
            // working directory.
            return System.IO.Path.Combine(
                System.IO.Path.GetDirectoryName(
                System.Reflection.Assembly.GetExecutingAssembly().Location),
                fileName);
        }
        #endregion
        private static string GetAppDataFullPath()
        {
            return System.IO.Path.Combine(
                System.Environment.GetFolderPath(
                    System.Environment.SpecialFolder.ApplicationData)
                , "LorbeRelTeams\\");
        }
    }
}
