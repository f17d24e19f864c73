// Stand-in for the MiniJSON plug-in's copy in the global namespace (the files that call Json without importing MiniJSON): the same reader and writer.
public static class Json
{
	public static object Deserialize(string json)
	{
		return MiniJSON.Json.Deserialize(json);
	}

	public static string Serialize(object obj)
	{
		return MiniJSON.Json.Serialize(obj);
	}
}
