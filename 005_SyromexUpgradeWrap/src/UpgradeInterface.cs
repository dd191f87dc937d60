/*
 * Wraps an out-of-process updater for a host application. OnInitialize stores the app id,
 * language, sku and tracking ids, extracts the embedded SharpUpgrade.exe and its support files
 * into a per-app client folder, and starts libcurl and event tracking. A query task then fetches
 * upgrade info for the given module versions, and its completion handler caches per-module results
 * that later lookups read. Callers then start a download-install or forced upgrade task, or write
 * display parameters to a record file and start SharpUpgrade.exe to show the update UI. All state
 * is static, and most public calls throw unless OnInitialize has run to the end.
 */
using System;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Diagnostics;
using Syromex.SharpUpgrade;
using Syromex.UpgradeWrap.Tasks;
using Syromex.UpgradeWrap.Helpers;


namespace Syromex.UpgradeWrap
{
    public static class UpgradeInterface
    {
        #region static field


        /// <summary>
        /// Set when the last upgrade query task fails; reset at each new query and handed to the
        /// update UI through the display parameters.
        /// </summary>
        private static bool bQueryUpgradeError = false;
        /// <summary>
        /// Debug flag, set in OnInitialize when the marker file exists; passed to tasks and the UI.
        /// </summary>
        private static bool bDebug = false;
        /// <summary>
        /// Root record path with a trailing separator; passed as portPath to tasks, to the UI and
        /// to ClientSocket.
        /// </summary>
        private static string portPath = RecordFileHelper.RootPath + Path.DirectorySeparatorChar;
        /// <summary>
        /// Passed to every task this class creates, read at the moment each task is built.
        /// </summary>
        private static Int32 s_requestTimeOutSec = 30;
        private static Int32 s_downloadTimeOutSec = 500000;
        private static string s_clientFolder = "";
        /// <summary>
        /// Culture name after SetLanguage, for example "en-US"; empty or unusable input falls back
        /// to "en-US".
        /// </summary>
        private static string language;
        private static string app_id;
        private static string s_failJmpUrl="";
        private static string s_trackingID="";
        private static string s_userId = "";
        private static string sku;
        /// <summary>
        /// Set only after OnInitialize has run to the end without an exception; the public calls
        /// test it.
        /// </summary>
        private static bool isInit = false;


        /// <summary>
        /// Maps three-letter language codes, matched after lower-casing, to culture names; several
        /// codes share one culture, e.g. "esn", "esp" and "esm" all give "es-ES".
        /// </summary>
        private static Dictionary<string, string> langugeDict = new Dictionary<string, string>()
        {
            {"eng","en-US"},
            {"enu","en-US"},
            {"chs","zh-CN"},
            {"cht","zh-TW"},
            {"fra","fr-FR"},
            {"deu","de-DE"},
            {"ita","it-IT"},
            {"jpn","ja-JP"},
            {"ptg","pt-PT"},
            {"esn","es-ES"},
            {"esp","es-ES"},
            {"esm","es-ES"},
            {"rus","ru-RU"},
            {"nld","nl-NL"},
            {"ara","ar-SA"},
            {"aru","ar-AE"},
            {"arg","ar-DZ"},
            {"kor","ko-KR"}
        };
        #endregion
        
        #region public  api

        #region Initialize license, language, sku, installer module status check

        /// <summary>
        ///this function must be invoked before any other UpgradeInterface api
        /// </summary>
        /// <param name="app_id"></param>
        /// <param name="language"></param>
        /// <param name="sku"></param>
        public static void OnInitialize(string app_id, string language, string sku, string trackID,string projectName, string userId = "")
        {
            try
            {
                // The cleanup handlers are attached first, so libcurl, started further down, is
                // released on thread exit or on an unhandled exception.
                Application.ThreadExit += new EventHandler(Application_ThreadExit);
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
                // ClientFolder reads RecordFileHelper.AppIdPath, so the app id path is set up here
                // before it.
                RecordFileHelper.InitPath(app_id);
                ClientFolder();
                RecordFileHelper.DeleteOldFile();
                // The application base folder is both where the debug marker is looked for and the
                // killAppPath handed to the UI.
                s_KillAppPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
                // A file named "UpgradeDebug" in the application base folder turns on debug mode,
                // which is passed on to tasks and to the updater, and makes ResourceRelease
                // refresh the client folder.
                if (File.Exists(Path.Combine(s_KillAppPath, "UpgradeDebug")))
                {
                    bDebug = true;
                }
                // Runs after ClientFolder and the debug check, because it extracts into
                // s_clientFolder and, in debug mode, empties it first.
                ResourceRelease();//must has
                CopyNpsFile();
                UpgradeInterface.app_id = app_id;
                UpgradeInterface.sku = sku;
                s_trackingID = trackID;
                s_userId = userId;
                s_projectName = projectName;
                SetLanguage(language);
                RecordFileHelper.DeleteAllRecord();
                // Global libcurl setup; the matching GlobalCleanup sits in the thread-exit and
                // unhandled-exception handlers.
                CurlSharp.Curl.GlobalInit(CurlSharp.CurlInitFlag.All);
                UpgradeWasHelpers.InitSensorsData(projectName, trackID, userId, sku, language);
                UpgradeGATracker.Init(trackID,string.Empty);//upgrade ga event

                // Reached only if no step above threw; on any exception the error is traced,
                // isInit stays false and later public calls throw.
                UpgradeInterface.isInit = true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Exception:" + ex.ToString(), "UpgradeInterface.OnInitialize");
            }
        }

