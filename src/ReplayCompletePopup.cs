/*
 * End-of-replay popup. Setup titles it by whether the replay was forfeited, marks it ready, and
 * starts the scene's interaction check. ReplayAgain queues a fetch of the same replay and Exit
 * leaves combat; both then close the popup.
 */
using UnityEngine;

public class ReplayCompletePopup : PopupBehavior
{
    public UILabel HeaderLabel;

    public void Setup()
    {
        if (ServiceLocator.CombatManager.DidForfeitReplay)
        {
            HeaderLabel.text = JB.Loc("replay_forfeit");
        }
        else
        {
            HeaderLabel.text = JB.Loc("replay_finished");
        }

        ServiceLocator.UIManager.OnPopupReady(this);

        PvpMapScene mpsc = ServiceLocator.SceneManager.GetActiveScene() as PvpMapScene;
        // The interaction check is skipped when the active scene is not a PvpMapScene.
        if (mpsc != null)
            mpsc.BeginInteractionCheck();
    }

    public void ReplayAgain()
    {
        GetReplayTransaction trans = new GetReplayTransaction(ServiceLocator.PvpManager.ReplayId, GameState.ReplayPlayer.ScreenName);
        trans.queue();
        Close();
    }

    public void Exit()
    {
        ServiceLocator.PvpManager.ExitCombat();
        Close();
    }
}
