namespace Evolution.System
{
    /// <summary>
    /// Store platform the game runs on: sign-in to the backend with the platform account, and the game unlock.
    /// </summary>
    public interface IPlatform
    {
        bool IsInitialized { get; }
        void InitializePlatform();

        string PlatformName { get; }
        bool CanLinkAccount { get; }
        bool IsLinked { get; }
        void LoginToBackendWithPlatform();
        void LinkBackendToPlatform();
        void UnlinkBackendToPlatform();

        bool HasOverlay { get; }
        bool IsOverlayActive { get; }
        string ProfileAlias { get; }

        bool Unlocked { get; }
        void InitiateGameUnlock();
        bool CanRestoreTransactions { get; }
        void RestoreTransactions();
    }
}
