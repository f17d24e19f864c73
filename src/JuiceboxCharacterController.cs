using UnityEngine;

/// <summary>
/// A character rig. There is no skeletal renderer, so the rig stands in for the art: it keeps the
/// animation state the game reads (current and queued animation, loop, speed, pause), runs each
/// animation for ANIMATION_DURATION seconds of rig time and then raises OnAnimationComplete, and
/// keeps the fades, tints and slot attachments set on it.
///
/// It advances itself in Update and LateUpdate until something drives it through OnUpdate and
/// OnLateUpdate (combat does, in its own order); from then on only those calls advance it.
/// </summary>
public class JuiceboxCharacterController : MonoBehaviour
{
	/// <summary>
	/// Length of one pass of any animation, in seconds at speed 1.
	/// </summary>
	public const float ANIMATION_DURATION = 1.0f;

	public bool loop = true;
	public string enqueuedAnimation;
	public float AnimationSpeed = 1.0f;
	public bool Paused;
	public Color TintColor = Color.white;
	public Color SilhouetteColor = new Color(1f, 1f, 1f, 0f);
	public string ShaderName;
	public Color SkinTone = Color.white;

	public Callback SkeletonReady;
	public AnimationCompleteHandler OnAnimationComplete;
	// Named events come from the animation art; the stand-in rig has none to raise.
	public event SkeletonAnimationEventHandler OnSkeletonAnimationEvent;
	public event Callback PickNextAction;
	public event RigClickHandler RigClicked;

	protected CharacterSkeleton skeleton;
	protected bool isLoaded;
	protected string animationName = string.Empty;
	protected float animationTime;
	protected bool animationFinished;

	protected float alpha = 1f;
	protected float fadeFrom = 1f;
	protected float fadeTo = 1f;
	protected float fadeDuration;
	protected float fadeElapsed;
	protected float silhouetteAmount;
	protected Color renderColor = Color.white;

	protected bool updateDriven;
	protected bool lateUpdateDriven;

	/// <summary>
	/// Creates a rig object for the asset's Rig and loads it; parent, when given, takes it as a
	/// child.
	/// </summary>
	public static JuiceboxCharacterController LoadCharacter(AssetComponent asset, GameObject parent = null)
	{
		string rigName = asset != null && !string.IsNullOrEmpty(asset.Rig) ? asset.Rig : "Rig";
		GameObject rigObject = new GameObject(rigName);
		if (parent != null)
		{
			rigObject.transform.parent = parent.transform;
			rigObject.transform.localPosition = Vector3.zero;
		}

		JuiceboxCharacterController controller = rigObject.AddComponent<JuiceboxCharacterController>();
		controller.Load();
		return controller;
	}

	/// <summary>
	/// Builds the rig's skeleton and reports it ready.
	/// </summary>
	protected void Load()
	{
		skeleton = new CharacterSkeleton();
		isLoaded = true;
		if (SkeletonReady != null)
		{
			Callback ready = SkeletonReady;
			SkeletonReady = null;
			ready();
		}
	}

	public bool IsLoaded
	{
		get { return isLoaded; }
	}

	public CharacterSkeleton Skeleton
	{
		get { return skeleton; }
	}

	/// <summary>
	/// Setting a name starts that animation from its beginning; an empty name stops the rig.
	/// </summary>
	public string currentAnimation
	{
		get { return animationName; }
		set
		{
			animationName = value ?? string.Empty;
			animationTime = 0f;
			animationFinished = string.IsNullOrEmpty(animationName);
		}
	}

	/// <summary>
	/// True while an animation is playing and has not reached its end.
	/// </summary>
	public bool IsMidAnimation
	{
		get { return !string.IsNullOrEmpty(animationName) && !animationFinished; }
	}

	/// <summary>
	/// The colour the rig is drawn with: the tint, pulled towards the silhouette colour by the
	/// pulse amount, at the current fade alpha.
	/// </summary>
	public Color RenderColor
	{
		get { return renderColor; }
	}

	/// <summary>
	/// The rig's extent around its position; the stand-in art has no size.
	/// </summary>
	public Bounds bounds
	{
		get { return new Bounds(transform.position, Vector3.zero); }
	}

	/// <summary>
	/// Stops the current animation where it is; nothing is raised.
	/// </summary>
	public void ClearAnimation()
	{
		animationName = string.Empty;
		animationTime = 0f;
		animationFinished = true;
	}

