/// <summary>
/// Dims the screen behind popups with a sprite whose alpha is tweened by iTween, optionally over a
/// capture of the gameboard camera rendered to a texture. Show holds back the given popup by
/// deactivating it, and FinishShow then hands the popup to UIManager.OnUnderlayReady. Hide fades to
/// zero, and FinishHide clears the render texture, deactivates the object and reports
/// OnUnderlayCleared. Every tween start stops the previous one first.
/// </summary>
public class Underlay : UnityEngine.MonoBehaviour
{
	public UISprite Sprite;

	public UIPanel SpritePanel;

	public UITexture Texture;

	public UIPanel TexturePanel;

	protected bool isInited;

	protected bool isHiding;

	protected bool isDone;

	protected UnityEngine.Color spriteColor = new UnityEngine.Color(0f, 0f, 0f, 0f);

	protected PopupBehavior popup;

	protected float m_ZoomLevel = 1f;

	public void Setup()
	{
		this.gameObject.SetActive(false);
		this.UpdateAlpha(0f);
	}

	public void OnSceneSwitch()
	{
		// Runs only on the first call: it shows the underlay instantly, then calls InstantHide
		// 0.01 seconds later.
		if (!this.isInited)
		{
			this.isInited = true;
			this.Show(null, true);
			this.SetTimeout(0.01f, new TimeoutHandler(this.InstantHide));
		}
	}

	public void Show(PopupBehavior popup = null, bool instant = false)
	{
		if (popup != null)
		{
			popup.gameObject.SetActive(false);
			this.popup = popup;
		}
		// A fresh show happens when the underlay is inactive or mid-hide, which cancels the hide;
		// an underlay that is already visible just finishes again, notifying for any new popup.
		if (!this.gameObject.activeSelf || this.isHiding)
		{
			this.isHiding = false;
			iTween.Stop(this.gameObject);
			this.isDone = false;
			this.gameObject.SetActive(true);
			float num2 = 1f;
			this.gameObject.transform.localScale = UnityEngine.Vector3.one;
			// With num2 at 1 the underlay sits at y = -1 at full scale.
			this.gameObject.transform.localPosition = new UnityEngine.Vector3(0f, -1f * num2, 0f);
			this.spriteColor.a = 0f;
			// Not instant means the sprite panel is hidden and KickAlphaTexture runs 0.01 seconds
			// later; instant skips that delay, but the alpha still tweens over 0.15 seconds.
			if (!instant)
			{
				this.SpritePanel.gameObject.SetActive(false);
				ServiceLocator.CoroutineEngine.SetTimeout(0.01f, new TimeoutHandler(this.KickAlphaTexture));
			}
			else
			{
				this.RenderAlphaTexture();
				this.RenderTexturePanel();
			}
		}
		else
		{
			this.FinishShow();
		}
	}

	public void KickAlphaTexture()
	{
		this.SpritePanel.gameObject.SetActive(true);
		this.RenderTexturePanel();
		this.RenderAlphaTexture();
	}

	public void RenderAlphaTexture()
	{
		float to = 0.5f;
		// Target alpha is 0.5, or 0.8 when more than one popup is open and quest details are
		// shown.
		if (ServiceLocator.UIManager.NumPopups > 1 && ServiceLocator.UIManager.HasQuestDetails)
		{
			to = 0.8f;
		}
		this.SpritePanel.RebuildAllDrawCalls();
		this.SpritePanel.Refresh();
		iTween.Stop(this.gameObject);
		iTween.ValueTo(this.gameObject, iTween.Hash(new object[]
		{
			"from",
			this.spriteColor.a,
			"to",
			to,
			"time",
			0.15f,
			"onupdate",
			"UpdateAlpha",
			"oncomplete",
			"FinishShow"
		}));
	}

