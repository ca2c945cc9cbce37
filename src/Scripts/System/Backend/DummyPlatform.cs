/*
 * Platform implementation with no store or account service behind it: it reports itself
 * initialized, unlinkable and without an overlay, treats login and linking as no-ops, and grants
 * the game unlock at once.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using PlayFab;
using PlayFab.ClientModels;

public class DummyPlatform : Evolution.System.IPlatform
{
    private PlatformManager _manager;
    private BackendManager _backend;
    /// <summary>
    /// Starts true and is only ever set to true, so Unlocked always reports the game as unlocked.
    /// </summary>
    private bool _unlocked = true;

    public DummyPlatform(PlatformManager manager, BackendManager backend)
    {
        _manager = manager;
        _backend = backend;
    }

    #region IPlatform Required Methods
    public bool IsInitialized { get { return true; } }

    public void InitializePlatform()
    {
    }

    public string PlatformName { get { return "None"; } }
    public bool CanLinkAccount { get { return false; } }
    public bool IsLinked { get { return false; } }

    public void LoginToBackendWithPlatform()
    {
    }

    public void LinkBackendToPlatform()
    {
    }

    public void UnlinkBackendToPlatform()
    {
    }
    public bool HasOverlay { get { return false; } }
    public bool IsOverlayActive { get { return false; } }
    public string ProfileAlias { get { return "Test User"; } }

    public bool Unlocked { get { return _unlocked; } }
    /// <summary>
    /// Completes synchronously: the manager's unlock callback fires inside this call rather than
    /// later from a store.
    /// </summary>
    public void InitiateGameUnlock()
    {
        _unlocked = true;
        _manager.OnUnlockComplete();
    }
    public bool CanRestoreTransactions { get { return false; } }

    public void RestoreTransactions() { }
    #endregion
}
