/**
 * @class           DecoController
 *  
 * @description     Deco controller serves to only init a deco and store some deco-related data.
 */

using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Hashtable = System.Collections.Generic.Dictionary<string, object>;

/// <summary>
/// Keeps a decoration's id, template, grid position and footprint object for later lookups.
/// </summary>
public class DecoController : MonoBehaviour
{
	public string EntityId;
	public string EntityTemplateId;
	public int XPos;
	public int YPos;
	public GameObject Footprint;

	public void Init( EntityPersistentData data, GameObject footprint )
	{
		this.EntityId = data.EntityId;
		// Grid position comes from the fixture part of the saved record.
		this.XPos = data.Fixture.XPos;
		this.YPos = data.Fixture.YPos;
		this.EntityTemplateId = data.EntityTemplateId;
		this.Footprint = footprint;
	}
}
