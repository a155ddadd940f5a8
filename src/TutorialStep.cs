/*
 * Inspector-edited data for one tutorial step: its type decides which fields apply, the hex
 * position or the resource type and count.
 */
using PlayerCode;
using UnityEngine;

[System.Serializable]
public class TutorialStep
{
    // Tutorial step parameters
    [field: Header("Point Parameters")]
    [field: SerializeField] public TutorialType GetTutorialType { get; private set; }
    [field: SerializeField] public Vector2 GetHexPosition { get; private set; } = Vector2.zero;
    [field: SerializeField] public ResourceType GetResourceType { get; private set; }
    [field: SerializeField] public int GetResourceCount { get; private set; }
}
