/*
 * Keeps a pool of reward coins created on Awake. While enabled, it answers the static
 * PlayRewardAction by launching the first inactive coin at the given position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Environment
{
    public class RewardController : MonoBehaviour
    {
        [Header("Components")]
        [SerializeField] private RewardCoinObject rewardCoinPrefab;
        [SerializeField] private Transform coinParent;

        [Header("Settings")]
        [SerializeField] private int startCountPool = 20;

        private List<RewardCoinObject> coinsPool = new();

        /// <summary>
        /// Static, so enemies can request a coin without a reference to this controller.
        /// </summary>
        public static Action<Vector3, int> PlayRewardAction;

        private void OnEnable()
        {
            PlayRewardAction += PlayReward;
        }

        private void OnDisable()
        {
            PlayRewardAction -= PlayReward;
        }

        private void Awake()
        {
            CreatePool();
        }

        private void CreatePool()
        {
            coinsPool.Clear();
            // The inclusive bound creates startCountPool + 1 coins, 21 with the default 20.
            for (int i = 0; i <= startCountPool; i++)
            {
                RewardCoinObject item = Instantiate(rewardCoinPrefab.gameObject, coinParent).GetComponent<RewardCoinObject>();

                item.gameObject.SetActive(false);

                coinsPool.Add(item);
            }
        }

        private void PlayReward(Vector3 _position, int _reward)
        {
            // Any inactive coin is free; if every coin is active, nothing spawns and that reward
            // is not given.
            RewardCoinObject _selectedCoin = coinsPool.Find(_coin => !_coin.gameObject.activeSelf);

            if (_selectedCoin != null)
            {
                _selectedCoin.StartReward(_reward, _position);
            }
        }
    }
}
