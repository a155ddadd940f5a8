/*
 * Inspector-editable tuning for one building type (name, upgrade price inputs and castle
 * dependency), kept in GameStorage's list and found there by BuildingType.
 */
using System;
using UnityEngine;

namespace Common
{
    [Serializable]
    public class BuildingSettings
    {
        [field: SerializeField] public HexType BuildingType { get; private set; }
        [field: SerializeField] public string BuildingName { get; private set; }
        [field: SerializeField] public int BaseUpgradePrice { get; private set; } = 100;
        [field: SerializeField] public float UpgradeFactor { get; private set; } = 1.3f;
        [field: SerializeField] public int CastleDependency { get; private set; } = 1;
    }
}
