/*
 * Picks the bonus resource when enabled and again on each PreparePeriodAction, and shows its icon
 * and rate on the status bar. A sale happens on each trigger entry by a Player-tagged collider.
 * Each non-coin resource the player holds is taken in full and paid for in coins through the
 * player controller.
 */
using Common;
using PlayerCode;
using ResourcesCode;
using UnityEngine;

namespace Market
{
    /// <summary>
    /// The market on a Market hex buys every resource the player brings in. One resource, picked
    /// anew at each period's preparation, is bought at the bonus rate.
    /// </summary>
    public class MarketController : MonoBehaviour
    {
        [Header("Storages")]
        [SerializeField] private DependencyContainer dependencyContainerSO;
        [SerializeField] private PlayerStorage playerStorageSO;
        [SerializeField] private ResourcesStorage resourcesStorageSO;
        [SerializeField] private GameStorage gameStorageSO;

        [Header("Components")]
        [SerializeField] private MarketStatusBar marketStatusBar;

        private ResourceType bonusResource;

        #region UnityMethods

        private void OnEnable()
        {
            GameManager.PreparePeriodAction += SelectBonusResource;
            // Also called right away, so a bonus is set before the first period event.
            SelectBonusResource();
        }

        private void OnDisable()
        {
            GameManager.PreparePeriodAction -= SelectBonusResource;
        }

        private void OnTriggerEnter(Collider _other)
        {
            if (_other.tag.Equals(Tags.Player))
            {
                SellResources();
            }
        }

        #endregion

        private void SelectBonusResource()
        {
            // Coins are excluded so the bonus falls on something the market buys. The list needs
            // at least one non-coin entry for the random index to be valid.
            var resources = resourcesStorageSO.ResourcesList.FindAll(_resource => _resource.ResourceType != ResourceType.Coin);
            var bonus = resources[Random.Range(0, resources.Count)];
            bonusResource = bonus.ResourceType;
            marketStatusBar.Init(bonus.Icon, gameStorageSO.GameBaseParameters.CoastBonusResource);
        }

        // Every resource but coins is sold at its cost times the base or the bonus rate
        private void SellResources()
        {
            var parameters = gameStorageSO.GameBaseParameters;

            foreach (var resource in resourcesStorageSO.ResourcesList)
            {
                var count = playerStorageSO.ConcretePlayer.HaveResources(resource.ResourceType);
                if (resource.ResourceType == ResourceType.Coin || count == 0)
                {
                    continue;
                }

                // The player's whole count of this resource is removed before payment.
                playerStorageSO.ConcretePlayer.GetResource(resource.ResourceType, count);
                var rate = resource.ResourceType == bonusResource ? parameters.CoastBonusResource : parameters.CoastBaseResource;
                // For example, 4 wood with cost 2 at rate 3 pays 24 coins.
                dependencyContainerSO.GetPlayerController.AddResource(ResourceType.Coin, count * resource.ResourceCost * rate);
            }
        }
    }
}
