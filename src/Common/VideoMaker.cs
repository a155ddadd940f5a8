/*
 * Polls two configurable keys every frame and broadcasts static hide-all-UI and show-all-UI
 * events, which listeners such as enemies subscribe to.
 */
using System;
using UnityEngine;

namespace Common
{
    public class VideoMaker : MonoBehaviour
    {
        public static Action SwitchOffAllUIAction;
        public static Action SwitchOnAllUIAction;

        [Header("Key Binding")]
        [SerializeField] private string switchOffAllUIKey = "O";
        [SerializeField] private string switchOnAllUIKey = "P";

        private void Update()
        {
            if (Input.GetKeyDown(switchOffAllUIKey))
            {
                SwitchOffAllUIAction?.Invoke();
            }

            // The two checks are separate, so both events can fire in the same frame.
            if (Input.GetKeyDown(switchOnAllUIKey))
            {
                SwitchOnAllUIAction?.Invoke();
            }
        }
    }
}
