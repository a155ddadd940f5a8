/*
 * Shows the tool model matching a requested tool type and hides every other listed one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WorkmanItemSelector : MonoBehaviour
{
    [System.Serializable]
    private class ToolTransform
    {
        [field: SerializeField] public PlayerCode.ToolType GetToolType { get; private set; }
        [field: SerializeField] public GameObject ToolObject { get; private set; }
    }

    [Header("Tools")]
    [SerializeField] private List<ToolTransform> toolTransforms = new List<ToolTransform>();

    #region Command

    public void ItemShow(PlayerCode.ToolType _toolType)
    {
        // Runs as a coroutine, so the swap is deferred by its wait rather than done in this call.
        // Passing None hides all tools unless an entry is listed under None.
        StartCoroutine(_ItemShow(_toolType));
    }

    private IEnumerator _ItemShow(PlayerCode.ToolType _tool, float _waitTime = 0.0f)
    {
        yield return new WaitForSeconds(_waitTime);

        foreach (ToolTransform tool in toolTransforms)
        {
            if (tool.GetToolType == _tool)
            {
                tool.ToolObject.SetActive(true);
            }
            else
            {
                tool.ToolObject.SetActive(false);
            }
        }

        yield return null;
    }

    #endregion
}
