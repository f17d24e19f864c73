/// <summary>
/// Carries the sender, trait and proc; proc "Critical" marks critical.
/// </summary>
public class CombatSequenceParams
{
	public string Sender;
	public TraitComponent Trait;
	public string Proc;

	public CombatSequenceParams()
	{
	}
	
	public bool IsCritical
	{
		get { return Proc == "Critical"; }
	}
}
