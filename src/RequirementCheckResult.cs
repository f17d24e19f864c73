/*
 * Carries the outcome of evaluating requirements: a success flag and non-null lists of failed and
 * conditional requirements.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class RequirementCheckResult {
	public bool Success;
	public List<Requirement> FailedRequirements = new List<Requirement>();
	public List<Requirement> ConditionalRequirements = new List<Requirement>();
}
