/// <summary>
/// Run with the id of the enchantment modifier picked in EnchantmentModifierPopup.
/// </summary>
public delegate void OnModifierSelected(string modifierId);
