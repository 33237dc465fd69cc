/*
 * Plain data holders for a sync server reply: a token plus named namespaces, each carrying an id,
 * JSON data, version, update flag and error text.
 */
using System.Collections.Generic;

public class SyncServerResponse
{
	public Dictionary<string, SyncServerNamespace> _embedded;
	public string _token;
}

public class SyncServerNamespace
{
	public string uuid;
	public Dictionary<string, object> jsonData;
	public string versionKey;
	public int versionValue;
	public bool updated;
	public string error;

	public SyncServerNamespace(){}
}
