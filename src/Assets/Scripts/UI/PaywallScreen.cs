using Evo.FieldGuide;
using I2.Loc;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Paywall screen.
/// </summary>
public class PaywallScreen : MonoBehaviour
{
    // UI Components
    public Image PaywallTitle;
    public Button PaywallCloseButton;
    public Button PaywallBuyButton;
    public Button PaywallRestoreButton;
    public TextMeshProUGUI PriceText;
    public TextMeshProUGUI RegularText;
    public TextMeshProUGUI SaleText;

    [HideInInspector]
    public FieldGuideManager MenuManager;

    [HideInInspector]
    public CampaignMapInteractions CampaignManager;

    // Flag for showing purchase buttons
    private bool _buying;

    // Language Constants
    private const string IMAGE_PATH = "Image_Path";

    /// <summary>
    /// Set only from Update once an unlock succeeds. After that Update does nothing for this
    /// instance.
    /// </summary>
    private bool _paid;
    public bool Paid
    {
        get { return _paid; }
        private set { _paid = value; }
    }

    // iOS layout modifiers
    private Vector2 IOS_TEXT_POSITION = new Vector2(-200f, -60f);
    private Vector2 IOS_BUY_POSITION = new Vector2(120f, -55f);

    /// <summary>
    /// Awake this instance.
    /// </summary>
    private void Awake()
    {
        // Localized textures
        PaywallTitle.sprite = Resources.Load<Sprite>("UI/Titles/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Title_EnjoyingEvo");
        PaywallBuyButton.image.sprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Onboarding/Button_BuyNow_Default");
        PaywallBuyButton.spriteState = new SpriteState()
        {
            highlightedSprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Onboarding/Button_BuyNow_Hover")
        };

        // Sale strings
        if (PlatformManager.Instance.PaywallSaleActive)
        {
            // These texts change only while a sale is active. Otherwise PriceText, RegularText and
            // SaleText keep their scene state.
            PriceText.SetText(PlatformManager.Instance.PaywallPrice);

            RegularText.gameObject.SetActive(true);
            RegularText.SetText(PlatformManager.Instance.PaywallRegular);

            SaleText.gameObject.SetActive(true);
            SaleText.SetText(PlatformManager.Instance.PaywallSale);
        }
    }

    /// <summary>Update on a time slice.</summary>
    private void Update()
    {
        if (Paid)
        {
            return;
        }

        // Update buttons after a completed in-app purchase request
        if (_buying && PlatformManager.Instance.UnlockActionComplete)
        {
            _buying = false;
            if (PlatformManager.Instance.PlatformUnlocked)
            {
                Paid = true;
                CloseDialog();
            }
            else
            {
                PaywallCloseButton.gameObject.SetActive(true);
                PaywallBuyButton.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Called to display the paywall screen.
    /// </summary>
    public void OpenDialog()
    {
        // Analytics: Paywall enabled
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Clear();
        param.Add("version", Application.version);
        param.Add("os", SystemInfo.operatingSystem);
        EvoAnalytics.LogCustomEvent("paywallOpened", param);

        // Toggle to active
        gameObject.SetActive(true);
    }
    
    /// <summary>Closes the paywall dialog.</summary>
    public void CloseDialog()
    {
        gameObject.SetActive(false);
    }
    
    /// <summary>Initiates in-app purchase.</summary>
    public void OnPayNow()
    {
        // A request is already in flight, so a second purchase is ignored.
        if (_buying)
        {
            return;
        }

        // Analytics metadata
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Clear();
        param.Add("version", Application.version);
        param.Add("os", SystemInfo.operatingSystem);

        // Analytics: Register interaction with Pay-Now button
        EvoAnalytics.LogCustomEvent("paywallUsed", param);

        // Set flags
        _buying = true;

        // Toggle button visibility
        PaywallCloseButton.gameObject.SetActive(false);
        // Close and buy stay hidden until Update sees the request finish, so the dialog cannot be
        // dismissed mid-purchase.
        PaywallBuyButton.gameObject.SetActive(false);

        // Begin in-app purchase flow
        PlatformManager.Instance.InitiateGameUnlock();
    }

    /// <summary>
    /// Restores in-app purchases.
    /// </summary>
    public void OnRestorePurchases()
    {
        // Restore is refused while any request is pending or when the platform cannot restore
        // transactions.
        if (_buying || !PlatformManager.Instance.CanRestoreTransactions)
        {
            return;
        }

        // Analytics metadata
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Clear();
        param.Add("version", Application.version);
        param.Add("os", SystemInfo.operatingSystem);

        // Analytics: Register interaction with Restore button
        EvoAnalytics.LogCustomEvent("paywallRestore", param);

        // Set flags
        _buying = true;

        // Toggle button visibility
        PaywallCloseButton.gameObject.SetActive(false);
        PaywallBuyButton.gameObject.SetActive(false);

        // Begin restore flow
        PlatformManager.Instance.RestoreTransactions();
    }

    /// <summary>
    /// Prompts the user to exit the paywall dialog screen.
    /// </summary>
    public void OnClose()
    {
        // The user cannot close the dialog during a request. CloseDialog itself has no such check
        // and is called by Update on success.
        if (_buying)
        {
            return;
        }

        CloseDialog();
    }
}
