/*
 * Init shows GoogleIcon and hides AppleIcon; OnLogin starts a hard authentication with the
 * platform gaming network.
 */
using UnityEngine;

public class FTUEHud : MonoBehaviour {
	
	// GUI-hooked
	public GameObject GoogleIcon;
	public GameObject AppleIcon;
	
	public void Init() {
		GoogleIcon.SetActive(true);
		AppleIcon.SetActive(false);
	}
	
	public void OnLogin() {	
		ServiceLocator.PlatformGamingNetworkManager.HardAuthenticate();
	}
}
