/// <summary>
/// Fx component. Describes the special effect that should be invoked by the server.
/// </summary>
public class FxComponent:BaseComponent
{
	public const string FX_TYPE_HIT = "Hit";
	public const string FX_TYPE_DISCHARGE = "Discharge";
	public const string FX_TYPE_STORM = "Storm";

	public string Type;
	public string SubType;
	public string ColorFlash;
	public double ColorFlashDuration;
	public bool CameraShake;
	public double CameraShakeAfter;
	public double DamageDelay;
	public EffectConfiguration PrimaryEffect;
	public EffectConfiguration SecondaryEffect;
	public string PrimarySound;
	public string SecondarySound;

	/// <summary>
	/// Initializes the component.
	/// </summary>
	/// <param name="entityName">Entity name.</param>
	/// <param name="componentData">Component data.</param>
	public override void InitializeComponent (string entityName, System.Collections.Generic.Dictionary<string, object> componentData)
	{
		// Whatever PrimaryEffect and SecondaryEffect hold after the base call is replaced below.
		base.InitializeComponent (entityName, componentData);
		
		// PrimaryEffect is always a fresh object, even without "Effect1", so it is never null
		// after this method.
		this.PrimaryEffect = new EffectConfiguration ();
		if (componentData.ContainsKey ("Effect1")) {
			// The "as" cast yields null when the value is not a string-to-object dictionary, and
			// InitializeFromConfiguration then throws.
			this.PrimaryEffect.InitializeFromConfiguration (componentData ["Effect1"] as System.Collections.Generic.Dictionary<string, object>);
		}
		
		this.SecondaryEffect = new EffectConfiguration ();
		if (componentData.ContainsKey ("Effect2")) {
			this.SecondaryEffect.InitializeFromConfiguration (componentData ["Effect2"] as System.Collections.Generic.Dictionary<string, object>);
		} else {
			this.SecondaryEffect = null;
		}
		// SecondaryEffect ends null when "Effect2" is missing or names no effect. For example,
		// Effect2 = {Scale: 1.0} leaves Effect null, so the object is dropped.
		if (this.SecondaryEffect != null && string.IsNullOrEmpty (this.SecondaryEffect.Effect)) {
			this.SecondaryEffect = null;
		}
	}

	/// <summary>
	/// Repeats the empty-name check, so the answer stays right if SecondaryEffect is assigned after
	/// initialization.
	/// </summary>
	public bool HasSecondaryEffect {
		get {
			return this.SecondaryEffect != null && !string.IsNullOrEmpty(this.SecondaryEffect.Effect);
		}
	}

	/// <summary>
	/// An empty-named PrimaryEffect is kept rather than nulled, so use this property, not a null
	/// check.
	/// </summary>
	public bool HasPrimaryEffect {
		get {
			return this.PrimaryEffect != null && !string.IsNullOrEmpty(this.PrimaryEffect.Effect);
		}
	}
}