        /// <summary>
        /// forced update and auto update
        /// use sync download by server
        /// </summary>
        /// <param name="moduleId2Ver">Dictionary<Module_ID,Version>(key:Module_ID,valu:Version)</param>
        /// <returns></returns>
        public static bool OnQueryUpgrade(Dictionary<string, string> moduleId2Ver)
        {
            if (!isInit)
            {
                throw new System.NullReferenceException("OnInitialize must be executed first!");
            }

            IAsyncTask asyncTask = OnAsynQueryUpgrade(moduleId2Ver);
            // Blocks until the query task ends and returns the task's own result; the cached
            // module info is filled in by OnUpgradeQueryTaskCompleted.
            return asyncTask.WaitDone();
        }


        /// <summary>
        ///  forced update and auto update
        ///  use async download by server
        /// </summary>
        /// <param name="moduleId2Ver">Dictionary<Module_ID,Version>(key:Module_ID,valu:Version)</param>
        /// <returns></returns>
        public static IAsyncTask OnAsynQueryUpgrade(Dictionary<string, string> moduleId2Ver)
        {
            if (!isInit)
            {
                throw new System.NullReferenceException("OnInitialize must be executed first!");
            }
            // Clears the previous query's results, so lookups return null until this query
            // completes; the map of running forced updates is also replaced, forgetting earlier
            // entries.
            moduleId2Info = null;
            bQueryUpgradeError = false;
            updateingModuleId2Ver = new Dictionary<string, string>();
            // Versions are first cut to three parts by VersionLegalize; a value that is not a
            // version string throws here, before any task exists.
            WASNewUpgradeTask task = new WASNewUpgradeTask(UpgradeInterface.app_id, UpgradeInterface.language, UpgradeInterface.sku, VersionLegalize(moduleId2Ver),s_requestTimeOutSec,true,true,true);
            task.Start();
            // On completion the handler stores the module info and the auto-upgrade flag, or marks
            // the query as failed.
            task.Completed += new AsyncTaskCompletedEventHandler(OnUpgradeQueryTaskCompleted);
            return task;
        }
        #endregion
       

        #region /// unified dialog api

        /// <summary>
        /// Win32 imports used by LaunchSharpUpgrade to raise an updater window that is already
        /// running.
        /// </summary>
        [DllImport("USER32.DLL")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);


        

        #endregion


        #region background update api

        /// <summary>
        /// this function just used to background download
        /// after OnQueryUpgrade and ActiveLanguage is back
        /// return the moduleId downloading task.if not return null
        /// not update ,do not use this api
        /// force  update must be use ,after OnQueryUpgrade and ActiveLanguage
        /// sample:
        /// IDownloadInstallTask taskEvent= ForcedUpdate(moduleId,installarguments);
        /// if(taskEvent.WaitComplete())
        ///{
        ///
        ///}
        ///else{///show update UI}
        /// </summary>
        /// <param name="moduleId"></param>
        /// <param name="installArguments"></param>
        /// <returns></returns>
        public static IDownloadInstallTask DownloadInstall(string moduleId,string installArguments)
        {
            if (!isInit)
            {
                throw new System.NullReferenceException("OnInitialize must be executed first!");
            }

            // Starts at once and needs no prior query, unlike ForcedUpdate; the caller waits on or
            // watches the returned task.
            DownloadInstallTask task = new DownloadInstallTask(app_id, language, sku, moduleId, installArguments, portPath,s_requestTimeOutSec, s_downloadTimeOutSec, bDebug);
            task.Start();
            return task;
        }


        /// <summary>
        /// not update ,do not use this api 
        /// force  update must be use ,after OnQueryUpgrade and ActiveLanguage
        /// sample:
        /// IDownloadInstallTask taskEvent= ForcedUpdate(moduleId,installarguments);
        /// if(taskEvent.WaitComplete())
        ///{
        ///
        ///}
        ///else{///show update UI}
        /// </summary>
        /// <param name="moduleId"></param>
        /// <param name="installArguments"></param>
        /// <returns>return null if there is no forced update</returns>
        public static IDownloadInstallTask ForcedUpdate(string moduleId, string installArguments)
        {
            if (!isInit)
            {
                throw new System.NullReferenceException("OnInitialize must be executed first!");
            }

            
            // Returns null without query results; otherwise its isInstalled flag also covers
            // modules already being upgraded or listed as updated in the records.
            ModuleUpgradeInfo info = GetModuleUpgradeInfo(moduleId);
            // Only a module whose force_upgrade is nonzero and that is not marked installed starts
            // an upgrade. A module already in progress reads as installed, so a second call for it
            // returns null instead of adding a duplicate key below.
            if (null != info && info.force_upgrade != 0 && !info.isInstalled)
            {
                // Registering the module makes the public ShowUpdateForm refuse to open while this
                // task runs.
                updateingModuleId2Ver.Add(info.module_id, info.module_version_name);
                AppUpgradeTask task = new AppUpgradeTask(app_id, info, installArguments,  portPath, s_requestTimeOutSec, bDebug);
                // The handler removes the entry again and, on success, records the forced update
                // so later lookups mark the module installed.
                task.Completed += new AsyncTaskCompletedEventHandler(upgradeTask_Completed);
                task.Start();
                return task;
            }
            return null;
        }

