/// <summary>
/// Effect configuration.
/// </summary>
[System.Serializable()]
public class EffectConfiguration
{
	/// <summary>
	/// FxComponent treats a configuration whose Effect is null or empty as having no effect.
	/// </summary>
	public string Effect;
	public double Scale;
	public string Tint;
	public int OffsetX;
	public int OffsetY;
	public int OffsetZ;
	public int LeftX;
	public int RightX;
	public double Duration;
	public double Delay;
	public int Height;
	public int Distance;
	public int Direction;

	/// <summary>
	/// Initializes a new instance of the <see cref="EffectConfiguration"/> class.
	/// </summary>
	public EffectConfiguration ()
	{

	}

	/// <summary>
	/// Initializes from configuration.
	/// </summary>
	/// <param name="componentData">Component data.</param>
	public void InitializeFromConfiguration (System.Collections.Generic.Dictionary<string, object> componentData)
	{
		
		// Only writable public properties of the runtime type whose name is a key and whose value
		// passes Util.isPrimitive are set. Other keys are ignored, and unmatched members keep
		// their current values.
		System.Reflection.PropertyInfo[] properties = this.GetType ().GetProperties ();
		foreach (System.Reflection.PropertyInfo property in properties) {
			if (property.CanWrite) {
				// A null componentData throws here.
				if (componentData.ContainsKey (property.Name)) {
					if (Util.isPrimitive (componentData [property.Name])) {
						property.SetValue (this, componentData [property.Name], null);
					}
				}
			}
		}
		
		// Public fields are filled the same way. Values are not converted beyond primitive
		// widening: an int works for Scale, but a long for OffsetX makes SetValue throw.
		System.Reflection.FieldInfo[] fields = this.GetType ().GetFields ();
		foreach (System.Reflection.FieldInfo field in fields) {
			if (componentData.ContainsKey (field.Name)) {
				if (Util.isPrimitive (componentData [field.Name])) {
					field.SetValue (this, componentData [field.Name]);
				}
			}
		}
	}
}
