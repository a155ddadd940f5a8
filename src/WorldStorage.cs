/*
 * Empty ScriptableObject asset type, created from the ScriptableObjects menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "WorldStorage", menuName = "ScriptableObjects/WorldStorage")]
public class WorldStorage : ScriptableObject
{

}