	/// <summary>
	/// Moves the current animation to a random point of its pass, so rigs that started together
	/// do not move in step.
	/// </summary>
	public void ApplyRandomOffset()
	{
		if (IsMidAnimation)
		{
			animationTime = Random.Range(0f, ANIMATION_DURATION);
		}
	}

	public void FadeIn(float time)
	{
		StartFade(0f, 1f, time);
	}

	public void FadeOut(float time)
	{
		StartFade(alpha, 0f, time);
	}

	protected void StartFade(float from, float to, float time)
	{
		fadeFrom = from;
		fadeTo = to;
		fadeDuration = time;
		fadeElapsed = 0f;
		alpha = time > 0f ? from : to;
	}

	/// <summary>
	/// The value tween of a colour pulse sends this each step: 0 shows the tint alone, 1 the
	/// silhouette colour.
	/// </summary>
	public void UpdatePulseColor(float amount)
	{
		silhouetteAmount = Mathf.Clamp01(amount);
	}

	public void SetShader(string shaderName)
	{
		ShaderName = shaderName;
	}

	public void SetSkinTone(Color color)
	{
		SkinTone = color;
	}

	public void SetSlotAttachment(int slotIndex, string attachmentName)
	{
		skeleton.Slots[slotIndex].Attachment = attachmentName;
	}

	public void SetSlotColor(int slotIndex, Color color)
	{
		skeleton.Slots[slotIndex].Color = color;
	}

	/// <summary>
	/// The named slot's position in the rig's local space; the rig's origin for a slot it lacks.
	/// </summary>
	public Vector3 GetWorldPosition(string slotName)
	{
		if (skeleton != null)
		{
			int index = skeleton.FindSlotIndex(slotName);
			if (index >= 0)
			{
				return skeleton.Slots[index].Position;
			}
		}
		return Vector3.zero;
	}

	public void OnRigClick(string entityId)
	{
		if (RigClicked != null)
		{
			RigClicked(entityId);
		}
	}

	public void OnPickNextAction()
	{
		if (PickNextAction != null)
		{
			PickNextAction();
		}
	}

	private void Update()
	{
		if (!updateDriven)
		{
			Advance(Time.deltaTime);
		}
	}

	private void LateUpdate()
	{
		if (!lateUpdateDriven)
		{
			ApplyVisuals();
		}
	}

	public void OnUpdate(float deltaTime)
	{
		updateDriven = true;
		Advance(deltaTime);
	}

	public void OnLateUpdate()
	{
		lateUpdateDriven = true;
		ApplyVisuals();
	}

	/// <summary>
	/// Runs the fade, then the animation: at the end of a pass a looping animation starts its next
	/// pass, a queued animation takes over, and OnAnimationComplete is raised with the name of the
	/// animation that ended.
	/// </summary>
	protected void Advance(float deltaTime)
	{
		if (fadeDuration > 0f && fadeElapsed < fadeDuration)
		{
			fadeElapsed += deltaTime;
			alpha = Mathf.Lerp(fadeFrom, fadeTo, Mathf.Clamp01(fadeElapsed / fadeDuration));
		}

		if (Paused || !IsMidAnimation)
		{
			return;
		}

		animationTime += deltaTime * AnimationSpeed;
		if (animationTime < ANIMATION_DURATION)
		{
			return;
		}

		string finished = animationName;
		if (!string.IsNullOrEmpty(enqueuedAnimation))
		{
			string next = enqueuedAnimation;
			enqueuedAnimation = null;
			currentAnimation = next;
		}
		else if (loop)
		{
			animationTime -= ANIMATION_DURATION;
			if (animationTime >= ANIMATION_DURATION)
			{
				animationTime = 0f;
			}
		}
		else
		{
			animationTime = ANIMATION_DURATION;
			animationFinished = true;
		}

		if (OnAnimationComplete != null)
		{
			OnAnimationComplete(finished);
		}
	}

	protected void ApplyVisuals()
	{
		Color color = Color.Lerp(TintColor, new Color(SilhouetteColor.r, SilhouetteColor.g, SilhouetteColor.b, TintColor.a), silhouetteAmount);
		color.a = TintColor.a * alpha;
		renderColor = color;
	}
}
