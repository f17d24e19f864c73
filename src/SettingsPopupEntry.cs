/*
 * Holds the on and off buttons and check markers for one settings row, so SettingsPopup can show
 * and hide them.
 */
using UnityEngine;
using System;

[Serializable]
public class SettingsPopupEntry
{
    public UIButton OnButton;
    public UIButton OffButton;
    public GameObject OnCheck;
    public GameObject OffCheck;
}
