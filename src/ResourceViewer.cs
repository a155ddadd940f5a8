using DG.Tweening;
using PlayerCode;
using ResourcesCode;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Counter that slides in while its resource count is positive. It slides out and deactivates at
/// zero.
/// </summary>
public class ResourceViewer : MonoBehaviour
{
    [Header("Viewer Parameters")]
    [SerializeField] private ResourceType resourceType;

    [Header("Storages")]
    [SerializeField] private ResourcesStorage resourcesStorageSO;
    [SerializeField] private PlayerStorage playerStorageSO;

    [Header("Viewer Components")] 
    [SerializeField] private RectTransform viewerContainer;
    [SerializeField] private TMP_Text viewerText;
    [SerializeField] private Image viewerIcon;
    [SerializeField] private float offsetTime = .3f;
    [SerializeField] private float normalPositionX = 150f;
    private bool inMotion;

    #region UnityMethods

    private void Awake()
    {
        // Set icon of resource
        var res = resourcesStorageSO.GetResource(resourceType);
        if (res != null)
        {
            viewerIcon.sprite = res.Icon;
        }
        else
        {
            // Resources missing from the storage get no viewer.
            gameObject.SetActive(false);
        }
    }

    private void OnEnable()
    {
        // Unsubscribed only in OnDestroy, so a viewer that was hidden at zero still hears changes
        // and can show itself again; the removal first keeps one subscription over re-enables.
        Player.ChangeResCountAction -= ChangePlayerResourceReaction;
        Player.ChangeResCountAction += ChangePlayerResourceReaction;
        
        ShowResource(playerStorageSO.ConcretePlayer.HaveResources(resourceType));
    }
    
    private void OnDestroy()
    {
        Player.ChangeResCountAction -= ChangePlayerResourceReaction;
        viewerContainer.DOKill();
    }

    #endregion

    // Check if some resource have changed
    private void ChangePlayerResourceReaction(ResourceType _resourceType, int _resourceCount)
    {
        if (_resourceType == resourceType)
        {
            ShowResource(_resourceCount);
        }
    }
    
    // Animate start
    private void ShowResource(int _resourceCount)
    {
        // Just hide if we have add all
        if (_resourceCount <= 0)
        {
            // inMotion blocks a new slide while one is running. A change that arrives mid-slide
            // updates only the text until the slide ends and checks the count again.
            if (gameObject.activeInHierarchy && !inMotion)
            {
                inMotion = true;
                viewerContainer.DOAnchorPosX(-1f * normalPositionX, offsetTime)
                    .OnComplete(() =>
                {
                    gameObject.SetActive(false);
                    // Snaps back to the resting position while inactive.
                    viewerContainer.DOAnchorPosX(normalPositionX, 0f);
                    inMotion = false;
                    // A count that rose during the slide shows the viewer again.
                    ShowResource(playerStorageSO.ConcretePlayer.HaveResources(resourceType));
                });
            }
        }
        // Show current if we have more one
        else
        {
            // The text updates even when the viewer is already visible or sliding.
            viewerText.text = _resourceCount.ToString();

            if (!gameObject.activeInHierarchy && !inMotion)
            {
                inMotion = true;
                // Starts off to the side at -normalPositionX and slides to normalPositionX, from
                // -150 to 150 over 0.3 s with the defaults.
                viewerContainer.DOAnchorPosX(-1f * normalPositionX, 0f);
                viewerContainer.DOAnchorPosX(normalPositionX, offsetTime)
                    .OnComplete(() =>
                    {
                        inMotion = false;
                        // A count that fell to zero during the slide hides the viewer again.
                        ShowResource(playerStorageSO.ConcretePlayer.HaveResources(resourceType));
                    });
                gameObject.SetActive(true);
            }
        }
    }
}
