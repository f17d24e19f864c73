/*
 * Represents a social-network user with names, profile data and account link, parsed from a
 * Hashtable or JSON and written back to JSON.
 */
using System.Collections;
using System.Collections.Generic;

public class SocialNetworkUser
{
	//id of the platform this user is on.  always 1 for right now (we're just facebook)
	public int PlatformID	{get;set;}
	
	//users actual id on the platform
	public string PlatformUserID{get;set;}
	
	//account id in our system
	public string AccountId  {get;set;}

	public string FirstName	{get;set;}
	
	public string LastName	{get;set;}
	
	public string FullName {get;set;}
	
	public string ProfileUrl {get;set;}
	
	public bool Installed	{get; set;}
	
	public string Gender {get;set;}
	
	public string Locale {get;set;}
	
	public double CacheDate {get;set;}
	
	/// <summary>
	/// Both picture properties build a URL from PlatformUserID and differ only in the requested
	/// size, 200 or 100 pixels square.
	/// </summary>
	public string PicUrlHighRez
	{
		get
		{
			return "http://graph.facebook.com/"+PlatformUserID+"/picture?width=200&height=200";
		}
	}
	
	public string PicUrlLowRez
	{
		get
		{
			return "http://graph.facebook.com/"+PlatformUserID+"/picture?width=100&height=100";
		}
	}
	
	/// <summary>
	/// Copies only the keys present, with direct string casts, so a non-string value throws
	/// InvalidCastException; AccountId and PlatformID are not read here.
	/// </summary>
	public static SocialNetworkUser newFromIOSHashTable(Hashtable data)
	{
		SocialNetworkUser user = new SocialNetworkUser();
	
		if(data.ContainsKey("last_name"))
		{
			user.LastName = (string)data["last_name"];
		}
		
		//first name
		if(data.ContainsKey("first_name"))
		{
			user.FirstName = (string)data["first_name"];
		}
		
		//full name
		if(data.ContainsKey("name"))
		{
			user.FullName = (string)data["name"];
		}
		
		//profile url
		if(data.ContainsKey("link"))
		{
			user.ProfileUrl = (string)data["link"];
		}
		
		//locale
		if(data.ContainsKey("locale"))
		{
			user.Locale = (string)data["locale"];
		}
		
		//gender
		if(data.ContainsKey("gender"))
		{
			user.Gender = (string)data["gender"];
		}
		
		if(data.ContainsKey("id"))
		{
			user.PlatformUserID = (string)data["id"];
		}
		
		return user;
	}
	
	/// <summary>
	/// Reads the same keys as the Hashtable version plus account_id, and platform_id is checked but
	/// not assigned, so PlatformID keeps its default after parsing.
	/// </summary>
	public static SocialNetworkUser newFromJSON(string raw)
	{
		Dictionary<string,object> data = Json.Deserialize(raw) as Dictionary<string,object>;
		
		SocialNetworkUser user = new SocialNetworkUser();
	
		if(data.ContainsKey("last_name"))
		{
			user.LastName = (string)data["last_name"];
		}
		
		//first name
		if(data.ContainsKey("first_name"))
		{
			user.FirstName = (string)data["first_name"];
		}
		
		//full name
		if(data.ContainsKey("name"))
		{
			user.FullName = (string)data["name"];
		}
		
		//profile url
		if(data.ContainsKey("link"))
		{
			user.ProfileUrl = (string)data["link"];
		}
		
		//locale
		if(data.ContainsKey("locale"))
		{
			user.Locale = (string)data["locale"];
		}
		
		//gender
		if(data.ContainsKey("gender"))
		{
			user.Gender = (string)data["gender"];
		}
		
		if(data.ContainsKey("id"))
		{
			user.PlatformUserID = (string)data["id"];
		}
		
		if(data.ContainsKey("platform_id"))
		{
		}
		
		if(data.ContainsKey("account_id"))
		{
			user.AccountId = (string)data["account_id"];
		}
		
		return user;
	}
	
	/// <summary>
	/// Writes seven fields only; link, locale, Installed and CacheDate are left out, so parsing the
	/// result back loses ProfileUrl and Locale.
	/// </summary>
	public string toJSONString()
	{
		Hashtable data = new Hashtable();
		
		data.Add("last_name", LastName);
		data.Add("first_name", FirstName);
		data.Add("id", PlatformUserID);
		data.Add("platform_id", PlatformID);
		data.Add("gender", Gender);
		data.Add("name", FullName);
		data.Add("account_id", AccountId);
		
		return Json.Serialize(data);
	}
	
	public override string ToString ()
	{
		// Example: PlatformID 1 and user id 42 named Sam produce "[SocialNetwork User 1:42] Sam "
		// followed by the large picture URL.
		string skunk = "[SocialNetwork User "+PlatformID+":"+PlatformUserID+"] "+FullName+" "+PicUrlHighRez;
		return skunk;
	}
}
