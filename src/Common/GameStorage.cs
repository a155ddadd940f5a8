/*
 * ScriptableObject asset, created from the asset menu, that bundles the game parameters with a
 * list of per-building settings and serves lookups by hex type.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Common
{
    [CreateAssetMenu(menuName = "ScriptableObjects/GameStorage", fileName = "GameStorage")]
    public class GameStorage : ScriptableObject
    {
        [Header("GameBaseParameters")]
        [SerializeField] private GameBaseParameters gameBaseParameters;

        public GameBaseParameters GameBaseParameters { get { return gameBaseParameters; } }

        [Header("Buildings Settings")]
        [SerializeField] private List<BuildingSettings> buildingSettingsList = new();

        /// <summary>
        /// Calll this method to get the concrete Hex settings
        /// </summary>
        /// <param name="_buildingType"></param>
        /// <returns> Hex Settings </returns>
        public BuildingSettings GetConcreteBuildingSettings(HexType _buildingType)
        {
            // List.Find returns the first entry whose type matches, so a duplicate type is
            // shadowed, and it returns null when no entry matches.
            return buildingSettingsList.Find(someBuilding => someBuilding.BuildingType == _buildingType);
        }
    }
}
