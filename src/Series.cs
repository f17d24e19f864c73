using System;
using UnityEngine;

public class Series 
{
    public const string FOOD_VAULT = "e_building_foodcapacity";
    public const string COIN_VAULT = "e_building_coinvault";
    public const string WAREHOUSE = "e_building_upgradematerialvault";

    /// <summary>
    /// Strips a trailing numeric level, e.g. "e_building_coinvault_3" gives "e_building_coinvault";
    /// returns empty when the last part is not a number or the input is null.
    /// </summary>
    public static string GetSeriesId (string entityTemplateId)
    {
        try
        {
            string[] parts = entityTemplateId.Split('_');
            string levelString = parts[parts.Length - 1];

            int intCheck = 0;
            if (int.TryParse(levelString, out intCheck))
            {
                // Replace removes every occurrence of "_3", not just the trailing one, so "a_3_3"
                // gives "a".
                return entityTemplateId.Replace("_" + levelString, string.Empty);
            }
        }
        // If they changed the Static Id Format, the code above would throw an exception.
        catch (Exception) { /* don't care */ }
        // Returned both for non-numeric suffixes and for any exception, such as a null id.
        return string.Empty;
    }
}
