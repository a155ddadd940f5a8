/*
 * Designer-tuned game numbers kept in one serializable block inside GameStorage. Each is an
 * auto-property whose backing field Unity serializes, so the values come from the inspector and
 * code can only read them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Common
{
    [System.Serializable]
    // Here is the main desing settings
    public class GameBaseParameters
    {
        [field: Header("Game parameters")]
        [field: SerializeField] public int CoastBaseResource { get; private set; } = 1;
        [field: SerializeField] public int CoastBonusResource { get; private set; } = 3;
        [field: SerializeField] public float PeriodDuration { get; private set; } = 180;
        [field: SerializeField] public float InvasionDuration { get; private set; } = 60;
        [field: SerializeField] public float BaseTimeBetweenEnemies { get; private set; } = 3;
        [field: SerializeField] public float MinimumTimeBetweenEnemies { get; private set; } = 0.2f;

        /// <summary>
        /// Starts empty; the colours are filled in the inspector.
        /// </summary>
        [field: SerializeField] public List<Color> GradeColors { get; private set; } = new();

        [field: Header("Rate Us")]
        [field: SerializeField] public int PlayerLevelToRateUs { get; private set; } = 1;
        /// <summary>
        /// Defaults to 3600 * 24 * 3 = 259200.
        /// </summary>
        [field: SerializeField] public int ReRateUsDelta { get; private set; } = 3600 * 24 * 3;

        [field: Header("ADS Block")]
        [field: SerializeField] public int PlayerLevelToInterstitial { get; private set; } = 2;
    }
}
