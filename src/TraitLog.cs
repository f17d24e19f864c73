/// <summary>
/// One trait (ability) fired in combat; CombatManager keeps a list of them that nothing reads yet.
/// </summary>
public class TraitLog
{
}
