/*
 * Pairs a resource name with an amount for a pending grant.
 */
using UnityEngine;

public class PendingGrant
{
    public string ResourceName;
    public int Amount;
    
    public PendingGrant(){}
}
