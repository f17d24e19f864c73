using UnityEngine;

/// <summary>
/// Opened when a forge job starts: shows the job as running until the server's result arrives
/// (GetResult), then the item won.
/// </summary>
public class JobCompletePopup : PopupBehavior
{
	public UILabel TitleLabel;

	public UILabel ResultLabel;

	public UILabel TriesLabel;

	public GameObject WaitingRoot;

	public GameObject ResultRoot;

	public GameObject ResultIconContainer;

	protected JobsPopup jobsPopup;

	protected string jobEntityTemplateId;

	protected bool hasResult;

	public void Init(JobsPopup pop, string eId, string jobEtId)
	{
		jobsPopup = pop;
		jobEntityTemplateId = jobEtId;
		hasResult = false;

		TitleLabel.text = JB.Loc(jobEtId, "Jobs");
		ResultLabel.text = string.Empty;
		WaitingRoot.SetActive(true);
		ResultRoot.SetActive(false);
		RefreshTries();

		ServiceLocator.UIManager.OnPopupReady(this);
	}

	/// <summary>
	/// The server's pick for the job: an entity template id (a resource or item).
	/// </summary>
	public void GetResult(string resultId)
	{
		hasResult = true;
		WaitingRoot.SetActive(false);
		ResultRoot.SetActive(true);
		ResultLabel.text = JB.LocWithParams("job_result", Hash.Create("item", JB.GetEntityFriendlyName(resultId)));

		ResultIconContainer.DestroyAllChildren();
		ResultIconContainer.LoadResourceIcon(resultId);

		RefreshTries();
		jobsPopup.RefreshAllPanels();
	}

	protected void RefreshTries()
	{
		JobComponent job = ServiceLocator.EntityTemplates.getEntityTemplateByName(jobEntityTemplateId).GetComponent<JobComponent>();
		int triesLeft = job.DailyCap - GameState.Player.CheckJobHistory(jobEntityTemplateId);
		TriesLabel.text = JB.LocWithParams("job_tries_left", Hash.Create("tries", Mathf.Max(0, triesLeft).ToString("N0")));
	}

	/// <summary>
	/// Stays open until the result is in, so the item won is always shown.
	/// </summary>
	public override void OnInterceptorClick()
	{
		if (hasResult)
		{
			base.OnInterceptorClick();
		}
	}
}
