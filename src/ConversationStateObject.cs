using UnityEngine;

/// <summary>
/// Holds the state for a conversation, including what cinematic it's associated with,
/// the current speaker/bubble/step in the conversation, etc.
/// </summary>
public class ConversationStateObject
{
	/// <summary>
	/// Tracks one conversation's speakers and step; Init clears everything but the id.
	/// </summary>
	public string ETID;
	public string LeftSpeaker;
	public string RightSpeaker;
	public int Length;
	public int CurrentStep;

	public ConversationStateObject()
	{
	}

	public void Init( string etId )
	{
		ETID = etId;

		// Reset all the things that would need to be reset when initializing a new cinematic.
		LeftSpeaker = null;
		RightSpeaker = null;
		Length = 0;
		CurrentStep = 0;
	}

	public void Step()
	{
		CurrentStep += 1;
	}

	public bool IsFirst()
	{
		return this.CurrentStep == 0;
	}

	public bool IsComplete()
	{
		// A freshly initialized conversation with Length 0 is already complete, and steps past
		// Length still count as complete.
		return this.CurrentStep >= this.Length;
	}

	public string DebugState()
	{
		return "ETID: " + ETID + ", RightSpeaker: " + RightSpeaker + ", LeftSpeaker: " + LeftSpeaker + ", Length: " + Length + ", CurrentStep: " + CurrentStep;
	}
}
