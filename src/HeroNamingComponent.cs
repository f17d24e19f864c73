using UnityEngine;

/// <summary>
/// The name lists heroes are named from: first names by sex ("MaleFirstNames",
/// "FemaleFirstNames") and family names ("LastNames").
/// </summary>
public class HeroNamingComponent : BaseComponent
{
	public string[] MaleFirstNames = new string[0];
	public string[] FemaleFirstNames = new string[0];
	public string[] LastNames = new string[0];

	/// <summary>
	/// A random first name for the sex ("Male"/"Female") and a random family name.
	/// </summary>
	public string GetRandomFullName(string sex)
	{
		string[] firstNames = sex == "Female" ? FemaleFirstNames : MaleFirstNames;
		string first = Pick(firstNames);
		string last = Pick(LastNames);
		if (string.IsNullOrEmpty(first))
		{
			return last ?? string.Empty;
		}
		if (string.IsNullOrEmpty(last))
		{
			return first;
		}
		return first + " " + last;
	}

	protected static string Pick(string[] names)
	{
		if (names == null || names.Length == 0)
		{
			return null;
		}
		return names[Random.Range(0, names.Length)];
	}
}
