/*
 * Disabled persistence fallback: Init runs the callback at once so startup proceeds, reads return
 * null, and writes are ignored.
 */
using UnityEngine;

public class DefaultExtPersistManager : IExtPersistManager
{
	public DefaultExtPersistManager()
	{
	}
	
	public void Init(Callback call)
	{
		call();
	}
	
	public bool IsEnabled()
	{
		return false;
	}
	
	public string getProperty(string key)
	{
		return null;
	}
	
	public void setProperty(string key, string val)
	{
		//NOP
	}
}
