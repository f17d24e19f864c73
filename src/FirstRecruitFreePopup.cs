/*
 * Shows a forced free recruitment rush that the player can't dismiss. The close button is hidden
 * and both escape and background clicks are ignored. Setup reads the building's recruit timing
 * into a running timer and progress bar, and the timer's completion marks the recruitment as
 * rushed and closes the popup.
 */
using System.Text;
using UnityEngine;

public class FirstRecruitFreePopup : PopupBehavior
{
    public UIButton CloseButton;
    public UILabel TitleText;
    public UILabel HighlightText;
    public UILabel DescriptionText;
    public RushDisplay rushDisplay;
    public TimerDisplay timerDisplay;
    public UIProgressBar ProgressBar;

    protected string buildingId;
    protected InteractionController controller;
    /// <summary>
    /// Defaults of 1 s and 1 s, with a rush cost of 9999, stay in use when the building isn't
    /// recruiting.
    /// </summary>
    protected double timeRemaining = 1d;
    protected double totalProcessingTime = 1d;
    protected int rushCost = 9999;

    public void Setup(InteractionController controller)
    {
        this.InitUI();

        this.controller = controller;
        this.buildingId = controller.EntityId;

        this.InitTimers(this.buildingId);

        ServiceLocator.UIManager.OnPopupReady(this);
    }

    protected void InitUI()
    {
        this.rushDisplay = gameObject.GetComponent<RushDisplay>();
        this.timerDisplay = gameObject.GetComponent<TimerDisplay>();
        CloseButton.gameObject.SetActive(false);

        // Set Description Text
        if (DescriptionText != null)
        {
            DescriptionText.text = JB.Loc("recruit_forced_rush");
        }

        // Show how many free rushes remain after this one
        if (HighlightText != null)
        {
            // Counts the free rushes left after this one; only 0 or 1 change the text, so other
            // counts keep the prefab's label.
            int rushesLeftAfter = ServiceLocator.RecruitmentManager.GetRecruitFreeRushes() - 1;
            string rushesLeftAfterText = rushesLeftAfter.ToString();
            if (rushesLeftAfter == 0)
            {
                HighlightText.text = JB.Loc("recruit_forced_rush_remaining_summons_0");
            }
            else if (rushesLeftAfter == 1)
            {
                HighlightText.text = JB.LocWithParams("recruit_forced_rush_remaining_summons_1", Hash.Create("amount", rushesLeftAfterText));
            }
        }
    }

    /// <summary>
    /// Empty override so tapping outside can't close the forced popup.
    /// </summary>
    public override void OnInterceptorClick() {}

    protected void InitTimers(string buildingEntityId)
    {
        StringBuilder summary = new StringBuilder();
        // Only a recruiting building supplies real times and cost and logs its queued heroes.
        if (ServiceLocator.RecruitmentManager.IsRecruiting(buildingEntityId))
        {
            summary.AppendLine("The building " + buildingEntityId + " is currently processing the following heroes:");
            foreach (string recruitedHero in ServiceLocator.RecruitmentManager.GetRecruitHeroes(buildingEntityId))
            {
                summary.AppendLine(recruitedHero);
            }
            GameLog.debug(summary.ToString());

            this.timeRemaining = ServiceLocator.RecruitmentManager.GetRecruitRemainingTime(buildingEntityId);
            this.totalProcessingTime = ServiceLocator.RecruitmentManager.GetRecruitDuration(buildingEntityId);
            this.rushCost = ServiceLocator.RecruitmentManager.GetRecruitRushCost(buildingEntityId, false);
        }

        if (this.rushDisplay != null)
        {
            this.rushDisplay.Init(this.totalProcessingTime, ServiceLocator.RecruitmentManager.GetRecruitRequirements(this.buildingId), -1);
        }

        if (this.timerDisplay != null)
        {
            this.timerDisplay.Init(this.timeRemaining);
            // Assigned before StartTimer, so completion always routes to OnRushFree.
            this.timerDisplay.OnCompleteCallback = OnTimerComplete;
            this.timerDisplay.StartTimer();
        }
    }

    void Update()
    {
        if (ProgressBar != null && totalProcessingTime != 0)
        {
            // Fill is the elapsed fraction: 30 s left of 120 s gives 1 - 0.25 = 0.75.
            double progressRemaining = timerDisplay.timeRemaining / totalProcessingTime;
            ProgressBar.value = 1 - (float)progressRemaining;
            ProgressBar.SyncDisplayValue();
        }
    }

    /// <summary>
    /// Empty override so the back/escape action can't close the popup.
    /// </summary>
    public override void HandleEscapeIntent() {}

    protected void OnTimerComplete()
    {
        this.OnRushFree();
    }

    public void OnRushFree()
    {
        RecruitmentInteraction recruitMe = controller.GetComponent<RecruitmentInteraction>();
        if (recruitMe != null)
        {
            // Flags the recruitment as rushed and refreshes child interactions so the building's
            // options reflect it.
            recruitMe.isRecruitingRushed = true;
            controller.RefreshChildInteractions();
        }

        ServiceLocator.Chat.ShowView();

        this.Close();
    }
}
