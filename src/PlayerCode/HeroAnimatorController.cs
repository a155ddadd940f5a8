/*
 * Forwards each Attack call to every listener of the static AttackAction, if there is one.
 */
using System;
using UnityEngine;

namespace PlayerCode
{
    public class HeroAnimatorController : MonoBehaviour
    {
        public static Action AttackAction;

        public void Attack()
        {
            AttackAction?.Invoke();
        }
    }
}