	public void RenderTexturePanel()
	{
		if (this.TexturePanel != null)
		{
			float num = 1f;
			// On the 2x asset platform the capture is twice the screen size, so a width of 1024
			// becomes 2048 pixels, while the texture widget stays at the active UI size.
			if (GameConstants.ASSET_PLATFORM == "2x")
			{
				num = 2f;
			}
			this.Texture.mainTexture = ServiceLocator.UIManager.RenderToTexture(ServiceLocator.GameboardCamera.GetComponent<UnityEngine.Camera>(), UnityEngine.Mathf.CeilToInt((float)GameConstants.SCREEN_WIDTH * num), UnityEngine.Mathf.CeilToInt((float)GameConstants.SCREEN_HEIGHT * num));
			GameLog.warn("Active width : " + ServiceLocator.UIManager.ActiveWidth);
			GameLog.warn("Active height : " + ServiceLocator.UIManager.ActiveHeight);
			this.Texture.width = UnityEngine.Mathf.CeilToInt((float)ServiceLocator.UIManager.ActiveWidth);
			this.Texture.height = UnityEngine.Mathf.CeilToInt((float)ServiceLocator.UIManager.ActiveHeight);
			this.TexturePanel.RebuildAllDrawCalls();
			this.TexturePanel.Refresh();
			this.TexturePanel.gameObject.SetLayerRecursively(GameConstants.BACKGROUND_LAYER);
			// The texture panel is refreshed once more 0.01 seconds later.
			ServiceLocator.CoroutineEngine.SetTimeout(0.01f, new TimeoutHandler(this.ForceTextureRefresh));
		}
	}

	public void ForceTextureRefresh()
	{
		this.TexturePanel.Refresh();
	}

	public void FinishShow()
	{
		this.isDone = true;
		if (this.popup != null)
		{
			ServiceLocator.UIManager.OnUnderlayReady(this.popup);
		}
	}

	public void DepthSortSync()
	{
		float to = 0.5f;
		if (ServiceLocator.UIManager.NumPopups > 1 && ServiceLocator.UIManager.HasQuestDetails)
		{
			to = 0.8f;
		}
		iTween.Stop(this.gameObject);
		// FinishShow is chained only while the show is unfinished, so OnUnderlayReady is not sent
		// again for a completed show.
		if (!this.isDone)
		{
			iTween.ValueTo(this.gameObject, iTween.Hash(new object[]
			{
				"from",
				this.spriteColor.a,
				"to",
				to,
				"time",
				0.15f,
				"onupdate",
				"UpdateAlpha",
				"oncomplete",
				"FinishShow"
			}));
		}
		else
		{
			iTween.ValueTo(this.gameObject, iTween.Hash(new object[]
			{
				"from",
				this.spriteColor.a,
				"to",
				to,
				"time",
				0.15f,
				"onupdate",
				"UpdateAlpha"
			}));
		}
	}

	public void UpdateAlpha(float value)
	{
		this.spriteColor.a = value;
		this.Sprite.color = this.spriteColor;
	}

	public void Hide()
	{
		// A second Hide during a fade is ignored; hiding an inactive underlay still runs
		// FinishHide and reports the underlay cleared.
		if (!this.isHiding)
		{
			if (this.gameObject.activeSelf)
			{
				this.isHiding = true;
				iTween.Stop(this.gameObject);
				iTween.ValueTo(this.gameObject, iTween.Hash(new object[]
				{
					"from",
					this.spriteColor.a,
					"to",
					0f,
					"time",
					0.15f,
					"onupdate",
					"UpdateAlpha",
					"oncomplete",
					"FinishHide"
				}));
			}
			else
			{
				this.FinishHide();
			}
		}
	}

	public void InstantHide()
	{
		// Skips when the underlay is inactive or already fading out.
		if (this.gameObject.activeSelf && !this.isHiding)
		{
			iTween.Stop(this.gameObject);
			this.UpdateAlpha(0f);
			this.FinishHide();
		}
	}

	private void FinishHide()
	{
		this.isHiding = false;
		ServiceLocator.UIManager.ClearRenderTexture(ServiceLocator.GameboardCamera.GetComponent<UnityEngine.Camera>());
		this.gameObject.SetActive(false);
		ServiceLocator.UIManager.OnUnderlayCleared();
	}
}
