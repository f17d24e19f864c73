/*
 * Builds a hero portrait from up to three layered objects (background, body base and hair), each
 * loaded asynchronously through the resource cache. Init or InitWithStatsComp clears three loaded
 * flags and starts the three Set calls. Each callback sets its flag and calls CheckOnLoaded, which
 * activates the layers and fires OnLoadedCallback once all three are done. A Set call whose name
 * matches the layer already shown skips the load and reports loaded at once, so the callback can
 * fire inside Init itself. Depths are background at Depth, base and dummy base at Depth + 1, and
 * hair and dummy chiclet at Depth + 2.
 */
using System.Collections.Generic;
using UnityEngine;

public class HeroPortrait : MonoBehaviour {

	public const float PORTRAIT_WIDTH = 270f;
	public const float PORTRAIT_HEIGHT = 425f;
	public TimeoutHandler OnLoadedCallback = null;
	public GameObject Background;
	public GameObject Base;
	public GameObject Hair;
	public GameObject DummyBase;
	public HeroChiclet DummyChiclet;
	public EntityPersistentData HeroData;
	public StatisticsComponent HeroConfig;
	public int Depth = 1;
	
	protected string baseName;
	protected bool showBackground = false;
	protected bool isBackgroundLoaded = false;
	protected bool isBaseLoaded = false;
	protected bool isHairLoaded = false;
	
	protected string currentBackground;
	protected string currentBase;
	protected string currentHair;
	protected Color currentHairColor1;
	protected Color currentHairColor2;
	
	
	public void Init(EntityPersistentData data, bool showBackground = true) {
		this.isBackgroundLoaded = false;
		this.isBaseLoaded = false;
		this.isHairLoaded = false;		
		this.HeroData = data;
		this.HeroConfig = null;
		this.showBackground = showBackground;
		
		GameObject heroEntityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(data.EntityTemplateId);
		AssetComponent asset = heroEntityTemplate.GetComponent<AssetComponent>();
		baseName = asset.Profile;
		// With no profile name, no Set call runs, the flags stay false and OnLoadedCallback does
		// not fire.
		if (baseName != null) {
			if (showBackground) {
				SetBackground(baseName);
			} else {
				// Marks the background done without loading it, so the other two layers alone
				// decide when loading completes.
				isBackgroundLoaded = true;
			}
			SetBase(baseName + "_base");
			
			SetHair(data.Stats.HairType);
		}		
	}
	
	public void InitWithStatsComp(StatisticsComponent stats, bool showBackground = true) {
		this.isBackgroundLoaded = false;
		this.isBaseLoaded = false;
		this.isHairLoaded = false;	
		this.HeroConfig = stats;
		this.HeroData = null;
		this.showBackground = showBackground;
		
		AssetComponent asset = stats.gameObject.GetComponent<AssetComponent>();
		baseName = asset.Profile;
		if (baseName != null) {
			if (showBackground) {
				SetBackground(baseName);
			} else {
				isBackgroundLoaded = true;
			}
			SetBase(baseName + "_base");
			
			GameObject heroAppearanceEntityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName("e_character_appearance");
			HeroAppearanceComponent heroAppearanceComponent = heroAppearanceEntityTemplate.GetComponent<HeroAppearanceComponent>();
			List<Color> heroColors = heroAppearanceComponent.ConvertHairColor(stats.HairColor);
			SetHair(stats.HairType);
		}
	}
	
	/// <summary>
	/// Re-runs Init with the stored hero data and the default showBackground of true.
	/// </summary>
	public void Refresh() {
		Init(HeroData);
	}
	
	public void UpdateDepth(int depth) {
		Depth = depth;
		if (this.Background != null) {
			this.Background.GetComponent<UIWidget>().depth = depth;
		}
		if (this.Base != null) {
			this.Base.GetComponent<UIWidget>().depth = depth + 1;
		}
		if (this.DummyBase != null) {
			this.DummyBase.GetComponent<UIWidget>().depth = depth + 1;
		}
		if (this.DummyChiclet != null) {
			this.DummyChiclet.UpdateDepth(depth + 2);
		}
		if (this.Hair != null) {
			this.Hair.GetComponent<UIWidget>().depth = depth + 2;
		}
	}
	
