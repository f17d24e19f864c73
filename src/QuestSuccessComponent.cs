/*
 * Loads success values per difficulty into an array indexed by each row's Level. The array has one
 * slot more than the number of rows.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
public class QuestSuccessElement
{
	public int Easy;
	public int Medium;
	public int Hard;
	public int VeryHard;
	public int Extreme;
}

[Serializable]
public class QuestSuccessComponent : BaseComponent
{
	public QuestSuccessElement[] SuccessCurve;

	public override void InitializeComponent( string entityName, Dictionary<string, object> componentData )
	{
		List<object> dataArray = componentData["Data"] as List<object>;
		SuccessCurve = new QuestSuccessElement[dataArray.Count + 1];
		foreach(object obj in dataArray) 
		{
			QuestSuccessElement successElement = new QuestSuccessElement();
			Dictionary<string, object> dictData = obj as Dictionary<string, object>;
			successElement.Easy = (int)dictData["Easy"];
			successElement.Medium = (int)dictData["Medium"];
			successElement.Hard = (int)dictData["Hard"];
			successElement.VeryHard = (int)dictData["VeryHard"];
			successElement.Extreme = (int)dictData["Extreme"];

			SuccessCurve[(int)dictData["Level"]] = successElement;			
		}
		
		base.InitializeComponent(entityName, componentData);
	}
}
