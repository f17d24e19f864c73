/*
 * Holds the fill graphic of one enchantment level marker.
 */
using UnityEngine;

public class EnchantmentLevelIcon : MonoBehaviour
{
    #region Public vars
    public GameObject FilledIconRoot;
    #endregion
}
