// Stand-in for the AdColony plug-in: the kinds of video zone.
public enum ADCVideoZoneType
{
	None,
	Interstitial,
	V4VC
}
