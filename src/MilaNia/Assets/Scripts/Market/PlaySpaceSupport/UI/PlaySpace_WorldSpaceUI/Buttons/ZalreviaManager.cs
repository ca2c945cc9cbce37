namespace Zalrevia
{
    /// <summary>
    /// Older name of Evo.EvoManager, still used by the HUD buttons and the play space chat.
    /// </summary>
    public static class ZalreviaManager
    {
        public static Evo.EvoManager Instance
        {
            get { return Evo.EvoManager.Instance; }
        }
    }
}
