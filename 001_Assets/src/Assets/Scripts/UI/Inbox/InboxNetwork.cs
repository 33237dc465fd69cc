/*
 * Wraps the inbox HTTP calls, fetching a page of messages and deleting messages, through the
 * generic Request. Request returns a NO_INTERNET error without a call when the device reports no
 * connectivity. Otherwise it sends the request through GAENetwork and turns transport failures and
 * non-success meta info into a GAENetworkError. The handler gets a model with a null error, or a
 * null model with an error.
 */
using System.Collections.Generic;
using UnityEngine;

public class InboxNetwork
{
	private static InboxNetwork inst;
	/// <summary>
	/// The setter lets the shared instance be replaced.
	/// </summary>
	public static InboxNetwork Inst {
		get 
		{
			if (inst == null) {
				inst = new InboxNetwork();
			}

			return inst;
		}
		set {
			inst = value;
		}
	}
	private static string INBOX_BASE_URL = "inbox";

	public InboxNetwork ()
	{
	}

	public void GetMsgList(string uuid, Delegates.Action<InboxPagingModel, GAENetworkError> handler, int limit = 25)
	{
		string localVer = TriPeaksRalteroApp.GetAppVersion ().ToString ();
		// Example: uuid "u1" with the default limit gives "inbox?userId=u1&limit=25&ver=" followed
		// by the app version.
		string url = INBOX_BASE_URL +  "?userId=" + uuid + "&limit=" + limit +"&ver="+localVer;
		// The signature travels separately from the url; DeleteMsg sends none.
		string signature = "/tripeaks/" + INBOX_BASE_URL;
		Request<InboxPagingModel> (url, null, handler, signature);
	}

	public void DeleteMsg(string userId_, string msgId, Delegates.Action<GAEMetaDataModel, GAENetworkError> handler = null)
	{
		Dictionary<string, object> body = new Dictionary<string, object> ();
		body.Add ("userId", userId_);
		// A single id is sent under the plural "msgIds" key.
		body.Add ("msgIds", msgId);
		Request<GAEMetaDataModel> (INBOX_BASE_URL + "/delete", body, handler);
	}		

	public void Request<T>(string url, Dictionary<string, object> body, Delegates.Action<T, GAENetworkError> handler = null, string signature = null) where T : GAEMetaDataModel
	{	
		if (Application.internetReachability == NetworkReachability.NotReachable) 
		{
			GAENetworkError error = new GAENetworkError (GAENetworkError.NO_INTERNET, null);
			if (handler != null)
				handler ((T)null, error);
			return;
		}
		GAENetwork.Inst.NetworkRequestV2<T> (url, body, (BaseNetworkResponse response) =>
		{
			if (!response.success) 
			{
				// Transport failures are reported before the handler is called; meta info errors
				// below are not.
				GAENetworkError error = new GAENetworkError(response.error, response.response == null ? null : response.response.ToString());
				error.Report ();
				if (handler != null)
					handler ((T) null, error);
				return;
			}

			// The cast assumes the response object is a T.
			T model = (T) response.response;

			// meta_info.status has something other than "success"
			GAENetworkError metaError = GAENetworkError.TryCreateFromMetaInfo(model);
			if (metaError != null)
			{
				if (handler != null)
					handler((T)null, metaError);
				return;
			} 

			if (handler != null)
				handler (model, null);

		}, new float[] { 10f }, signature);
	}
}
