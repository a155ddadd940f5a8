/*
 * Holds one player's serializable save state: tutorial progress, ad and consent flags, owned
 * hexes, resource counts, closed event ids, survival days and settings. Resource changes go
 * through AddResource and GetResource. Both look up the first ResourceUnit of the requested type
 * in PlayerResources, create one on demand, and raise the static ChangeResCountAction with that
 * type's new total. Hexs feeds the building and castle queries. ResourceUnit is the mutable
 * type-and-count pair stored in the list.
 */
using Service;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PlayerCode
{
    [Serializable]
    public class Player
    {
        /// <summary>
        /// TutorialStep only rises, through FinishTutorialStep; nothing in this class resets it.
        /// </summary>
        [field: SerializeField] public int TutorialStep { get; private set; } = 0;

        [field: SerializeField] public bool IsTutorialComplite { get; private set; } = false;

        [field: Header("No ADS")]
        [field: SerializeField] public bool IsBuyADSOffer { get; set; } = false;

        [field: Header("GDPR")]
        [field: SerializeField] public bool IsGDPRUsed { get; set; }

        [SerializeField] public bool IsRateUs = false;

        [field: Header("Player Property")]
        [field: SerializeField] public List<Hex> Hexs { get; private set; } = new();
        [field: SerializeField] public List<ResourceUnit> PlayerResources { get; private set; } = new();
        [field: SerializeField] public List<int> PastEvents { get; private set; } = new();

        [field: Header("Player Progress")]
        [field: SerializeField] public int SurvivalDays { get; private set; } = 1;

        [field: Header("Settings")]
        [field: SerializeField] public bool IsMusicOn { get; set; } = true;
        [field: SerializeField] public bool IsSoundOn { get; set; } = true;
        [field: SerializeField] public bool IsVibrationOn { get; set; } = true;
        [field: SerializeField] public JsonDateTime DateLastRateTry { get; set; } = new();

        /// <summary>
        /// Static, so it fires for changes on any Player instance; the int is the type's count
        /// after the change, not the delta.
        /// </summary>
        public static Action<ResourceType, int> ChangeResCountAction;

        /// <summary>
        /// A new Player starts with 200 Coin and an explicit zero Wood entry, and any
        /// ChangeResCountAction subscribers already receive both calls here.
        /// </summary>
        public Player()
        {
            AddResource(ResourceType.Coin, 200);
            AddResource(ResourceType.Wood, 0);
        }

        /// <summary>
        /// Records an event id once; a repeated id is ignored, so PastEvents holds no duplicates
        /// added here.
        /// </summary>
        public void CloseEvent(int _id)
        {
            if (!PastEvents.Contains(_id))
            {
                PastEvents.Add(_id);
            }
        }

        public void FinishTutorialStep()
        {
            TutorialStep++;
        }

        public void FinishTutorial()
        {
            IsTutorialComplite = true;
        }

        /// <summary>
        /// Skips a hex that List.Contains already finds in Hexs.
        /// </summary>
        public void AddHexInfo(Hex _hex)
        {
            if (!Hexs.Contains(_hex))
            {
                Hexs.Add(_hex);
            }
        }

        public void AddResource(ResourceType _resType, int _count)
        {
            // The first unit whose type matches is used; AddResource only appends when none
            // exists.
            ResourceUnit resourceUnit = PlayerResources.Find(someRes => someRes.GetResourceType == _resType);

            // For a new type the entry starts at _count, so the event reports that as the total.
            // Example: adding 5 Wood with no Wood entry stores and reports 5.
            if (resourceUnit == null)
            {
                PlayerResources.Add(new(_resType, _count));
                ChangeResCountAction?.Invoke(_resType, _count);
            }
            else
            {
                // For an existing type the count is summed, so holding 200 Coin and adding 50
                // reports 250; a negative _count subtracts with no lower bound here.
                resourceUnit.ResourceCount += _count;
                ChangeResCountAction?.Invoke(_resType, resourceUnit.ResourceCount);
            }
        }

        /// <summary>
        /// Expects a Coin entry, which the constructor creates; without one Find returns null and
        /// reading ResourceCount throws.
        /// </summary>
        public int GetCoinInfo()
        {
            return PlayerResources.Find(someRes => someRes.GetResourceType == ResourceType.Coin).ResourceCount;
        }

        /// <summary>
        /// Withdraws up to _count and returns how much was actually taken, clamped to what is held.
        /// Example: holding 5 Wood, asking for 8 takes 5, leaves 0 and returns 5; asking for 3
        /// leaves 2 and returns 3.
        /// </summary>
        public int GetResource(ResourceType _resType, int _count)
        {
            ResourceUnit resourceUnit = PlayerResources.Find(someRes => someRes.GetResourceType == _resType);

            // A missing type first gets a zero entry, so the withdrawal below takes 0 and still
            // raises the event.
            if (resourceUnit == null)
            {
                PlayerResources.Add(new(_resType, 0));
            }

            ResourceUnit resource = PlayerResources.Find(someRes => someRes.GetResourceType == _resType);

            if (resource.ResourceCount >= _count)
            {
                resource.ResourceCount -= _count;
                ChangeResCountAction?.Invoke(_resType, resource.ResourceCount);
                return _count;
            }
            else
            {
                _count = resource.ResourceCount;
                resource.ResourceCount -= _count;
                ChangeResCountAction?.Invoke(_resType, resource.ResourceCount);
                return _count;
            }
        }

        /// <summary>
        /// Reports the held amount, and maps a missing entry or a zero or negative count to 0.
        /// </summary>
        public int HaveResources(ResourceType _resType)
        {
            ResourceUnit resourceUnit = PlayerResources.Find(someRes => someRes.GetResourceType == _resType);

            if(resourceUnit == null || resourceUnit.ResourceCount <= 0)
            {
                return 0;
            }
            else
            {
                return resourceUnit.ResourceCount;
            }
        }

        public void FinishPeriod()
        {
            SurvivalDays++;
        }

        /// <summary>
        /// Only the day counter goes back to 1; tutorial state, resources, hexes and past events
        /// are left as they are.
        /// </summary>
        public void ResetProgress()
        {
            SurvivalDays = 1;
        }

        /// <summary>
        /// A hex counts as a building of that type only while its state is Open.
        /// </summary>
        public bool HaveBuilding(HexType _hexType)
        {
            return Hexs.Find(_someHex => _someHex.GetHexType == _hexType && _someHex.GetHexState == HexState.Open) != null;
        }

        /// <summary>
        /// Reads the first Castle hex in Hexs regardless of its state; with no Castle hex Find
        /// returns null and the level read throws.
        /// </summary>
        public int GetCastleLevel()
        {
            return Hexs.Find(_someHex => _someHex.GetHexType == HexType.Castle).GetHexLevel;
        }
    }

    /// <summary>
    /// One resource type with its held count. The type is fixed at construction, and Player changes
    /// the count in place.
    /// </summary>
    [Serializable]
    public class ResourceUnit
    {
        [field: SerializeField] public ResourceType GetResourceType { get; private set; }
        [field: SerializeField] public int ResourceCount { get; set; }

        public ResourceUnit(ResourceType _resType, int _count)
        {
            GetResourceType = _resType;
            ResourceCount = _count;
        }
    }
}
