using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The art an entity uses: icons, portrait, rig, fixture prefab and its per-state assets,
/// harvest effects, attachment points and placement offsets. Simple fields come straight from
/// the template keys of the same name.
/// </summary>
public class AssetComponent : BaseComponent
{
	public string Icon;
	public string FramedIcon;
	public string LimitedTimeOfferIcon;
	public string Profile;
	public string Rig;
	public string Fixture;
	public string Speaker;
	public string Promo;
	public string ShopItemPrefab;
	public string HarvestFull;
	public string HarvestHalf;
	public string HarvestLow;

	public float FenceOffsetX;
	public float FenceOffsetY;
	public float GuitarPickX;
	public float GuitarPickY;
	public float UpgradePromptOffsetX;
	public float UpgradePromptOffsetY;

	public AssetStateConfiguration FixtureStates;
	public AssetStateConfiguration FixtureParticles;
	public AssetStateConfiguration FixtureAnimationStates;
	public List<AssetStateConfiguration> FixtureChildStates;
	public List<RigChildAttachment> ChildAttachments;

	// The attachment points by name, as parallel lists (a prefab keeps lists, not dictionaries).
	[SerializeField]
	protected List<string> fixtureBoneNames = new List<string>();
	[SerializeField]
	protected List<FixtureBone> fixtureBones = new List<FixtureBone>();

	public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
	{
		base.InitializeComponent(entityName, componentData);

		FixtureStates = AssetStateConfiguration.Load(null, componentData.GetSubtree("FixtureStates"));
		FixtureParticles = AssetStateConfiguration.Load(null, componentData.GetSubtree("FixtureParticles"));
		FixtureAnimationStates = AssetStateConfiguration.Load(null, componentData.GetSubtree("FixtureAnimationStates"));

		// Child states come as a list of named state dictionaries or as a dictionary keyed by the
		// child's name.
		FixtureChildStates = new List<AssetStateConfiguration>();
		object childStates = componentData.ContainsKey("FixtureChildStates") ? componentData["FixtureChildStates"] : null;
		if (childStates is List<object>)
		{
			foreach (object entry in (List<object>)childStates)
			{
				if (entry is Dictionary<string, object>)
				{
					FixtureChildStates.Add(AssetStateConfiguration.Load(null, (Dictionary<string, object>)entry));
				}
			}
		}
		else if (childStates is Dictionary<string, object>)
		{
			foreach (KeyValuePair<string, object> kvp in (Dictionary<string, object>)childStates)
			{
				FixtureChildStates.Add(AssetStateConfiguration.Load(kvp.Key, kvp.Value as Dictionary<string, object>));
			}
		}

		ChildAttachments = componentData.LoadList("ChildAttachments", RigChildAttachment.Load);

		fixtureBoneNames = new List<string>();
		fixtureBones = new List<FixtureBone>();
		Dictionary<string, object> bones = componentData.GetSubtree("FixtureBones");
		if (bones != null)
		{
			foreach (KeyValuePair<string, object> kvp in bones)
			{
				fixtureBoneNames.Add(kvp.Key);
				fixtureBones.Add(FixtureBone.Load(kvp.Value));
			}
		}
	}

	/// <summary>
	/// The named attachment point, or null when the asset has none of that name.
	/// </summary>
	public FixtureBone GetFixtureBone(string name)
	{
		int index = name != null ? fixtureBoneNames.IndexOf(name) : -1;
		return index >= 0 ? fixtureBones[index] : null;
	}
}
