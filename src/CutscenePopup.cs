using UnityEngine;

/// <summary>
/// Plays a cutscene as a sequence of captioned pages: page n of cutscene "id" shows the art prefab
/// "id_n" with the text "id_n". A tap moves to the next page; after the last page the
/// popup closes and the player goes on to the town.
/// </summary>
public class CutscenePopup : PopupBehavior
{
	public UILabel CaptionLabel;

	public GameObject PageContainer;

	protected string CutsceneId;

	protected int PageIndex;

	protected bool isFinished;

	public void Init(string cutsceneId)
	{
		CutsceneId = cutsceneId;
		PageIndex = 0;
		isFinished = false;
		RefocusOnBuilding = false;

		ServiceLocator.UIManager.OnPopupReady(this);

		if (!ShowPage(1))
		{
			GameLog.warn("Cutscene " + cutsceneId + " has no pages");
		}
	}

	public override void OnOpen()
	{
		base.OnOpen();
		// A cutscene without pages ends once open: closed while it opens, it would stay on screen.
		if (PageIndex == 0)
		{
			Finish();
		}
	}

	protected string PageKey(int page)
	{
		return CutsceneId + "_" + page;
	}

	/// <summary>
	/// Shows the given page; false when the cutscene has no such page.
	/// </summary>
	protected bool ShowPage(int page)
	{
		string key = PageKey(page);
		if (!JB.HasKey(key, "General"))
		{
			return false;
		}

		PageIndex = page;
		CaptionLabel.text = JB.Loc(key);

		PageContainer.DestroyAllChildren();
		ServiceLocator.ResourceCache.Create(key, PageContainer, go =>
		{
			if (go != null && PageIndex == page && PageContainer != null)
			{
				PageContainer.AddChild(go);
				go.transform.localPosition = Vector3.zero;
				go.transform.localScale = Vector3.one;
			}
		});
		return true;
	}

	public void OnNextClick()
	{
		if (isFinished)
		{
			return;
		}
		if (!ShowPage(PageIndex + 1))
		{
			Finish();
		}
	}

	public override void OnInterceptorClick()
	{
		OnNextClick();
	}

	public override void HandleEscapeIntent()
	{
		OnNextClick();
	}

	protected void Finish()
	{
		if (isFinished)
		{
			return;
		}
		isFinished = true;
		JB.Milestone("comicbook", "complete");
		Close();
		ServiceLocator.SceneManager.ShowScene("MapScene", false, true);
	}
}
