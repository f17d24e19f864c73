/*
 * Shows a popup asking the player to rate the app. Setup fills the header and activates either the
 * plain or the reward layout, based on GameConstants.RATE_APP_INCENTIVE_ENABLED, then tells the UI
 * manager the popup is ready. Both buttons close the popup first and then report the choice to the
 * app review service.
 */
using UnityEngine;

public class RateAppPopup : PopupBehavior
{
    public UILabel Header;

    public GameObject DefaultRoot;
    public UILabel DefaultBody;
    public UILabel DefaultLeftButtonLabel;
    public UILabel DefaultRightButtonLabel;

    public GameObject IncentiveRoot;
    public UILabel IncentiveBody;
    public UILabel IncentiveLeftButtonLabel;
    public UILabel IncentiveRightButtonLabel;
    public UILabel IncentiveFlavorLabel;
    public UILabel IncentiveAmountLabel;

    public void Setup() 
    {
        Header.text = JB.Loc("rate_app_header");
        
        if (!GameConstants.RATE_APP_INCENTIVE_ENABLED)
        {
            DefaultRoot.SetActive(true);
            IncentiveRoot.SetActive(false);

            DefaultBody.text = JB.Loc("rate_app_body");
            DefaultLeftButtonLabel.text = JB.Loc("button_label_not_now");
            DefaultRightButtonLabel.text = JB.Loc("button_label_lets_go");
        }
        else
        {
            DefaultRoot.SetActive(false);
            IncentiveRoot.SetActive(true);

            IncentiveBody.text = JB.Loc("rate_app_body");
            IncentiveLeftButtonLabel.text = JB.Loc("button_label_not_now");
            IncentiveRightButtonLabel.text = JB.Loc("button_label_lets_go");
            IncentiveFlavorLabel.text = JB.Loc("rate_app_flavor");
            // "N0" gives group separators and no decimals, so 1500 shows as "1,500" under an
            // English culture.
            IncentiveAmountLabel.text = MasterTuningComponent.Instance.RateAppRewardAmount.ToString("N0");
        }

        // Called after all labels are set, so the popup is reported ready only once its text is
        // filled in.
        ServiceLocator.UIManager.OnPopupReady(this);
    }

    public void Cancel()
    {
        Close();
        ServiceLocator.AppReview.PromptReviewCancelled();
    }

    public void Confirm()
    {
        Close();
        ServiceLocator.AppReview.DoPlatformPrompt();
    }

    public override bool IsLockedPopup()
    {
        // Always true for this popup.
        return true;
    }
}
