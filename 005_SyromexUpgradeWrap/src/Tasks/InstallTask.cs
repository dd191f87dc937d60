/*
 * Installs a set of downloaded module packages one after another, showing simulated progress and
 * sending telemetry for each. OnWork first tries to start a Windows install helper service, then
 * runs a one-second timer that raises progress by one point per tick while every module in the
 * id-to-info map is installed, with one fixed module id kept for last. Install reads the package
 * path and version from a params file, reports a begin event, asks the service through
 * ClientSocket to run the package and, if no process id comes back, launches the package itself.
 * It then waits for that process to exit and reports the result. The task succeeds if at least one
 * package got a process.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Threading;
using Syromex.UpgradeWrap.Helpers;
using Syromex.UpgradeWrap.Tasks;

namespace Syromex.UpgradeWrap.Tasks
{
	class InstallTask : AsyncTask
	{
	 
		/// <summary>
		/// Passed unchanged to ClientSocket.RequestService for each package.
		/// </summary>
		private string portPath;
		private string packageDir;
		private Dictionary<string, ModuleUpgradeInfo> m_id2UpgradeInfo;
		/// <summary>
		/// Advanced by the timer callback and reset to 0 at the start of every OnWork.
		/// </summary>
		private int cacheProgress = 0;

		public InstallTask(string portPath, string packageDir, Dictionary<string, ModuleUpgradeInfo> id2UpgradeInfo)
		{
			this.portPath = portPath;
			this.packageDir = packageDir;
			this.m_id2UpgradeInfo = id2UpgradeInfo;
		}

		void StartService()
		{
			try
			{
				using (ServiceController serviceController = new ServiceController("Syromex InstallAssist"))
				{
					// Only a stopped service is started, and only by an administrator, followed by
					// a 3000 ms wait; the non-admin and already-running cases each send a tracker
					// event instead.
					if (serviceController.Status.Equals(ServiceControllerStatus.Stopped))
					{
						if (OSHelper.IsAdministrator())
						{
							serviceController.Start();
							Sleep(3000);
						}
						else
						{
							UpgradeGATracker.Instance.TrackEvent("Update_Behaviour", "ServiceCheck_Install", "0", null);
							System.Diagnostics.Trace.WriteLine("user not Is Administrator", "InstallTask.StartService");
						}
					}
					else
					{
						UpgradeGATracker.Instance.TrackEvent("Update_Behaviour", "ServiceCheck_Install", "1", null);
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure, including a missing service, is only traced, so the install goes on
				// without the service.
				System.Diagnostics.Trace.WriteLine("Exception", "InstallTask.StartService");
			}
		}

		protected override bool OnWork(object workUserState)
		{
			bool IsSucess = false;

			OnProgress(0);
			StartService();
		
			bool bInstallOne = false;
			TimerCallback callback_timer = new TimerCallback(SimulationProgress);
			cacheProgress = 0;
			// First tick after 1 ms, then one every 1000 ms on a pool thread while the installs
			// run, raising simulated progress by one point per tick.
			Timer timer = new Timer(callback_timer, this, 1, 1000);

			try
			{
				ModuleUpgradeInfo toolkitInfo = null;
				foreach (var moduleUpgrade in m_id2UpgradeInfo)
				{
					// The module with this fixed id is held back and installed after all others;
					// the rest follow the map's enumeration order.
					if (string.Compare(moduleUpgrade.Key, "com.syromex.drfonewin.toolkit") == 0)
					{
						toolkitInfo = moduleUpgrade.Value;
						continue;
					}

					Install(moduleUpgrade.Value, ref bInstallOne);
				}

				if (toolkitInfo != null)
				{
	               Install(toolkitInfo, ref bInstallOne);
				}
			}
			finally
			{
				// Disposed whatever an install throws, so no progress is reported after the task ends.
				timer.Dispose();
			}
			// Once the timer is stopped progress jumps to 98 and then 100; the result is true only
			// if some install obtained a process.
			OnProgress(98);
			Sleep(200);
			if (bInstallOne)
				IsSucess = true;
			OnProgress(100);
			return IsSucess;
		}

		void Install(ModuleUpgradeInfo info, ref bool bInstallOne)
		{
			int dwProcessId = 0;
			string install_start_time;
			string install_end_time;
			// The params map is cleared and reloaded from the file for every module; a module id
			// absent from it makes the indexer throw, which ends the whole run in DoWork's catch.
			UpgradeWasHelpers.DownloadParamsDict.Clear();
			string cfgPath = System.IO.Path.Combine(RecordFileHelper.AppIdPath, "UpgradeParams.cfg");

			UpgradeWasHelpers.ReadUpgradeParamsJson(cfgPath);
			DownloadParams downloadParams = UpgradeWasHelpers.DownloadParamsDict[info.module_id];
			string packagePath = downloadParams.LocadPath;

			install_start_time = DateTime.Now.ToString("yyyyMMddHHmmss");
			CheckUpgradeFile checkUpgradeFile = UpgradeWasHelpers.ReadCheckUpgradeFileToJson(downloadParams.Path);
			ReportParams reportParams = new ReportParams();
			reportParams.SetParams(checkUpgradeFile);

			Dictionary<string, object> updateParamsDict = new Dictionary<string, object>();
			updateParamsDict.Add("product_id", reportParams.pid);
			updateParamsDict.Add("old_version", downloadParams.Version);
			updateParamsDict.Add("new_version", reportParams.version);
			// Force-upgrade is true only for the exact strings "true" or "1".
			updateParamsDict.Add("is_force_upgrade", checkUpgradeFile.is_force == "true" || checkUpgradeFile.is_force == "1");
			updateParamsDict.Add("is_silence_upgrade", false);
			updateParamsDict.Add("is_full_pkg_upgrade", true);
			updateParamsDict.Add("upgrader_error", 0);
			updateParamsDict.Add("pver", downloadParams.Version);
			updateParamsDict.Add("pid", reportParams.pid);
			UpgradeWasHelpers.UpdateUpgradeValues(updateParamsDict);

			Dictionary<string, object> WasDict = new Dictionary<string, object>();
			WasDict.Add("install_status", "begin");
			WasDict.Add("is_roll_back_upgrade", false);
			UpgradeWasHelpers.SensorsTrace("upgrader_install", WasDict);


			// A missing or empty package skips the module: ErrorText is set, but no finish
			// telemetry is sent and bInstallOne stays unchanged.
			if (System.IO.File.Exists(packagePath))
			{
				var fileinfo = new System.IO.FileInfo(packagePath);
				if (fileinfo.Length <= 0)
				{
					ErrorText = info.module_id + " download size is <= 0";
					System.Diagnostics.Trace.WriteLine(info.module_id + " download size is <= 0", "InstallTask.Package");
					return;
				}
			}
			else
			{
				ErrorText = info.module_id + " File not Exists";
				System.Diagnostics.Trace.WriteLine(info.module_id + " File not Exists", "InstallTask.Package");
				return;
			}
			try
			{
			
				System.Diagnostics.Trace.WriteLine("packagePath = " + packagePath, "InstallTask.Install");
				System.Diagnostics.Trace.WriteLine("info.installArguments = " + info.installArguments, "InstallTask.Install");
				System.Diagnostics.Trace.WriteLine("portPath = " + portPath, "InstallTask.Install");
				// A positive id means the service launched the installer; an exception leaves
				// dwProcessId at 0 and falls through to the direct launch below.
				dwProcessId = ClientSocket.RequestService(packagePath, info.installArguments, portPath);
				System.Diagnostics.Trace.WriteLine("dwProcessId = " + dwProcessId, "InstallTask.Install");
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Service install error:" + ex.ToString() + ",it will run package ", "InstallTask.RequestService");
				ErrorText = ex.ToString();
			}
			finally
			{
				if (dwProcessId <= 0)
				{
					// When not running as administrator, InstallCancelTop is raised with the
					// task's user state before the package is launched directly.
					if (!OSHelper.IsAdministrator())
					{
						if (InstallCancelTop != null)
						{
							AsyncTaskCompletedEventArgs ee = new CAsyncTaskCompletedEventArgs(this, userState, true, status,
								errorCode, errorText, error);
							InstallCancelTop(this, ee);
						}
					}

					System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo(packagePath);

					startInfo.CreateNoWindow = true;
					startInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
					startInfo.UseShellExecute = true;
					// Install arguments are passed only when running as administrator; otherwise
					// the package starts with no arguments.
					if (OSHelper.IsAdministrator())
					{
						startInfo.Arguments = info.installArguments;
					}
					var proc = System.Diagnostics.Process.Start(startInfo);
					OSHelper.SetForegroundWindow(proc.MainWindowHandle);
					dwProcessId = proc.Id;
				}
			}

			if (dwProcessId > 0)
			{
				int i = 8;
				try
				{
					// Polls every 100 ms until the process has exited; GetProcessById throws once
					// the process is gone, and the empty catch ends the wait the same way.
					while (true)
					{
						var proc = System.Diagnostics.Process.GetProcessById(dwProcessId);

						if (proc != null && !proc.HasExited)
						{
							i--;
							Sleep(100);
							continue;
						}
						break;
					}
				}
				catch (System.Exception e)
				{
				}
				install_end_time= DateTime.Now.ToString("yyyyMMddHHmmss");
				InstallDataReport(install_start_time, install_end_time, downloadParams,info.module_id,true);
				// After the success telemetry, listeners get the module's ModuleUpgradeInfo as the
				// user state.
				if (InstallItemCompleted != null)
				{
					AsyncTaskCompletedEventArgs ee = new CAsyncTaskCompletedEventArgs(this, info, true, status,
						errorCode, errorText, error);
					InstallItemCompleted(this, ee);
				}
				bInstallOne = true;

				// Desktop icons are refreshed only after the module with the fixed id is
				// installed.
				if (info != null && info.module_id == "com.syromex.drfonewin.toolkit")
				{
					RefreshDesktopIcon();
				}
			}
			else
			{
				install_end_time = DateTime.Now.ToString("yyyyMMddHHmmss");
				InstallDataReport(install_start_time, install_end_time, downloadParams, info.module_id, false);
				ErrorText = "dwProcessId <= 0";
				System.Diagnostics.Trace.WriteLine(" dwProcessId <= 0", "InstallTask.PerformInstall");
			}

		}
		// 是否管理员身份运行  
		public static bool IsAdminUser
		{
			// True when the current Windows identity is in the built-in Administrators role; here
			// it is only written into trace text.
			get
			{
				System.Security.Principal.WindowsIdentity wid = System.Security.Principal.WindowsIdentity.GetCurrent();
				System.Security.Principal.WindowsPrincipal wp = new System.Security.Principal.WindowsPrincipal(wid);
				return wp.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
			}
		}
		#region 更新图标
		[System.Runtime.InteropServices.DllImport("shell32.dll", EntryPoint = "SHChangeNotify")]
		public static extern void SHChangeNotify(uint wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);

		/// <summary>
		/// 刷新桌面图标显示
		/// </summary>
		public void RefreshDesktopIcon()
		{
			try
			{
				System.Diagnostics.Trace.WriteLine("Start RefreshDesktopIcon" + IsAdminUser) ;
				SHChangeNotify(0x08000000, 0x0000, IntPtr.Zero, IntPtr.Zero);
				System.Diagnostics.Trace.WriteLine("RefreshDesktopIcon Completed" + IsAdminUser);
			}
			catch (Exception exp)
			{
				System.Diagnostics.Trace.WriteLine("RefreshDesktopIcon failed " + exp.Message);
			}
		}
		#endregion 
		void InstallDataReport(string installStartTime,string installEndTime,DownloadParams downloadParams, string module_id,bool isSuccess)
		{
			try
			{
				Dictionary<string, object> WasDict = new Dictionary<string, object>();
				WasDict.Add("install_status", "finish");
				WasDict.Add("is_roll_back_upgrade", false);
				// On failure the shared upgrade values get upgrader_error 1 before the finish
				// event is sent.
				if (!isSuccess) {
					Dictionary<string, object> updateParamsDict = new Dictionary<string, object>();
					updateParamsDict.Add("upgrader_error", 1);
					UpgradeWasHelpers.UpdateUpgradeValues(updateParamsDict);
				}
				UpgradeWasHelpers.SensorsTrace("upgrader_install", WasDict);

			
				CheckUpgradeFile checkUpgradeFile = UpgradeWasHelpers.ReadCheckUpgradeFileToJson(downloadParams.Path);
				ReportParams reportParams = new ReportParams();
				reportParams.SetParams(checkUpgradeFile);
				startUpdateParams updateparams = new startUpdateParams();
				updateparams.CurrentVersion = downloadParams.Version;
				updateparams.CfgPath = downloadParams.Path;
				updateparams.Lang = "";
				updateparams.NewVersion = checkUpgradeFile.version;
				// The fixed module installs into the application's startup folder; any other
				// module goes under an Addins subfolder named by InstallLoadPath.
				if (module_id == "com.syromex.drfonewin.toolkit")
				{
					updateparams.InstallPath = System.Windows.Forms.Application.StartupPath;
					updateparams.ProductName = "DrFone.Toolkit";
				}
				else
				{
					updateparams.InstallPath = System.Windows.Forms.Application.StartupPath + "\\Addins\\" + UpgradeWasHelpers.InstallLoadPath(module_id);
					updateparams.ProductName = "DrFone." + UpgradeWasHelpers.InstallLoadPath(module_id);
				}
				reportParams.installStart = installStartTime;
				reportParams.installEnd = installEndTime;
				reportParams.install_params = updateparams.toString();
				UpgradeWasHelpers.DataReport(reportParams);
			}
			catch (Exception ex)
			{
				// Reporting errors are only traced, so telemetry cannot fail the install.
				System.Diagnostics.Trace.WriteLine("Error reporting installation data !", "InstallTask.InstallDataReport");
			}
		}

			private void SimulationProgress(object obj)
			{
				// Progress stops at 97 from the timer, so the 98 and 100 that OnWork reports stay
				// the last values.
				cacheProgress++;
				if (cacheProgress < 98)
					OnProgress(cacheProgress);
			}

		/// <summary>
		/// Raised once for each package that obtained a process, with that module's info as the
		/// user state.
		/// </summary>
		public event AsyncTaskCompletedEventHandler InstallItemCompleted;
		/// <summary>
		/// Raised only when the service gave no process id and the user is not an administrator,
		/// just before the direct launch.
		/// </summary>
		public event AsyncTaskCompletedEventHandler InstallCancelTop;

	}
}
