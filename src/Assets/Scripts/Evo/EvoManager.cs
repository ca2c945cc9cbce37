/*
 * Gives shared access to the controllers, the game API and match bookkeeping through a lazily
 * created singleton. The two index methods rotate seat numbers so the local player maps to UI slot
 * 0; they need LocalPlayerIndex and TotalPlayers set first.
 */
using System;
using AI;
using Core;
using Core.API;
using Core.EvoScript;

namespace Evo
{
    /// <summary>
    /// Provides a single point of access to all the controllers based on the interface types.
    /// </summary>

    public sealed class EvoManager
    {
        public GameController GameController;
        public AIProdInterface AIProdInterface;
        public IEvoScriptController EvoScriptController;
        public PlaySpaceController PlaySpaceController;
        public PlaySpaceBypass PlaySpaceBypass;
        public Core.API.EvoApi EvoAPI;

        public int LocalPlayerIndex;
        public int TotalPlayers;
        public int TotalSimulationsRun; //tracks how many times a single player achieves victory

        public bool IsGameInitialized;

        public string ChallengeInstanceID;

        public string evoScriptToLoad;

        public int PlayerToUIIndex(int playerIndex)
        {
            // With 4 players and local index 2, player 1 gives -1, which wraps to UI slot 3.
            int uiIndex = playerIndex - LocalPlayerIndex;
            if (uiIndex < 0)
                uiIndex += TotalPlayers;

            return uiIndex;
        }

        public int UItoPlayerIndex(int UIindex)
        {
            int localPlayerIndex = UIindex + LocalPlayerIndex;

            // Inverse of PlayerToUIIndex: with 4 players and local index 2, UI slot 3 gives 5,
            // which wraps to player 1.
            if (localPlayerIndex > TotalPlayers - 1)
                localPlayerIndex -= TotalPlayers;

            return localPlayerIndex;
        }

        #region Singleton

        // Double-checked locking singleton pattern
        private static object _syncRoot = new Object();
        private static volatile EvoManager _instance = null;

        public EvoManager() { }

        public static EvoManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        // Checked again inside the lock so two threads that both pass the first
                        // check still create only one instance.
                        if (_instance == null)
                        {
                            _instance = new EvoManager();
                        }
                    }
                }

                return _instance;
            }
        }

        #endregion
    }
}
