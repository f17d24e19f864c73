/*
 * Keeps a tag-to-template-id index so templates can be found by tag without scanning all of them.
 * AddEntityTemplate files a template's id under each of its tags, and under its series id when it
 * has one. GetEntitiesByTag turns those ids back into template objects through the template
 * service and drops abstract ones unless asked for them. Unity does not serialize Dictionary
 * fields, so Sleep copies the index into StupidTagSerializationHack and WakeUp rebuilds the
 * missing tags from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


[System.Serializable]
public class EntityTemplateIndex: MonoBehaviour
{
	/// <summary>
	/// a list of all entities for the entire game, indexed by Tag.  This speeds up Entity lookup processes.
	/// </summary>
	public Dictionary<string, List<string>> EntityTemplatesByTag = new Dictionary<string, List<string>>();
	/// <summary>
	/// the number of total entities added to the index
	/// </summary>
	public int                              EntityCount;
	public ListKeyValuePair[]				StupidTagSerializationHack;
	public ListKeyValuePair[]				StupidRegionSerializationHack;


	public void AddEntityTemplate( GameObject go )
	{
		JuiceboxGameObjectComponent JGOC = go.GetComponent<JuiceboxGameObjectComponent>();
		if( JGOC != null )
		{
			// Counted once per template that has the component, not once per tag.
			EntityCount += 1;
			for( int i = 0; i < JGOC.Tags.Count; i++ )
			{
				string Tag = JGOC.Tags[ i ];
				if( !EntityTemplatesByTag.ContainsKey( Tag ) )
				{
					EntityTemplatesByTag[ Tag ] = new List<string>();
				}
				// Nothing checks for duplicates, so adding the same template twice lists it twice
				// under each tag.
				EntityTemplatesByTag[ Tag ].Add( JGOC.EntityTemplateId );
			}
			string SeriesId = Series.GetSeriesId( JGOC.EntityTemplateId );
			// Series ids share the tag map, so GetEntitiesByTag also looks up templates by series
			// id.
			if( SeriesId != string.Empty )
			{
				if( !EntityTemplatesByTag.ContainsKey( SeriesId ) )
				{
					EntityTemplatesByTag[ SeriesId ] = new List<string>();
				}
				EntityTemplatesByTag[ SeriesId ].Add( JGOC.EntityTemplateId );
			}
		}
	}

	/// <summary>
	/// Removes the id from every tag list and then re-adds it, so changed tags take effect. The
	/// decrement offsets the increment in AddEntityTemplate, leaving EntityCount unchanged.
	/// List.Remove drops only the first match in each list, and emptied lists stay in the map.
	/// </summary>
	public void UpdateEntityTemplate( GameObject go )
	{
		JuiceboxGameObjectComponent JGOC = go.GetComponent<JuiceboxGameObjectComponent>();
		if( JGOC != null )
		{
			EntityCount -= 1;
			foreach( KeyValuePair<string, List<string>> TagKvp in EntityTemplatesByTag )
			{
				TagKvp.Value.Remove( JGOC.EntityTemplateId );
			}
		}
		AddEntityTemplate( go );
	}

	public List<GameObject> GetEntitiesByTag( string tag )
	{
		return GetEntitiesByTag( tag, false );
	}

	public void Sleep()
	{
		List<ListKeyValuePair> TagList = new List<ListKeyValuePair>();
		StupidTagSerializationHack = new ListKeyValuePair[ EntityTemplatesByTag.Keys.Count ];

		foreach( KeyValuePair<string, List<string>> tagKvp in EntityTemplatesByTag )
		{
			TagList.Add( new ListKeyValuePair( tagKvp.Key, tagKvp.Value ) );
		}
		StupidTagSerializationHack = TagList.ToArray();
	}

	public void WakeUp()
	{
		// Tags already in the map keep their current lists, and the stored entries for them are
		// ignored.
		foreach( ListKeyValuePair kvp in StupidTagSerializationHack )
		{
			if( !EntityTemplatesByTag.ContainsKey( kvp.Key ) )
			{
				EntityTemplatesByTag.Add( kvp.Key, new List<string>( kvp.Value ) );
			}
		}
	}

	public void DumpMap()
	{
		foreach( KeyValuePair<string, List<string>> tagkvp in EntityTemplatesByTag )
		{
			foreach( string et in tagkvp.Value )
			{
				GameLog.fatal( tagkvp.Key + " : " + et );
			}
		}
	}

	/// <summary>
	/// Gets a list of Entities with the provided GameObject Tag
	/// <remarks>Abstract entity templates are returned only when includeAbstract is set</remarks>
	/// </summary>
	/// <param name='tag'>
	/// Tag of GameObject
	/// </param>
	public List<GameObject> GetEntitiesByTag( string tag,
	                                          bool includeAbstract )
	{
		List<GameObject> List = new List<GameObject>();
		if( EntityTemplatesByTag.ContainsKey( tag ) )
		{
			List<string> ETNames = EntityTemplatesByTag[ tag ];
			for( int i = 0; i < ETNames.Count; i++ )
			{
				GameObject entity = ServiceLocator.EntityTemplates.getEntityTemplateByName( ETNames[ i ], false );
				if( entity != null )
				{
					JuiceboxGameObjectComponent JGOC = entity.GetComponent<JuiceboxGameObjectComponent>();
					if( JGOC != null )
					{
						if( !JGOC.IsAbstract || includeAbstract )
						{
							List.Add( entity );
						}
					}
				}
			}
		}
		return List;
	}

}

[System.Serializable]
public class ListKeyValuePair
{
	public string Key;
	public string[] Value;

	/// <summary>
	/// Copies the list into a new array, so the serialized pair does not share the live index list.
	/// </summary>
	public ListKeyValuePair( string key,
	                         List<string> Value )
	{
		Key = key;
		this.Value = new string[ Value.Count ];
		for( int i = 0; i < Value.Count; i++ )
			this.Value[ i ] = Value[ i ];
	}
}
