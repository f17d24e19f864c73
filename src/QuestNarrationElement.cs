/*
 * Plain data describing one narration step: actor, resource and sound asset names, optional camera
 * shake, localisation keys, decision options, flags for facing, solo display and skipping, and
 * which of four narration kinds it is.
 */
using UnityEngine;

// These are used in the Quest system
public class QuestNarrationElement
{
	public string Actor;
	public string Resource;
	public bool IsVillian;
	
	public bool ShakeCamera;
	public double ShakeCameraAmount;
	public double ShakeCameraTime;
	
	public string Emotion;
	
	public string SoundAsset;
	
	public double Quantity;
	
	public double Duration;
	public bool FacesLeft;
	public bool SoloNarrator;
	public bool PreventSkip;
	
	public string TitleKey;
	public string BodyKey;
	public string ButtonTextKey;
	public DecisionOption[] DecisionOptions;
	
	public NarrationType Type;
	public enum NarrationType
	{
		HeroNarrative,
		ItemNarrative,
		DescribeNarrative,
		GameRuleNarrative
	}
}
