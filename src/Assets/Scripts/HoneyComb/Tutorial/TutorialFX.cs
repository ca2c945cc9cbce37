/*
 * Lists the tutorial effects a step can ask for. None is fixed at zero, the default value of an
 * enum field, so a step left unset shows no effect.
 */
namespace EvoSequence
{
    /// <summary>
    /// Tutorial effect a sequence step shows (see FXPool.EnableTutorialFX).
    /// </summary>
    public enum TutorialFX
    {
        None = 0,
        FX_TutorialBadgeGlow,
        FX_TutorialBodySizePlayerGlow,
        FX_TutorialBodySizeGlow,
        FX_TutorialDeckGlow,
        FX_TutorialDinoGlow,
        FX_TutorialEndTurn,
        FX_TutorialPopulationSizeGlow,
        FX_TutorialSmallBadgeGlow,
        FX_TutorialSmallBadgeGlowLeft,
        FX_TutorialStarvation,
        FX_TutorialTraitGlow,
        FX_TutorialUndo,
        FX_TutorialYourTurnBar
    }
}
