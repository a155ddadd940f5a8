/*
 * Holds one hex cell's serializable data and the commands that change it. State, position, type
 * and level can be set only from inside the class, while price and stockpile are open to any
 * caller. Opening a hex raises a shared static event.
 */
using System;
using UnityEngine;

[Serializable]
public class Hex : ICloneable
{
    [field: Header("Hex Parameters")]
    [field: SerializeField] public HexState GetHexState { get; private set; }
    [field: SerializeField] public Vector2Int GetHexPosition { get; private set; } = Vector2Int.zero;
    [field: SerializeField] public HexType GetHexType { get; private set; }
    [field: SerializeField] public int GetHexLevel { get; private set; }
    [field: SerializeField] public int ZonePrice { get; set; }
    [field: SerializeField] public int ZoneStockpile { get; set; }

    /// <summary>
    /// Static, so one delegate serves every Hex; subscribers learn that some hex opened, not which
    /// one.
    /// </summary>
    public static Action OpenHexAction;

    #region Commands

    public void MakeAvailable() => GetHexState = HexState.Available;

    public void OpenHex()
    {
        GetHexState = HexState.Open;

        OpenHexAction?.Invoke();
    }

    public void UpgradeHex()
    {
        GetHexLevel = GetHexLevel + 1;
    }

    #endregion

    #region Adding

    /// <summary>
    /// Copies each field into a new Hex, so later upgrades or state changes on the copy leave this
    /// one as it was.
    /// </summary>
    public object Clone()
    {
        Hex _newHex = new Hex();

        _newHex.GetHexState = GetHexState;
        _newHex.GetHexPosition = new Vector2Int(GetHexPosition.x, GetHexPosition.y);
        _newHex.GetHexType = GetHexType;
        _newHex.GetHexLevel = GetHexLevel;
        _newHex.ZonePrice = ZonePrice;
        _newHex.ZoneStockpile = ZoneStockpile;

        return _newHex;
    }

    #endregion
}
