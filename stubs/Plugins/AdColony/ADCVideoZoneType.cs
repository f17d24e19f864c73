// Stand-in for the AdColony plug-in: the kinds of video zone (the game names the type but none of its values).
public enum ADCVideoZoneType
{
}
