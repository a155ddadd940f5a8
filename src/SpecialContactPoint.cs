/*
 * Raises ContactAction when a collider whose tag equals the one passed to Init enters this
 * object's trigger.
 */
using System;
using UnityEngine;

public class SpecialContactPoint : MonoBehaviour
{
    public Action ContactAction;
    private string interestingTag;

    public void Init(string _tag)
    {
        interestingTag = _tag;
    }

    private void OnTriggerEnter(Collider _other)
    {
        if (interestingTag != "")
            if (_other.tag.Equals(interestingTag))
                ContactAction?.Invoke();
    }
}