        /// <summary>
        /// Runs when a forced upgrade task ends, whatever its status.
        /// </summary>
        private static void upgradeTask_Completed(object sender, Syromex.UpgradeWrap.Tasks.AsyncTaskCompletedEventArgs e)
        {
            AppUpgradeTask task = sender as AppUpgradeTask;

            if (updateingModuleId2Ver.ContainsKey(task.ModuleId))
            {
                updateingModuleId2Ver.Remove(task.ModuleId);
            }

            if (e.Status == TaskCompletedStatus.Success)
            {
                try
                {
                    // A failure to write the record is ignored, and later lookups then no longer
                    // see this module as installed.
                    RecordFileHelper.WriteModuleForceUpdated(task.ModuleId, task.ModuleVersion);
                }
                catch (Exception ex) { }

            }
          
        }

        #endregion


        #region UpgradeHtml UI

       /// <summary>
       /// Opens the UI in forced mode for one module, with no owner window, and returns true once
       /// the updater is started or raised. It returns false when there are no query results, the
       /// module is unknown or not forced, or it is already installed or being upgraded.
       /// </summary>
       public static bool ShowForcedUpdateForm(string moduleId, string installArguments,string launchModuleId = "", string launchAppPath = "", string launchArguments = "")
        {
            if (!isInit)
            {
                throw new System.NullReferenceException("OnInitialize must be executed first!");
            }

            Dictionary<string, ModuleUpgradeInfo> upgradeDict = new Dictionary<string, ModuleUpgradeInfo>();
            if (moduleId2Info != null && moduleId2Info.ContainsKey(moduleId))
            {
                ModuleUpgradeInfo info = GetModuleUpgradeInfo(moduleId);
                if (null != info && info.force_upgrade != 0 && !info.isInstalled)
                {
                    // Writes onto the cached info object, so these arguments stay attached to it
                    // for later calls.
                    info.installArguments = installArguments;
                    upgradeDict[moduleId] = info;
                    LaunchSharpUpgrade(IntPtr.Zero, upgradeDict, true, launchModuleId, launchAppPath, launchArguments);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        ///show Module list UI
        /// updateArguments key:module_id,value:install Arguments
        /// if error return false.
        /// if force update return false.
        /// </summary>
        /// <param name="moduleId2Arguments"></param>
        /// <returns></returns>
        public static bool ShowUpdateForm(IntPtr hwnd,Dictionary<string,string> moduleId2Arguments,string launchModuleId = "", string launchAppPath = "", string launchArguments = "")
        {
            if (!isInit)
            {
                throw new System.NullReferenceException("OnInitialize must be executed first!");
            }

            // The map is created by OnAsynQueryUpgrade, so a query must have been started before
            // this call. Any running forced upgrade blocks the list UI.
            if (updateingModuleId2Ver.Count > 0)
            {
                Trace.WriteLine("has Force Update runing it will return ", "UpgradeInterface.ShowUpdateForm");
                return false;
            }
            // Show mode keeps every known module, installed or not, and launches even when none
            // qualify, so this overload returns true once the updater is started or raised.
            ShowUpdateForm(hwnd, moduleId2Arguments,true,launchModuleId,launchAppPath,launchArguments);
            return true;
        }

       /// <summary>
       /// Copies display names from ModuleId2Name into the info objects; modules without a name, or
       /// a null map, are only traced and keep their current name.
       /// </summary>
       private static void AddModuleName(ref Dictionary<string, ModuleUpgradeInfo> upgradeDict)
       {
           if (moduleId2Name != null)
           {
               foreach (KeyValuePair<string, ModuleUpgradeInfo> data in upgradeDict)
               {
                   if (moduleId2Name.ContainsKey(data.Key))
                   {
                       data.Value.module_name = moduleId2Name[data.Key];
                   }
                   else
                   {
                       System.Diagnostics.Trace.WriteLine("not find ModuleName " + data.Key, "UpgradeInterface.AddModuleName");
                   }
               }
           }
           else
           {
               System.Diagnostics.Trace.WriteLine("moduleId2Name is null", "UpgradeInterface.AddModuleName");
           }
       }

        private static void LaunchSharpUpgrade(IntPtr hwnd, Dictionary<string, ModuleUpgradeInfo> upgradeDict, bool isforced,string launchModuleId,string launchAppPath,string launchArguments)
        {
            // Only one updater UI runs at a time: if a process with that name exists, its window
            // is shown and brought forward, and this request, launch settings included, is
            // dropped.
            Process[] processes = Process.GetProcessesByName("SharpUpgrade");
            if (processes.Length > 0)
            {
                Process ps = processes[0];
                ShowWindow(ps.MainWindowHandle, 9);
                SetForegroundWindow(ps.MainWindowHandle);//弹出窗口置顶
                return;
            }
            // Launch settings override stored ones only when non-empty, so values from
            // UpdateAutoLaunch or an earlier call otherwise remain.
            if (!string.IsNullOrEmpty(launchModuleId) )
            {
                s_launchModuleId = launchModuleId;
            }
            if ( !string.IsNullOrEmpty(launchAppPath))
            {
                s_launchAppPath = launchAppPath;
            }
            if ( !string.IsNullOrEmpty(launchArguments))
            {
                s_launchArguments = launchArguments;
            }
            AddModuleName(ref upgradeDict);
            DisplayParameters displayParameters = new DisplayParameters();
            displayParameters.hwnd = (int)hwnd;
            // The module infos go to a record file and only its path travels in the display
            // parameters, which are written to their own record file before the process starts.
            displayParameters.upgradeInfoPath = RecordFileHelper.WriteWebModuleUpdatedInfoArg(upgradeDict);
            displayParameters.portPath = portPath;
            displayParameters.language = language;

            displayParameters.forced = isforced;
            displayParameters.launchAppPath = s_launchAppPath;
            displayParameters.launchArguments = s_launchArguments;
            displayParameters.launchModuleId = s_launchModuleId;
            displayParameters.appid = app_id;
            displayParameters.bQueryUpgradeError = bQueryUpgradeError;
            displayParameters.downloadTimeOutSec = s_downloadTimeOutSec;
            displayParameters.bDebug = bDebug;
            displayParameters.failJmpUrl = s_failJmpUrl;
            displayParameters.googleTrackingID = s_trackingID;
            displayParameters.killAppPath = s_KillAppPath;
            RecordFileHelper.WriteDisplayParameters(displayParameters);

            // The executable is started from the client folder that ResourceRelease filled.
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo(Path.Combine(s_clientFolder, "SharpUpgrade.exe"));
            startInfo.CreateNoWindow = true;
            startInfo.WindowStyle = ProcessWindowStyle.Normal;
            // The command line carries app id, project name, user id, sku and language joined by
            // "~"; an empty user id leaves two separators side by side.
            startInfo.Arguments = app_id + "~" + s_projectName + "~" + s_userId + "~" + sku + "~" + language; 

            Process.Start(startInfo);
        }



        /// <summary>
        /// Collects infos for the requested modules, attaching each one's install arguments. With
        /// isShow true every known module is kept and the UI always launches; otherwise only
        /// modules not marked installed count, and when none remain nothing launches and false is
        /// returned.
        /// </summary>
        private static bool ShowUpdateForm(IntPtr hwnd, Dictionary<string, string> moduleId2Arguments, bool isShow,string launchModuleId,string launchAppPath,string launchArguments)
        {
            Dictionary<string, ModuleUpgradeInfo> upgradeDict = new Dictionary<string, ModuleUpgradeInfo>();
            foreach (KeyValuePair<string, string> data in moduleId2Arguments)
            {
                ModuleUpgradeInfo info = GetModuleUpgradeInfo(data.Key);
                // Modules that are unknown, or for which no query has run, are left out without
                // notice, and so are installed ones on the automatic path.
                if (info != null && (isShow || !info.isInstalled))
                {
                    info.installArguments = data.Value;
                    upgradeDict[data.Key] = info;
                }
            }
            if (isShow || upgradeDict.Count > 0)
            {
                LaunchSharpUpgrade(hwnd, upgradeDict, false, launchModuleId, launchAppPath, launchArguments);
                return true;
            }
            return false;
        }
        /// <summary>
        /// only auto update pop up,pop once a day 
        /// sample:
        /// if(OnQueryUpgrade())
        ///{
        ///      ShowForcedUpdateForm(xx);
        ///      ShowUpdateForm(xx);
        ///}
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="moduleId2Arguments"></param>
        public static void ShowAutoUpdateForm(IntPtr hwnd, Dictionary<string, string> moduleId2Arguments, string launchModuleId = "", string launchAppPath = "", string launchArguments = "")
        {
            if (!isInit)
            {
                throw new System.NullReferenceException("OnInitialize must be executed first!");
            }

            // Runs only if the last successful query reported auto-upgrade. The record is checked
            // with AutoPopUpRecord(false) and written with AutoPopUpRecord(true) only after the UI
            // was actually launched, so a call that launched nothing writes no record.
            if (isAutoUpgrade)
            {
                if (!RecordFileHelper.AutoPopUpRecord(false))
                {
                    if (ShowUpdateForm(hwnd, moduleId2Arguments, false, launchModuleId, launchAppPath, launchArguments))
                    {
                        RecordFileHelper.AutoPopUpRecord(true);

                    }
                }
            }
        }
        #endregion


        #region other api

        /// <summary>
        ///admin start program 
        ///it will throw error if start program error
        ///packagePath:program path
        ///arguments:could be null
        /// </summary>
        public static int AdminStartProgram(string packagePath, string arguments = null)
        {
            // With no arguments the quoted package path is used, e.g. C:\a b\x.exe becomes "C:\a
            // b\x.exe"; the fallback below then passes that string to the program as its argument.
            if (string.IsNullOrEmpty(arguments))
            {
                arguments = "\"" + packagePath + "\"";
            }
            int processId = 0;

            try
            {
                // First asks the service reached through ClientSocket at portPath to start the
                // program, returning the process id it reports.
                processId = ClientSocket.RequestService(packagePath, arguments, portPath);
            }
            catch (Exception ex)
            {
                // Any failure of that request falls back to starting the program directly from
                // this process; an exception from Process.Start here is not caught and reaches the
                // caller.
                Trace.WriteLine("RequestService error:" + ex.ToString() + ",it will run package ", "UpgradeInterface.AdminStartProgram");
                ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo(packagePath);

                startInfo.CreateNoWindow = true;
                startInfo.WindowStyle = ProcessWindowStyle.Normal;
                if (!string.IsNullOrEmpty(arguments))
                {
                    startInfo.Arguments = arguments;
                }
                Process p = System.Diagnostics.Process.Start(startInfo);
                processId = p.Id;
            }
            return processId;
        }

        /// <summary>
        /// Passes straight to RecordFileHelper.AddSecurityControll2Folder and needs no
        /// OnInitialize.
        /// </summary>
        public static void SecurityControllFolder(string dirPath)
        {
            RecordFileHelper.AddSecurityControll2Folder(dirPath);
        }
        #endregion

        #endregion


        #region private

        private static void OnUpgradeQueryTaskCompleted(object sender, AsyncTaskCompletedEventArgs e)
        {


            if (e.Status == TaskCompletedStatus.Success)
            {
                WASNewUpgradeTask task = sender as WASNewUpgradeTask;

                // Results are read back from the record file, not taken from the task object; only
                // the auto-upgrade flag comes from the task.
                moduleId2Info = RecordFileHelper.ReadWebModuleUpdatedInfo();
                isAutoUpgrade = task.IsAutoUpgrade;
            }
            else
            {
                // A non-success status only sets the error flag; moduleId2Info stays null, so
                // every module lookup returns null until a later query succeeds.
                bQueryUpgradeError = true;
            }

           
        }
        /// <summary>
        /// create infomaition folders
        /// </summary>
        private static void ClientFolder()
        {
            // The client folder is a fixed versioned subfolder of Client under the app id path.
            s_clientFolder = Path.Combine(Path.Combine(RecordFileHelper.AppIdPath, "Client"), "1.0.0.23");
            // When that subfolder is missing, the whole Client folder is deleted so folders of
            // other versions go; errors, such as Client itself being absent, are ignored, and
            // ResourceRelease later creates the subfolder.
            if (!Directory.Exists(s_clientFolder))
            {
                try
                {
                    Directory.Delete(Path.Combine(RecordFileHelper.AppIdPath, "Client"), true);
                }
                catch (Exception ex)
                {

                }
            }
        }
        /// <summary>
        /// clear UpgradeInterface resource
        /// when process exit invoke
        /// </summary>
        static void Application_ThreadExit(object sender, EventArgs e)
        {
            // Shuts down the upgrade SDK, flushes queued tracking events and releases libcurl when
            // the UI thread exits.
            UpgradeWasHelpers.ExitUpgradeSdk();
            Syromex.DrFone.Common.SensorsTracker.SensorsEvent.Flush();
            CurlSharp.Curl.GlobalCleanup();
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Only libcurl is released on this path; tracking events are not flushed.
            CurlSharp.Curl.GlobalCleanup();
        }


        //digit version to  three
        //example 5.1.0.2-->5.1.0, 5.1-->5.1.0, 5-->5.0.0
        private static Dictionary<string, string> VersionLegalize(Dictionary<string, string> moduleId2Ver)
        {
            Dictionary<string, string> modulegId2VerRemote = new Dictionary<string, string>();
            System.Version newVer;
            foreach (KeyValuePair<string, string> data in moduleId2Ver)
            {
                // A value with no dot gets ".0" appended because Version rejects a single number,
                // so "5" becomes "5.0".
                newVer = new Version(data.Value.Contains(".") ? data.Value : data.Value + ".0");
                // Build is -1 for a two-part input, so Math.Max turns "5.0" into 5.0.0;
                // ToString(3) drops any revision.
                modulegId2VerRemote[data.Key] = new Version(newVer.Major, newVer.Minor, Math.Max(newVer.Build, 0)).ToString(3);
            }
            return modulegId2VerRemote;
        }


        #region language
        private static void SetLanguage(string language)
        {
            try
            {
                string tmpLanguage;
                // Lookup is case-insensitive through lower-casing, so "CHS" becomes "zh-CN"; a
                // code not in the table is kept as given and treated as a culture name.
                if (!string.IsNullOrEmpty(language) && langugeDict.TryGetValue(language.ToLower(), out tmpLanguage))
                {
                    language = tmpLanguage;
                }
                if (!string.IsNullOrEmpty(language))
                {
                    // Called only to validate the name; an unknown culture throws and the catch
                    // sets "en-US".
                    System.Globalization.CultureInfo.GetCultureInfo(language);
                }
                if (string.IsNullOrEmpty(language))
                {
                    language = "en-US";
                }
                UpgradeInterface.language = language;
            }
            catch
            {
                UpgradeInterface.language = "en-US";
            }

        }
        #endregion

        #endregion

        #region Properties
        /// <summary>
        /// default is 30 seconds
        /// forced update and auto update request time out  
        /// must be set before UpgradeInterface.OnInitialize
        /// </summary>
        public static Int32 RequestTimeOutSec
        {
            // Read each time a task is created, so a change also affects tasks made after
            // OnInitialize.
            set { s_requestTimeOutSec = value; }
            get { return s_requestTimeOutSec; }
        }

        /// <summary>
        /// forced update and auto update download time out  
        /// must be set before UpgradeInterface.OnInitialize
        /// </summary>
        public static Int32 DownloadTimeOutSec
        {
            // Passed to DownloadInstallTask and to the UI through the display parameters.
            set { s_downloadTimeOutSec = value; }
            get { return s_downloadTimeOutSec; }
        }


        /// <summary>
        /// jump url passed to the upgrade ui for failed updates
        /// </summary>
        public static string FailJmpUrl
        {
            // Handed to the UI as failJmpUrl in the display parameters.
            set { s_failJmpUrl = value; }
            get { return s_failJmpUrl; }
        }


        /// <summary>
        /// module names shown in the upgrade ui
        /// key:module_id value:module name
        /// </summary>
        public static Dictionary<string, string> ModuleId2Name
        {
            // Read by AddModuleName at each UI launch; the setter stores the caller's dictionary
            // reference.
            set { moduleId2Name = value; }
            get { return moduleId2Name; }
        }


        /// <summary>
        /// current language of the upgrade ui
        /// </summary>
        public static string ActiveLanguage
        {
            // The setter goes through SetLanguage, so codes are mapped and invalid names fall back
            // to "en-US"; the getter returns the mapped name.
            set { SetLanguage(value); }
            get { return language; }
        }

        /// <summary>
        /// Configuration launch program
        /// </summary>
        /// <param name="launchModuleId"></param>
        /// <param name="launchAppPath"></param>
        /// <param name="launchArguments"></param>
        public static void UpdateAutoLaunch(string launchModuleId="", string launchAppPath="", string launchArguments="")
        {
            // All three are overwritten, empty strings included, unlike in LaunchSharpUpgrade,
            // where empty arguments leave stored values alone.
            s_launchModuleId = launchModuleId;
            s_launchAppPath = launchAppPath;
            s_launchArguments = launchArguments;
        }

        #endregion

        #region init private

        /// <summary>
        /// Creates a folder only when absent and then applies RecordFileHelper's security control
        /// to it; creation errors are traced and the security step still runs.
        /// </summary>
        private static void CreateDir(string dir)
        {
            if (!Directory.Exists(dir))
            {
                try
                {
                    Directory.CreateDirectory(dir);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(dir + ex.ToString(), "UpgradeInterface.CreateDirError");
                }
                RecordFileHelper.AddSecurityControll2Folder(dir);
                
            }
        }
      
        private static void ResourceRelease()
        {
            // In debug mode the client folder is wiped so every file is extracted again below.
            if (bDebug)
            {
                try
                {
                    Directory.Delete(s_clientFolder, true);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(s_clientFolder + ex.ToString(), "UpgradeInterface.DeleteDirError");
                }
            }
            string name = "SharpUpgrade.exe";
            try
            {
                string desName = Path.Combine(s_clientFolder, name);
                if (string.IsNullOrEmpty(desName) || File.Exists(desName))
                {
                    //Compares the consistency of two files
                    bool sameFile = false;
                    string resourceName = "";
                    // HashAlgorithm.Create() gives the platform's default hash algorithm; the same
                    // instance hashes both streams.
                    HashAlgorithm hashAlgorithm = HashAlgorithm.Create();
                    string[] names = Assembly.GetExecutingAssembly().GetManifestResourceNames();
                    // If several resource names end with the executable name, the last one wins.
                    foreach (string strName in names)
                    {
                        if (strName.EndsWith(name))
                        {
                            resourceName = strName;
                        }
                    }
                    Stream stream1 = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
                    byte[] hashValue1 = hashAlgorithm.ComputeHash(stream1);
                    stream1.Close();
                    FileStream stream2 = new FileStream(desName, FileMode.Open);
                    byte[] hashValue2 = hashAlgorithm.ComputeHash(stream2);
                    stream2.Close();
                    // Comparing the hex strings of both hashes tests byte equality. Any mismatch,
                    // including a different length, leaves sameFile false.
                    if (BitConverter.ToString(hashValue1) == BitConverter.ToString(hashValue2))
                    {
                        sameFile = true;
                    }
                    // A changed embedded executable clears the whole client folder; extraction
                    // below skips existing files, so this is what gets the new files written.
                    if (!sameFile)
                    {
                        Directory.Delete(s_clientFolder, true);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors in the comparison are only traced, and the folder is left as it is.
                Trace.WriteLine("SharpUpgrade.exe error!", "UpgradeWrap.ResourceRelease");
            }
            CreateDir(s_clientFolder);
            string languageFolder = Path.Combine(s_clientFolder, "Languages");
            CreateDir(languageFolder);
            string skinFolder = Path.Combine(Path.Combine(s_clientFolder, "Skin"), "Default");
            CreateDir(skinFolder);
            try
            {
                string[] allowFiles = { "Newtonsoft.Json.dll", "WUL.Core.dll", "WUL.Ctrls.dll", "WUL.Ctrls.Html.dll", "WUL.Localization.dll", "WUL.Zip.dll", "CurlSharp.dll", "SharpUpgrade.exe", "SharpUpgrade.exe.config", "data_api.dll", "bspatch.exe", "PidConfig.cfg", "SensorsSdk.dll", "SensorsTracker.dll", "Utilities.dll", "WSCoreKit.dll", "msvcp120.dll","msvcp140.dll", "msvcr120.dll", "vcruntime140.dll" };
                string langPre = "Syromex.UpgradeWrap.Resources.Languages";
                string skinPre = "Syromex.UpgradeWrap.Resources.Skin";
                string libCurlPre = "Syromex.UpgradeWrap.Resources.libcurl";
                string[] resNames = Assembly.GetExecutingAssembly().GetManifestResourceNames();

                String codeBase = Assembly.GetExecutingAssembly().CodeBase;
                UriBuilder uri = new UriBuilder(codeBase);
                string path = Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));

                foreach (var resName in resNames)
                {
                    String targetPath = String.Empty;
                    string assemblyCopyPath = String.Empty;
                    if (resName.StartsWith(langPre))
                    {
                        // The +1 skips the dot after the prefix, so a resource named
                        // "<prefix>.x.xml" is written as "x.xml" in the Languages folder.
                        string langName = resName.Substring(langPre.Length + 1);
                        targetPath = Path.Combine(languageFolder, langName);
                    }
                    else if (resName.StartsWith(skinPre))
                    {
                        string skinName = resName.Substring(skinPre.Length + 1);
                        targetPath = Path.Combine(skinFolder, skinName);
                    }
                    else if (resName.StartsWith(libCurlPre))
                    {
                        string libCurlName = resName.Substring(libCurlPre.Length + 1);
                        targetPath = Path.Combine(s_clientFolder, libCurlName);
                        // libcurl resources are written both into the client folder and next to
                        // this assembly, whose folder comes from its CodeBase URI.
                        assemblyCopyPath = Path.Combine(path, libCurlName);
                    }
                    else
                    {
                        // A resource that matches no prefix is extracted only if its name ends
                        // with one of the allowed file names. Every other resource is skipped,
                        // because targetPath stays empty.
                        foreach (string allowFile in allowFiles)
                        {
                            if (resName.EndsWith(allowFile))
                            {
                                targetPath = Path.Combine(s_clientFolder, allowFile);
                            }
                        }
                    }

                    // Existing files are never overwritten; a refresh depends on the folder having
                    // been deleted above.
                    if (!string.IsNullOrEmpty(targetPath) && !File.Exists(targetPath))
                    {
                        using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resName))
                        {
                            StreamHelper.CopyTo(stream, targetPath);
                        }
                    }
                    // Security control is applied whether or not the file was just written.
                    RecordFileHelper.AddSecurityControll2File(targetPath);


                    if (!string.IsNullOrEmpty(assemblyCopyPath) && !File.Exists(assemblyCopyPath))
                    {
                        using (var stream2 = Assembly.GetExecutingAssembly().GetManifestResourceStream(resName))
                        {
                            StreamHelper.CopyTo(stream2, assemblyCopyPath);
                        }
                    }
                    RecordFileHelper.AddSecurityControll2File(assemblyCopyPath);
                }
            }
            catch (Exception ex)
            {
                // One try covers the whole loop, so the first failing resource stops extraction of
                // the rest, and the error is only traced.
                Trace.WriteLine(ex.ToString(), "UpgradeInterface.ResourceRelease");
            }
        }

        /// <summary>
        /// 复制NPS
        /// </summary>
        private static void CopyNpsFile()
        {
            // Moves an NPS folder found beside this assembly into an NPS folder under
            // Const.dataFolder; nothing happens when no such folder exists.
            string codeBase = Assembly.GetExecutingAssembly().CodeBase;
            UriBuilder uri = new UriBuilder(codeBase);
            string path = Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            string npsFolder = Path.Combine(path, "NPS");
            if (!Directory.Exists(npsFolder))
            {
                return;
            }
            string newFolder = Path.Combine(Syromex.DrFone.Common.Const.dataFolder, "NPS");
            CreateDir(newFolder);
            try
            {
                DirectoryInfo npsDir = new DirectoryInfo(npsFolder);
                CopyFile(npsDir, newFolder);
                // The source is deleted only after all copying succeeded, so a failed copy leaves
                // it in place for the next OnInitialize.
                Directory.Delete(npsFolder, true);
            }
            catch (Exception ex) { Trace.WriteLine("[Error] [UpgradeWrap][CopyNpsFile]" + ex); }
        }
        /// <summary>
        /// Recursively copies the files and subfolders of folders into lastPath, creating
        /// subfolders as needed.
        /// </summary>
        private static void CopyFile(DirectoryInfo folders, string lastPath)
        {
            string fileName = string.Empty;
            foreach (FileInfo file in folders.GetFiles())
            {
                if (file.Exists)
                {
                    // The substring keeps the leading separator, so appending it to lastPath gives
                    // a full target path. Existing files are overwritten.
                    fileName = file.FullName.Substring(file.FullName.LastIndexOf(Path.DirectorySeparatorChar));
                    file.CopyTo(lastPath + fileName, true);
                }
            }
            foreach (DirectoryInfo dir in folders.GetDirectories())
            {
                // lastPath grows by the subfolder name for the recursive call and is cut back
                // afterwards; e.g. "D\NPS" becomes "D\NPS\img" for subfolder img, then "D\NPS"
                // again.
                string desName = dir.FullName.Substring(dir.FullName.LastIndexOf(Path.DirectorySeparatorChar));
                string newFolder = lastPath + desName;
                if (!Directory.Exists(newFolder))
                {
                    CreateDir(newFolder);
                }
                lastPath = newFolder;
                CopyFile(dir, lastPath);
                lastPath = lastPath.Substring(0, lastPath.LastIndexOf(Path.DirectorySeparatorChar));
            }
        }
        #endregion

        #region Private
        /// <summary>
        /// Per-module upgrade info from the last successful query, keyed by module id; null before
        /// that or after a failed query.
        /// </summary>
        private static Dictionary<string, ModuleUpgradeInfo> moduleId2Info;
        private static Dictionary<string, string> moduleId2Name;
        /// <summary>
        /// Auto-upgrade flag from the last successful query task; ShowAutoUpdateForm does nothing
        /// while it is false.
        /// </summary>
        private static bool isAutoUpgrade;
        private static string s_launchModuleId;
        private static string s_launchAppPath;
        private static string s_launchArguments;
        /// <summary>
        /// Application base folder, set in OnInitialize and passed to the UI as killAppPath.
        /// </summary>
        private static string s_KillAppPath;
        private static string s_projectName;
        /// <summary>
        /// 根据module_id 查找未安装的ModuleUpgradeInfo(请先调用OnQueryUpgrade，ActiveLanguage)
        /// </summary>
        /// <param name="moduleId"></param>
        /// <returns></returns>
        private static ModuleUpgradeInfo GetModuleUpgradeInfo(string moduleId)
        {
            // Returns the cached info object itself, so flags set here and installArguments set by
            // callers stay on it. isInstalled becomes true when the module has a forced upgrade
            // running in this process or appears in either updated-module record; it is never
            // reset to false here.
            ModuleUpgradeInfo retInfo=null;
            if (null != moduleId2Info && moduleId2Info.ContainsKey(moduleId))
            {
                retInfo = moduleId2Info[moduleId];
                if (updateingModuleId2Ver.ContainsKey(moduleId))
                {
                    Trace.WriteLine(moduleId + " in updateingModuleId2Ver ", "UpgradeInterface.GetModuleUpgradeInfo");
                    retInfo.isInstalled = true;
                }
                Dictionary<string, string> tmpDict = RecordFileHelper.ReadModuleUpdated();
                if (tmpDict.ContainsKey(moduleId))
                {
                    Trace.WriteLine(moduleId + " in ModuleUpdated Record ", "UpgradeInterface.GetModuleUpgradeInfo");
                    retInfo.isInstalled = true;
                }
                tmpDict = RecordFileHelper.ReadModuleForceUpdated();
                if (tmpDict.ContainsKey(moduleId))
                {
                    Trace.WriteLine(moduleId + " in ModuleForceUpdated Record ", "UpgradeInterface.GetModuleUpgradeInfo");
                    retInfo.isInstalled = true;
                }
            }

            if (null == retInfo)
            {
                Trace.WriteLine("moduleId2Info not find " + moduleId + ",please call OnQueryUpgrade", "UpgradeInterface.GetModuleUpgradeInfo");
            }
            return retInfo;
        }

        /// <summary>
        /// Modules with a forced upgrade task running, mapped to their target version; created by
        /// each query, filled by ForcedUpdate and emptied by upgradeTask_Completed.
        /// </summary>
        static Dictionary<string,string> updateingModuleId2Ver;

        #endregion
    }
}
