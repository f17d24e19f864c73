using System.Collections.Generic;

/// <summary>
/// What enchanting an item takes: the material rarity and how much of it.
/// </summary>
[System.Serializable]
public class EnchantmentMaterialData
{
	public string Rarity;
	public int Amount;

	public static EnchantmentMaterialData Load(Dictionary<string, object> data)
	{
		EnchantmentMaterialData material = new EnchantmentMaterialData();
		material.Rarity = data.SafeGetString("Rarity", null);
		material.Amount = data.SafeGetInt("Amount", 0);
		return material;
	}
}
