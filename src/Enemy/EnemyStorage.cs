/*
 * Defines the enemy kinds and a ScriptableObject asset that maps each EnemyType to its prefab.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Enemy
{
    public enum EnemyType
    {
        Warrior
    }

    [Serializable]
    public class EnemyInfo
    {
        [field: SerializeField] public EnemyType GetEnemyType { get; private set; }
        [field: SerializeField] public EnemyController EnemyPrefab { get; private set; }
    }

    [CreateAssetMenu(fileName = "EnemyStorage", menuName = "ScriptableObjects/EnemyStorage")]
    public class EnemyStorage : ScriptableObject
    {
        [Header("Enemies")]
        [SerializeField] private List<EnemyInfo> enemies = new List<EnemyInfo>();

        public List<EnemyInfo> Enemies => enemies;

        public int GetEnemiesTypCount => enemies.Count;

        public EnemyController GetConcreteEnemy(EnemyType _enemyType)
        {
            // The first entry with the type wins, and every type asked for needs an entry.
            return enemies.Find(_enemy => _enemy.GetEnemyType == _enemyType).EnemyPrefab;
        }
    }
}
