/*
 * Holds inspector switches for hex debug overlays and hex price inputs, plus static flags with
 * matching names that other code can read without a reference to this component.
 */
using UnityEngine;

namespace Common
{
    public class WorldGizmos : MonoBehaviour
    {
        [Header("Gizmos Settings")]
        [SerializeField] private bool drawHexCoordinate = true;
        [SerializeField] private bool drawHexConnections = true;
        [SerializeField] private bool drawHexPrice = true;
        [SerializeField] private bool drawHexStatus = true;

        [Header("Hex Price Parameters")]
        [SerializeField] private int baseHexPrice = 100;
        [SerializeField] private float hexPriceFactor = 1.1f;

        /// <summary>
        /// These are static and start as true on their own, independent of the serialized toggles
        /// above.
        /// </summary>
        public static bool DrawHexCoordinate = true;
        public static bool DrawHexConnections = true;
        public static bool DrawHexPrice = true;
        public static bool DrawHexStatus = true;

        private HexController tmpHex;
    }
}
