/*
 * Builds one POST to the server's inventoryReport endpoint. The body describes the session and
 * device: session and user ids, device identifiers, locale, client platform, version fields and
 * device model. The body is written as JSON and then passed through Zip before being sent.
 */
using System.Collections.Generic;
using JsonFx.Json;
using UnityEngine;

public class InventoryReportingManager
{
	public InventoryReportingManager()
	{
	}

	public void Report()
	{
		JSONHTTPRequest wr = new JSONHTTPRequest(GameConstants.BASE_SERVER_URL + "inventoryReport");
		wr.IsPost = true;

		Dictionary<string, object> rawPost = new Dictionary<string, object>();
		rawPost.Add("ManifestVersion", GameConstants.MANIFEST_VERSION);
		rawPost.Add("SessionId", GameState.SessionId);
		rawPost.Add("Userid", GameState.Authentication.PlatformUserId);
		rawPost.Add("DeviceId", GameConstants.deviceUniqueIdentifier);
		rawPost.Add("DeviceAdvertisingIdentifier", GameConstants.deviceAdvertisingIdentifier);
		rawPost.Add ("LocaleCode", Language.CurrentLanguage().ToString());

		// Kindle builds send the fixed label "Kindle" instead of Unity's runtime platform name.
		if (GameConstants.IS_KINDLE)
			rawPost.Add ("ClientPlatform", "Kindle");
		else
			rawPost.Add ("ClientPlatform", Application.platform.ToString());
		
		rawPost.Add("FirstSession", GameConstants.FIRST_SESSION.ToString());
		rawPost.Add("AppVersion", GameConstants.APP_VERSION);
		rawPost.Add("LogicalVersion", GameConstants.LOGICAL_VERSION);
		rawPost.Add("DeviceModel", SystemInfo.deviceModel);
		
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		JsonWriter jw = new JsonWriter(sb);
		jw.Write(rawPost);
		string rawJSON = sb.ToString();
		
		// The request body is the output of the Zip string extension, not the plain JSON text.
		wr.Bytes = rawJSON.Zip();
		
		// Report attaches no handler for the response before performing the request.
		wr.Perform();
	}
}
