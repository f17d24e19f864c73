/*
 * Serializable component data holding parallel Keys and Values string arrays.
 */
using System;

[Serializable]
public class LocalizationComponent : BaseComponent
{
    public string[] Keys;
    public string[] Values;
}
