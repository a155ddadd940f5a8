/*
 * A world-space panel over a factory. It shows the factory's resource icon, stockpile, name and
 * level, and pops up an upgrade block while the player stands in its trigger. Init must run before
 * the player can enter, because ConfigureButton reads the factory it stores. On each entry,
 * ConfigureButton picks upgrade mode or "need castle" mode by comparing the factory's hex level
 * plus the tower's CastleDependency with the player's castle level. InteractAction reports
 * entering (true) and leaving (false). VideoMaker actions hide or show the whole bar, and
 * canShowUI remembers the hidden state so Init does not reactivate it.
 */
using DG.Tweening;
using ResourcesCode;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Common;
using PlayerCode;
using SoundManagerCode;
using System;

namespace Factory
{
    public class FactoryStatusBar : MonoBehaviour
    {
        [Header("Storages")]
        [SerializeField] private ResourcesStorage resourcesStorageSO;
        [SerializeField] private PlayerStorage playerStorageSO;
        [SerializeField] private GameStorage gameStorageSO;

        [Header("Components")]
        [SerializeField] private Transform barContainer;
        [SerializeField] private Transform interactionPanel;
        [SerializeField] private Transform normalMode;
        [SerializeField] private Transform needCastleMode;
        [SerializeField] private TMP_Text castlrLevelText;

        [Header("Upgrade Block")]
        [SerializeField] private Button upgradeButton;
        [SerializeField] private TMP_Text upgradeCost;
        [SerializeField] private TMP_Text levelText;

        [Header("Info Block")]
        [SerializeField] private TMP_Text resourceCount;
        [SerializeField] private Image resourceIcon;
        
        /// <summary>
        /// Invoked with true when the player enters the trigger and false when they leave.
        /// </summary>
        public Action<bool> InteractAction;
        
        private readonly string castlePrefix = "LV";
        private FactoryController concreteFactory;
        /// <summary>
        /// False while VideoMaker has switched UI off. Init checks it before activating
        /// barContainer.
        /// </summary>
        private bool canShowUI = true;

        private void OnEnable()
        {
            // Starts the 0.2-second shrink of the interaction panel, so it is hidden until the
            // player arrives.
            HideBar();
            VideoMaker.SwitchOffAllUIAction += SwitchOffUI;
            VideoMaker.SwitchOnAllUIAction += SwitchOnUI;
        }
        
        private void OnDisable()
        {
            VideoMaker.SwitchOffAllUIAction -= SwitchOffUI;
            VideoMaker.SwitchOnAllUIAction -= SwitchOnUI;
        }

        private void OnTriggerEnter(Collider _other)
        {
            if (_other.tag.Equals(Tags.Player))
            {
                ConfigureButton();
                ShowBar();
                InteractAction?.Invoke(true);
            }
        }

        private void OnTriggerExit(Collider _other)
        {
            if (_other.tag.Equals(Tags.Player))
            {
                HideBar();
                InteractAction?.Invoke(false);
            }
        }

        public void Init(FactoryController _factory)
        {
            concreteFactory = _factory;
            if (canShowUI)
            {
                barContainer.gameObject.SetActive(true);
            }
            resourceIcon.sprite = resourcesStorageSO.GetResourceSprite(concreteFactory.FactoryType);
            // Initial stockpile only. Later counts arrive through SetCount.
            resourceCount.text = concreteFactory.ConcreteHex.ZoneStockpile.ToString();
            levelText.text = $"{concreteFactory.GetConcreteFactorySettings.BuildingName}" +
                             $"\n{castlePrefix} {concreteFactory.ConcreteHex.GetHexLevel}";
        }

        public void SetCount(int _count)
        {
            resourceCount.text = _count.ToString();
        }
        
        private void ConfigureButton()
        {
            // Upgrades are allowed when hex level plus CastleDependency does not exceed the castle
            // level. For example, level 2 with dependency 1 needs castle level 3 or higher.
            if (concreteFactory.ConcreteHex.GetHexLevel +
                gameStorageSO.GetConcreteBuildingSettings(HexType.Tower).CastleDependency <= 
                playerStorageSO.ConcretePlayer.GetCastleLevel())
            {
                normalMode.gameObject.SetActive(true);
                needCastleMode.gameObject.SetActive(false);
                // Price = BaseUpgradePrice × level^UpgradeFactor, truncated to int. For example,
                // base 100, level 2 and factor 1.5 give 282.84, which becomes 282.
                int upgradePrice = (int)(concreteFactory.GetConcreteFactorySettings.BaseUpgradePrice * 
                                         Mathf.Pow(concreteFactory.ConcreteHex.GetHexLevel, concreteFactory.GetConcreteFactorySettings.UpgradeFactor));
                upgradeCost.text = upgradePrice.ToString();
                // Checked only when ConfigureButton runs (on entry and after an upgrade). Coins
                // gained while standing in the trigger do not re-enable the button.
                upgradeButton.interactable = playerStorageSO.ConcretePlayer.GetCoinInfo() >= upgradePrice;
                // Clears earlier handlers so repeated configuration does not stack listeners that
                // would upgrade several times per click.
                upgradeButton.onClick.RemoveAllListeners();
                upgradeButton.onClick.AddListener(() =>
                {
                    SoundManager.PlaySomeSoundOnce?.Invoke(SoundType.ButtonClick);
                    // Passes Coin and the captured price to the player's GetResource before the
                    // factory upgrades.
                    playerStorageSO.ConcretePlayer.GetResource(ResourceType.Coin, upgradePrice);
                    concreteFactory.Upgrade();
                    // Reconfigures so the price, button state and mode match the new level and
                    // coin balance.
                    ConfigureButton();
                });
            }
            else
            {
                // Shows the castle level required, for example "LV 3" for hex level 2 and
                // dependency 1.
                castlrLevelText.text =
                    $"{castlePrefix} {concreteFactory.ConcreteHex.GetHexLevel + gameStorageSO.GetConcreteBuildingSettings(HexType.Tower).CastleDependency}";
                normalMode.gameObject.SetActive(false);
                needCastleMode.gameObject.SetActive(true);
            }
        }
        
        private void HideBar()
        {
            interactionPanel.DOScale(0, 0.2f);
        }
		
        private void ShowBar()
        {
            // Scales the panel up over 0.3 seconds; HideBar scales it back to zero over 0.2
            // seconds.
            interactionPanel.DOScale(1, 0.3f);
        }
        
        private void SwitchOffUI()
        {
            canShowUI = false;
            barContainer.gameObject.SetActive(false);
        }
		
        private void SwitchOnUI()
        {
            canShowUI = true;
            barContainer.gameObject.SetActive(true);
        }
    }
}
