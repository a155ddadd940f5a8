/*
 * Connects two Cinemachine cameras to gameplay events. At level start the player camera follows
 * the player and the area camera follows the castle. Each period, tutorial or invasion start
 * resizes the player camera's orthographic lens. On wake it also publishes the main camera and the
 * world UI target into the shared dependency container for other objects to read.
 */
using Cinemachine;
using UnityEngine;

namespace Common
{
    public class CameraController : MonoBehaviour
    {
        [Header("Storages")]
        [SerializeField] private DependencyContainer dependencyContainerSO;
        [SerializeField] private Transform worldUITarget;

        [Header("Settings")]
        [SerializeField] private float periodCamSize = 12;
        [SerializeField] private float invasionCamSize = 10;

        [Header("Virtual Cameras")]
        [SerializeField] private CinemachineVirtualCamera playerCamera;
        [SerializeField] private CinemachineVirtualCamera areaCamera;

        [field: Header("Main Camera")]
        [field: SerializeField] public Camera GetMainCamera { get; private set; }

        #region Base Unity Functions

        private void Awake()
        {
            // Enemies read the world UI target from this container when they wake, so both values
            // must be set before any enemy exists.
            dependencyContainerSO.GetCamera = GetMainCamera;
            dependencyContainerSO.GetWorldUiTarget = worldUITarget;
        }

        private void OnEnable()
        {
            GameManager.LevelStartAction += LevelStartReaction;
            GameManager.StartPeriodAction += StartPeriodReaction;
            // The tutorial reuses the period framing.
            GameManager.StartTutorialAction += StartPeriodReaction;
            GameManager.StartInvasionAction += StartInvasionReaction;
        }

        private void OnDisable()
        {
            GameManager.LevelStartAction -= LevelStartReaction;
            GameManager.StartPeriodAction -= StartPeriodReaction;
            GameManager.StartTutorialAction -= StartPeriodReaction;
            GameManager.StartInvasionAction -= StartInvasionReaction;
        }

        #endregion //Base Unity Functions

        #region Event Reaction

        private void LevelStartReaction()
        {
            playerCamera.Follow = dependencyContainerSO.GetPlayerController.transform;
            areaCamera.Follow = dependencyContainerSO.GetCastleController.transform;
        }

        private void StartInvasionReaction()
        {
            // Orthographic size is half the visible height, so 10 shows 20 world units vertically,
            // a closer view than the period's 12.
            playerCamera.m_Lens.OrthographicSize = invasionCamSize;
        }

        private void StartPeriodReaction()
        {
            playerCamera.m_Lens.OrthographicSize = periodCamSize;
        }

        #endregion //Event Reaction
    }
}
