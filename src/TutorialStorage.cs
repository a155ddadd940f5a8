/*
 * Asset holding the ordered tutorial steps. The player's saved step index points into this list,
 * and the tutorial counts as finished once that index reaches the list length, so an empty list is
 * finished at once.
 */
using PlayerCode;
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(menuName = "ScriptableObjects/TutorialStorage",
    fileName = "TutorialStorage")]
public class TutorialStorage : ScriptableObject
{
    [SerializeField] private PlayerStorage playerStorageSO;
    
    [field: SerializeField] public List<TutorialStep> GetTutorial { get; private set; } = new List<TutorialStep>();    
    [field: SerializeField] public Transform TutorialTarget { get; set; }

    // Check if tutorial is finished
    public bool IsTutorialFinished()
    {
        return playerStorageSO.ConcretePlayer.TutorialStep >= GetTutorial.Count;
    }
}