	/// <summary>
	/// Clears both gray flags so layers that finish loading later stay in color.
	/// </summary>
	public void DoColor() {
		isGrayscale = false;
		isPartialGrayscale = false;
		if (this.Background != null) {
			this.Background.GetComponent<UIWidget>().DoColor();
		}
		if (this.Base != null) {
			this.Base.GetComponent<UIWidget>().DoColor();
		}
		if (this.DummyBase != null) {
			this.DummyBase.GetComponent<UIWidget>().DoColor();
		}
		if (this.Hair != null) {
			this.Hair.GetComponent<UIWidget>().DoColor();
		}
	}
	
	/// <summary>
	/// Remembers the last gray mode so CheckOnLoaded can apply it again to layers that finished
	/// loading after the mode was chosen.
	/// </summary>
	private bool isGrayscale = false;
	private bool isPartialGrayscale = false;
	public void PartialGrayscale() {
		isGrayscale = false;
		isPartialGrayscale = true;
		if (this.Background != null) {
			this.Background.GetComponent<UIWidget>().PartialGrayscale();
		}
		if (this.Base != null) {
			this.Base.GetComponent<UIWidget>().PartialGrayscale();
		}
		if (this.DummyBase != null) {
			this.DummyBase.GetComponent<UIWidget>().PartialGrayscale();
		}
		if (this.Hair != null) {
			this.Hair.GetComponent<UIWidget>().PartialGrayscale();
		}
	}
	
	public void Grayscale() {
		isGrayscale = true;
		isPartialGrayscale = false;
		if (this.Background != null) {
			this.Background.GetComponent<UIWidget>().Grayscale();
		}
		if (this.Base != null) {
			this.Base.GetComponent<UIWidget>().Grayscale();
		}
		if (this.DummyBase != null) {
			this.DummyBase.GetComponent<UIWidget>().Grayscale();
		}
		if (this.Hair != null) {
			this.Hair.GetComponent<UIWidget>().Grayscale();
		}
	}
	
	/// <summary>
	/// Layers are activated only if they carry a UITexture. The callback field is cleared before
	/// the callback is invoked, so each assignment runs once, even if the callback starts another
	/// load.
	/// </summary>
	protected void CheckOnLoaded() {
		if (isBackgroundLoaded && isBaseLoaded && isHairLoaded) {
			if (Background != null && Background.HasComponent<UITexture>()) { 
				this.Background.SetActive(true);
			}
			if (Base != null && Base.HasComponent<UITexture>()) { 
				this.Base.SetActive(true);
			}
			if (Hair != null && Hair.HasComponent<UITexture>()) { 
				this.Hair.SetActive(true);
			}
			if (isGrayscale) {
				Grayscale();
			}
			if (isPartialGrayscale) {
				PartialGrayscale();
			}
			if (this.OnLoadedCallback != null) {
				TimeoutHandler oldCallback = this.OnLoadedCallback;
				this.OnLoadedCallback = null;
				oldCallback();
			}
		}
	}
	
	public void SetBackground(string icon) {
		if (currentBackground == icon) {
			isBackgroundLoaded = true;
			CheckOnLoaded();
		} else {
			ServiceLocator.ResourceCache.Create(icon, base.gameObject, delegate(GameObject go) {
				if (go != null) {
					// Stale result: baseName has changed since this request was made, so the
					// object is hidden and the flag is left for the newer request to set.
					if (icon != baseName) {
						go.SetActive(false);
						return;
					}
					if (Background != null) {
						Object.Destroy(Background);
						Background = null;
					}
					go.transform.parent = this.gameObject.transform;
					go.transform.localPosition = Vector3.zero;
					go.transform.localScale = Vector3.one;
					go.GetComponent<UIWidget>().depth = Depth;
					Background = go;
					currentBackground = icon;
					// Kept inactive until CheckOnLoaded activates all layers together.
					this.Background.SetActive(false);
				}
				isBackgroundLoaded = true;
				CheckOnLoaded();
			});
		}
	}
	
