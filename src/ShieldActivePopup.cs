/*
 * Popup shown while the player's shield is active. OnAttack opens the army-selection attack popup
 * and closes this one, and OnCancel only closes it.
 */
using UnityEngine;

public class ShieldActivePopup : PopupBehavior
{
    public UILabel Title;
    public UILabel TimeLeft;
    public UILabel Body;

    string opponentId = null;

    public void Setup(string oppId = null)
    {
        opponentId = oppId;
        Title.text = JB.Loc("shield_active_title");
        Body.text = JB.Loc("shield_active_body");
        ServiceLocator.UIManager.OnPopupReady(this);
    }

    public void OnAttack()
    {
        AttackPopup att = ServiceLocator.UIManager.OpenPopupImmediate<AttackPopup>("PVPChooseArmyPopupNew", true, true);
        att.Setup();
        Close();
    }

    public void OnCancel()
    {
        Close();
    }
}
