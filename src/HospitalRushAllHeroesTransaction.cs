/// <summary>
/// Asks HospitalService to rush every hero; it sends no arguments.
/// </summary>
public class HospitalRushAllHeroesTransaction : BaseTransaction {
	public HospitalRushAllHeroesTransaction() {
		Service = "HospitalService";
		Method = "RushAllHeroes";
	}

	public override void onComplete() {
	}
}
