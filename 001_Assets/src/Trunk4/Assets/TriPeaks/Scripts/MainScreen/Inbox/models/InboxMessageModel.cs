/*
 * Holds one inbox message as the server sends it and provides static getters that pull single
 * fields out of its data JSON. Each getter returns null for a null model. It parses data with
 * MiniJSON into a string-keyed dictionary on every call, looks up one fixed key and returns that
 * value's ToString text, or null when the key is absent. GetCSMsgData takes its key from the
 * caller and returns the raw parsed value.
 */
using System.Collections.Generic;
using MiniJSON;



/// <summary>
/// {
///     msgId : '',
///     userId : '',
///     timestamp : '', 
///     type : 'invite' | 'recommend' | 'pending_request' | 'request' | 'request_confirm' | 'reject' | 'generic' | 'gift' | 'gift_thank' | ???,
///     archive : false,
///     status : '' | 'unread' | 'read',
///     data : JSON string (according to message type),
/// }
/// </summary> 
public class InboxMessageModel : GAEMetaDataModel
{
	public static int MAX_NUM_INBOX_MSG =100;
    public InboxMessageModel() { }

	/// <summary>
	/// msgId is what the message classes pass to InboxNetwork.DeleteMsg when a message is
	/// dismissed.
	/// </summary>
	public string msgId;
	public string userId;
	public string timestamp;
	public string type;							// 'invite' | 'recommend' | 'pending_request' | 'request' | 'request_confirm' | 'reject' | 'generic' | 'gift' | 'gift_thank' | ???,
	public bool archive;
	public string status;						// '' | 'unread' | 'read',
	/// <summary>
	/// Each getter below parses this string again and nothing is cached, so every call pays for a
	/// full parse; keep the result when a value is needed repeatedly.
	/// </summary>
	public string data;							// JSON string (according to message type),
    
    /// <summary>
    /// userName and picld is for data.userId
    /// </summary>
    public static string GetUserId(InboxMessageModel msgModel)
    {
        // A null model returns null before any parsing.
        if(msgModel == null) return null;
        
		Dictionary<string, object> msgData = null;
        // data must hold a JSON object at its top level; an array or plain value would make this
        // cast throw.
        msgData = (Dictionary<string, object>)Json.Deserialize(msgModel.data);
        
		string userId = null;
		object val = null;
        // TryGetValue leaves val null when the key is missing, and a JSON null also gives null, so
        // callers cannot tell the two cases apart.
        msgData.TryGetValue("userId", out val);
		if(val != null)
			userId = val.ToString();
        
		return userId;
    }

    /// <summary>
    /// userName and picld is for data.userId
    /// </summary>
    public static string GetIAPId(InboxMessageModel msgModel)
    {
        if (msgModel == null) return null;

		Dictionary<string, object> msgData = null;
        msgData = (Dictionary<string, object>)Json.Deserialize(msgModel.data);
        
		string iapId = null;
		object val = null;
        msgData.TryGetValue("iapId", out val);
		if(val != null)
			iapId = val.ToString();
	
		return iapId;
    }


    /// <summary>
    /// userName and picld is for data.userId
    /// </summary>
    public static string GetUserPicId(InboxMessageModel msgModel)
    {
        if (msgModel == null) return null;

		Dictionary<string, object> msgData = null;
        msgData = (Dictionary<string, object>)Json.Deserialize(msgModel.data);
        
		string picId = null;
		object val = null;
        msgData.TryGetValue("picId", out val);
		if(val != null)
			picId = val.ToString();
	
		return picId;
    }

    public static string GetUserFbId(InboxMessageModel msgModel)
    {
        if (msgModel == null) return null;

        //fb id can be null because user currently is not linked to fb
		Dictionary<string, object> msgData = null;
        msgData = (Dictionary<string, object>)Json.Deserialize(msgModel.data);
        
		string facebookId = null;
		object val = null;
        msgData.TryGetValue("facebookId", out val);
		if(val != null)
			facebookId = val.ToString();
	
		return facebookId;
    }

    public static string GetUserName(InboxMessageModel msgModel)
    {
        if (msgModel == null) return null;

		Dictionary<string, object> msgData = null;
        msgData = (Dictionary<string, object>)Json.Deserialize(msgModel.data);
        
		string userName = null;
		object val = null;
        msgData.TryGetValue("userName", out val);
		if(val != null)
			userName = val.ToString();
	
		return userName;
    }

    /// <summary>
    /// GetBundleId/receiptID/userName is for gift/gift_thank
    /// </summary>
    public static string GetBundleId(InboxMessageModel msgModel)
    {
        if (msgModel == null) return null;

		Dictionary<string, object> msgData = null;
        msgData = (Dictionary<string, object>)Json.Deserialize(msgModel.data);
        
		string iapId = null;
		object val = null;
        // Reads "iapId", the same key as GetIAPId, so both getters return the same value for a
        // message.
        msgData.TryGetValue("iapId", out val);
		if(val != null)
			iapId = val.ToString();
	
		return iapId;
    }

    public static string GetReceiptId(InboxMessageModel msgModel)
    {
        if (msgModel == null) return null;

		Dictionary<string, object> msgData = null;
        msgData = (Dictionary<string, object>)Json.Deserialize(msgModel.data);
        
		string receiptEventId = null;
		object val = null;
        msgData.TryGetValue("receiptId", out val);
		if(val != null)
			receiptEventId = val.ToString();
	
		return receiptEventId;
    }

   //clubModel

    public static string GetClubName(InboxMessageModel msgModel)
    {
        // The club getters follow the same pattern as the user getters, with only the key changed.
        if (msgModel == null) return null;

		Dictionary<string, object> msgData = null;
        msgData = (Dictionary<string, object>)Json.Deserialize(msgModel.data);
        
		string clubName = null;
		object val = null;
        msgData.TryGetValue("clubName", out val);
		if(val != null)
			clubName = val.ToString();
        
		return clubName;
    }

	public static string GetClubId(InboxMessageModel msgModel)
	{
		if (msgModel == null) return null;
		
		Dictionary<string, object> msgData = null;
		msgData = (Dictionary<string, object>)Json.Deserialize(msgModel.data);
		
		string clubId = null;
		object val = null;
		msgData.TryGetValue("clubId", out val);
		if(val != null)
			clubId = val.ToString();
		
		return clubId;
	}

    /// **************** Thank messages ***********
    public static string GetThankId(InboxMessageModel msgModel)
    {
        if (msgModel == null) return null;

		Dictionary<string, object> msgData = null;
        msgData = (Dictionary<string, object>)Json.Deserialize(msgModel.data);
        
		string thankId = null;
		object val = null;
        msgData.TryGetValue("thankId", out val);
		if(val != null)
			thankId = val.ToString();

		return thankId;
    }

    /// **************** CS_MSG ***********
    public static object GetCSMsgData(InboxMessageModel msgModel, string fieldName)
    {
        if (msgModel == null) return null;
		Dictionary<string, object> msgData = null;
        msgData = (Dictionary<string, object>)Json.Deserialize(msgModel.data);
        
		object thankId = null;
        // Unlike the other getters this returns the parsed value unconverted, so a nested object
        // comes back as a dictionary and an array as a list, and the caller must cast it.
        msgData.TryGetValue(fieldName, out thankId);

		return thankId;
    }
}
