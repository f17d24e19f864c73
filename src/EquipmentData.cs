/*
 * Serializable holder of two public string fields, with no behavior of its own.
 */
using System;

[Serializable]
public class EquipmentData
{
	public string EquipmentCollection;

	public string TraitUnlock;
}