	public void SetBase(string icon) {
		if (currentBase == icon) {
			isBaseLoaded = true;
			CheckOnLoaded();
		} else {
			if (DummyBase != null) {
				DummyBase.SetActive(false);
			}
			ServiceLocator.ResourceCache.Create(icon, base.gameObject, delegate(GameObject go) {
				if (go != null) {
					if (icon != baseName + "_base") {
						go.SetActive(false);
						return;
					}
					if (Base != null) {
						Object.Destroy(Base);
						Base = null;
					}
					go.transform.parent = this.gameObject.transform;
					go.transform.localPosition = Vector3.zero;
					go.transform.localScale = Vector3.one;
					go.GetComponent<UIWidget>().depth = Depth + 1;
					Base = go;
					currentBase = icon;
					UITexture texture = go.GetComponent<UITexture>();
					if (texture != null) {
						// With a background, the base is tiled to the 270-wide portrait with
						// 45-unit left and right borders.
						if (showBackground) {
							texture.type = UIBasicSprite.Type.Tiled;
							texture.width = (int)HeroPortrait.PORTRAIT_WIDTH;
							texture.border = new Vector4(45, 0, 45, 0);
						}
					} else {
						go.SetActive(false);
						if (DummyBase != null) {
							DummyBase.SetActive(true);
							DummyBase.GetComponent<UIWidget>().depth = Depth + 1;
						}
						if (DummyChiclet !=  null) {
							if (HeroData != null) {
								DummyChiclet.Init(HeroData, false, false, true);
							} else if (HeroConfig != null) {
								DummyChiclet.InitWithStatsComp(HeroConfig);
							}
						}
					}
					Base.SetActive(false);
				}
				isBaseLoaded = true;
				CheckOnLoaded();
			});
		}
	}
	
	public void SetHair(int hairId) {
		string icon = baseName + "_hair_" + hairId;
		// Hair id 0 means no hair: any existing hair layer is destroyed, and the layer counts as
		// loaded without a request.
		if (hairId == 0 && Hair != null) {
			Object.Destroy(Hair);
			Hair = null;
			currentHair = null;
		}
		if (currentHair == icon || hairId == 0) {
			isHairLoaded = true;
			CheckOnLoaded();
		} else {
			ServiceLocator.ResourceCache.Create(icon, base.gameObject, delegate(GameObject go) {
				if (go != null) {
					// Same staleness test as the other layers, against the name rebuilt from the
					// current baseName and this hairId.
					if (icon != baseName + "_hair_" + hairId) {
						go.SetActive(false);
						return;
					}
					if (Hair != null) {
						Object.Destroy(Hair);
						Hair = null;
					}
					go.transform.parent = this.gameObject.transform;
					// Hair is pivoted at its top and placed at y = 212.49 with a white tint.
					go.GetComponent<UIWidget>().pivot = UIWidget.Pivot.Top;
					go.transform.localPosition = new Vector3(0.0f, 212.49f, 0.0f);
					go.transform.localScale = Vector3.one;
					go.GetComponent<UIWidget>().depth = Depth + 2;
					Hair = go;
					currentHair = icon;
					UITexture texture = go.GetComponent<UITexture>();
					if (texture != null) {
						texture.color = Color.white;
						if (showBackground) {
							texture.type = UIBasicSprite.Type.Tiled;
							texture.width = (int)HeroPortrait.PORTRAIT_WIDTH;
							texture.border = new Vector4(45, 0, 45, 0);
						}
					}
					Hair.SetActive(false);
				} else if (Hair != null) {
					currentHair = icon;
					Object.Destroy(Hair);
					Hair = new GameObject();
					Hair.SetActive(false);
				}
				isHairLoaded = true;
				CheckOnLoaded();
			});
		}
	}

	/// <summary>
	/// Destroys the whole GameObject this component sits on, not only the component.
	/// </summary>
	public void Destroy() {
		Destroy(this.gameObject);
	}
}
