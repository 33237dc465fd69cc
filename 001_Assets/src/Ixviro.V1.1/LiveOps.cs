using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;
using UnityEngine.Networking;

namespace Ixviro.V1_1
{
	// The live-ops data the game downloads. fullEncoded: its payloads come compressed (Signature decompresses them).
	// dataUrl: where the day's data is fetched (none set: nothing is fetched); its "version" is the version in use.
	public class LiveOps : MonoBehaviour
	{
		public static bool fullEncoded;
		public static LiveOps sInst;

		public GameEnvironment gameEnvironment;
		public string dataUrl = string.Empty;

		string currentVersion = string.Empty;
		string downloadedDay;

		void Awake()
		{
			if (sInst == null)
			{
				sInst = this;
			}
		}

		void OnDestroy()
		{
			if (sInst == this)
			{
				sInst = null;
			}
		}

		public string GetCurrentVersion()
		{
			return currentVersion;
		}

		// the day's download; force: again even if today's data is in
		public void StartDownloadData(bool force)
		{
			string today = DateTime.UtcNow.ToString("yyyyMMdd");
			if ((!force && downloadedDay == today) || string.IsNullOrEmpty(dataUrl))
			{
				return;
			}
			downloadedDay = today;
			StartCoroutine(DoDownloadData());
		}

		IEnumerator DoDownloadData()
		{
			UnityWebRequest request = UnityWebRequest.Get(dataUrl);
			yield return request.SendWebRequest();
			if (!string.IsNullOrEmpty(request.error))
			{
				TPL.Warn("live-ops download failed: " + request.error, TPL.Topic.LIVEOPS);
				downloadedDay = null;
				yield break;
			}
			Dictionary<string, object> data = Json.Deserialize(request.downloadHandler.text) as Dictionary<string, object>;
			object version;
			if (data != null && data.TryGetValue("version", out version) && version != null)
			{
				currentVersion = version.ToString();
			}
		}
	}
}
