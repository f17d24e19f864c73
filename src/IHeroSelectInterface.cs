/// <summary>
/// What a popup that picks heroes through QuestHeroSelectPopup offers it.
/// </summary>
public interface IHeroSelectInterface
{
	void AssignHero(string heroId, int index, QuestHeroSelectItem selectedItem);

	bool CanAssignMore();

	string[] CurrentSelectedHeroes();

	HeroSelectIconType GetHeroSelectIconType();

	void OnHeroSelectClosed();
}
