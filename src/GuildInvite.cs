/*
 * Holds one user id, read from the server's "id" field, defaulting to null.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

[System.Serializable]
public class GuildInvite
{
    public string UserId;

    public void loadFromServerObject(Dictionary<string, object> data)
    {
        UserId = DictionaryExtensions.SafeGetString(data, "id", null);
    }
}
