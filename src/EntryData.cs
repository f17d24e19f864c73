/// <summary>
/// Carries an entity id and its new time as plain strings, marked serializable.
/// </summary>
[System.Serializable]
public class EntryData
{
    public string EntityId;
    public string NewTime;
}
