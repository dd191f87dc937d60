/*
 * Sends one POST with the app id, language, sku, three check flags and the caller's
 * module-to-version map as JSON, and reads a JSON answer. A missing or non-zero "code" fails the
 * task with that code and the server's "msg". Otherwise every module listed in the answer gets the
 * version the caller sent for it. The full set then replaces the web module record, which
 * DownloadInstallTask later reads. The answer's auto-upgrade flag is kept in IsAutoUpgrade, and
 * the number of modules returned is sent as a tracking event.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Syromex.UpgradeWrap.Helpers;

namespace Syromex.UpgradeWrap.Tasks
{
	/// <summary>
	/// Asks the upgrade server which of the modules have a newer version, and keeps the answer as the module record.
	/// </summary>
	class WASNewUpgradeTask : AsyncTask
	{
		/// <summary>
		/// The upgrade query address; the setting "UpgradeQueryUrl" points it elsewhere.
		/// </summary>
		public const string DefaultQueryUrl = "https://upgrade-api.syromex.example/v1/upgrade/query";

		private readonly string appId;
		private readonly string language;
		private readonly string sku;
		private readonly Dictionary<string, string> moduleId2Ver;
		private readonly int timeOutSec;
		private readonly bool checkForce;
		private readonly bool checkAuto;
		private readonly bool checkNormal;

		public WASNewUpgradeTask(string appId, string language, string sku, Dictionary<string, string> moduleId2Ver, int timeOutSec, bool checkForce, bool checkAuto, bool checkNormal)
		{
			this.appId = appId;
			this.language = language;
			this.sku = sku;
			this.moduleId2Ver = moduleId2Ver;
			this.timeOutSec = timeOutSec;
			this.checkForce = checkForce;
			this.checkAuto = checkAuto;
			this.checkNormal = checkNormal;
		}

		/// <summary>
		/// Whether the server allows the automatic update form.
		/// </summary>
		public bool IsAutoUpgrade { get; private set; }

		/// <summary>
		/// Read on every access, so an empty or absent setting always falls back to the default
		/// address.
		/// </summary>
		public static string QueryUrl
		{
			get
			{
				string url = ConfigurationManager.AppSettings["UpgradeQueryUrl"];
				return string.IsNullOrEmpty(url) ? DefaultQueryUrl : url;
			}
		}

		protected override bool OnWork(object workUserState)
		{
			var request = new
			{
				app_id = appId,
				language = language,
				sku = sku,
				check_force = checkForce,
				check_auto = checkAuto,
				check_normal = checkNormal,
				modules = moduleId2Ver
			};
			HttpWebRequest web = (HttpWebRequest)WebRequest.Create(QueryUrl);
			web.Method = "POST";
			web.ContentType = "application/json";
			// One value bounds both getting a response and each read or write of the streams.
			web.Timeout = timeOutSec * 1000;
			web.ReadWriteTimeout = timeOutSec * 1000;
			byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(request));
			using (Stream stream = web.GetRequestStream())
			{
				stream.Write(body, 0, body.Length);
			}
			string answer;
			using (var response = (HttpWebResponse)web.GetResponse())
			using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
			{
				answer = reader.ReadToEnd();
			}
			JObject json = JObject.Parse(answer);
			// A reply without a numeric "code" becomes -1 and so fails, e.g. {"msg":"busy"} gives
			// ErrorCode -1 and ErrorText "busy".
			int code = (int?)json["code"] ?? -1;
			if (code != 0)
			{
				ErrorCode = code;
				ErrorText = (string)json["msg"];
				return false;
			}
			var id2Info = new Dictionary<string, ModuleUpgradeInfo>();
			foreach (var info in json["modules"].ToObject<List<ModuleUpgradeInfo>>())
			{
				string current;
				// A returned module the caller did not send gets a null current_version.
				moduleId2Ver.TryGetValue(info.module_id, out current);
				info.current_version = current;
				// A module listed twice keeps its last entry.
				id2Info[info.module_id] = info;
			}
			RecordFileHelper.WriteWebModuleUpdatedInfo(id2Info);
			// Only an explicit 1 turns it on; an absent field or any other number leaves it false.
			IsAutoUpgrade = (int?)json["is_auto_upgrade"] == 1;
			UpgradeGATracker.Instance.TrackEvent("Update_Behaviour", "Query", id2Info.Count.ToString(), null);
			return base.OnWork(workUserState);
		}
	}
}
