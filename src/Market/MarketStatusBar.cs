/*
 * A multiplier badge over a market. Init sets the resource icon and the "x" multiplier text. The
 * panel scales up while the player is inside the trigger and back to zero when they leave.
 * VideoMaker actions hide or show the bar, and canShowUI keeps Init from reactivating it while UI
 * is switched off.
 */
using DG.Tweening;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Market
{
    public class MarketStatusBar : MonoBehaviour
    {
        [Header("Components")]
        [SerializeField] private Transform statusBar;
        [SerializeField] private Image resourceIcon;
        [SerializeField] private TMP_Text bonusText;

        private bool canShowUI = true;
        
        private void OnEnable()
        {
            // Starts scaled down so the badge appears only on player contact.
            HideBar();
            Common.VideoMaker.SwitchOffAllUIAction += SwitchOffUI;
            Common.VideoMaker.SwitchOnAllUIAction += SwitchOnUI;
        }

        private void OnDisable()
        {
            Common.VideoMaker.SwitchOffAllUIAction -= SwitchOffUI;
            Common.VideoMaker.SwitchOnAllUIAction -= SwitchOnUI;
        }

        private void OnTriggerEnter(Collider _other)
        {
            if (_other.tag.Equals(Tags.Player))
            {
                ShowBar();
            }
        }
		
        private void OnTriggerExit(Collider _other)
        {
            if (_other.tag.Equals(Tags.Player))
            {
                HideBar();
            }
        }

        public void Init(Sprite _sprite, int _multiplier)
        {
            // Skips activation while UI is switched off. SwitchOnUI will activate the bar later.
            if (canShowUI)
            {
                statusBar.gameObject.SetActive(true);
            }
            // A multiplier of 3 displays "x3".
            bonusText.text = $"x{_multiplier}";
            resourceIcon.sprite = _sprite;
        }

        private void HideBar()
        {
            statusBar.DOScale(0, 0.2f);
        }
		
        private void ShowBar()
        {
            statusBar.DOScale(1, 0.3f);
        }
        
        private void SwitchOffUI()
        {
            canShowUI = false;
            statusBar.gameObject.SetActive(false);
        }
		
        private void SwitchOnUI()
        {
            canShowUI = true;
            statusBar.gameObject.SetActive(true);
        }
    }
}
