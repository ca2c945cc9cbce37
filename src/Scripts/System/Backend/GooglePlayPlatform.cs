/*
 * Identifies the player by the device's secure Android ID and sells the game unlock as a single
 * non-consumable Google Play product through Unity IAP. InitializePlatform must run first, because
 * it fills the device ID that login and linking pass to the backend. It also starts the store
 * setup that later hands the controller to OnInitialized. Purchase results come back through the
 * IStoreListener callbacks, which report to the platform manager and record the unlock in the save
 * file.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine.Purchasing;
using Core.API;

public class GooglePlayPlatform : Evolution.System.IPlatform, IStoreListener
{
    private PlatformManager _manager;
    private BackendManager _backend;
    private EvoSaveState _saveFile;
    private IStoreController _storeController;
    private IExtensionProvider _storeExtension;

    private string _deviceID;

    private const string UNLOCK_IAP = "com.dalteza.evolutiongame.unlock";

    public GooglePlayPlatform(PlatformManager manager, BackendManager backend, EvoSaveState saveFile)
    {
        _manager = manager;
        _backend = backend;
        _saveFile = saveFile;
    }

    #region IPlatform Required Methods
    public bool IsInitialized { get { return true; } }

    public void InitializePlatform()
    {
        // Reads Settings.Secure.ANDROID_ID through JNI via the current activity's content
        // resolver, so this requires the Android player.
        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaObject context = activity.Call<AndroidJavaObject>("getContentResolver");
        AndroidJavaClass secure = new AndroidJavaClass("android.provider.Settings$Secure");
        _deviceID = secure.CallStatic<string>("getString", context, "android_id");

        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        // The same string serves as both the product ID and its Google Play store ID.
        builder.AddProduct(UNLOCK_IAP, UnityEngine.Purchasing.ProductType.NonConsumable, new IDs { { UNLOCK_IAP, GooglePlay.Name } });
        UnityPurchasing.Initialize(this, builder);
    }

    private void ProcessAuthentication(bool success)
    {
    }

    public string PlatformName { get { return "Google Play"; } }
    public bool CanLinkAccount { get { return true; } }
    public bool IsLinked { get { return _backend.HasLinkToAndroid; } }

    public void LoginToBackendWithPlatform()
    {
        _backend.LoginWithAndroidDevice(_deviceID);
    }

    public void LinkBackendToPlatform()
    {
        _backend.LinkAndroidDeviceID(_deviceID);
    }

    public void UnlinkBackendToPlatform()
    {
        _backend.UnlinkAndroidDeviceID();
    }
    public bool HasOverlay { get { return false; } }
    public bool IsOverlayActive { get { return false; } }
    public string ProfileAlias { get { return Social.localUser.userName; } }

    /// <summary>
    /// Either the save's onboarding flag or a store receipt counts; until the store finishes
    /// initializing the controller is null, so only the save flag is checked.
    /// </summary>
    public bool Unlocked { get { return _saveFile.CampaignOnboarded || (_storeController != null && _storeController.products.WithID(UNLOCK_IAP).hasReceipt); } }
    /// <summary>
    /// IStoreListener interface methods
    /// </summary>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        _storeController = controller;
        _storeExtension = extensions;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {

    }

    public void InitiateGameUnlock() {
        // Does nothing if the store has not initialized yet, so neither the unlock nor the error
        // callback reaches the manager.
        if (_storeController != null) _storeController.InitiatePurchase(UNLOCK_IAP);
    }

    //IAP Processing
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        // Every purchase is treated as the unlock, since it is the only product registered;
        // returning Complete tells Unity IAP the purchase needs no further delivery.
        _manager.OnUnlockComplete();
        _saveFile.CampaignOnboarded = true;
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
    {
        _manager.OnUnlockError();
    }

public bool CanRestoreTransactions { get { return false; } }

    public void RestoreTransactions() { }
    #endregion
}
