/*
 * Action with an empty OnUpdate that fires every 30 AI frames, 0.5 s.
 */
using UnityEngine;

public class DoNothingAIAction : BaseAIAction
{
    public override int FrameFrequency
    {
        get {
            return 30;
        }
    }

    public override void OnUpdate(float delta)
    { 
        // do nothing
    }
}
