/*
 * Same as SimpleShopItemEntry except that openItemAnimKey returns 1.
 */
using UnityEngine;

public class PremiumShopItemEntry : SimpleShopItemEntry
{
    protected override int openItemAnimKey
    {
        get
        {
            return 1;
        }
    }
}
