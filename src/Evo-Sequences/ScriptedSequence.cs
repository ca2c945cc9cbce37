/*
 * Holds the data for one scripted sequence as a Unity asset: the starting game state and biome,
 * switches for which UI elements appear, introduction texts, the scripted steps and the step lists
 * for winning and losing, plus a name, description and part count. No logic runs here apart from
 * OnEnable, which replaces a null start state or list with an empty instance so that code reading
 * the asset finds objects rather than null.
 */
using Core.API;
using Evo;
using UnityEngine;
using System.Collections.Generic;
using Evo.UI;

namespace EvoSequence
{
    public class ScriptedSequence : ScriptableObject
    {
        public GameState StartState;
        public Biome Biome;

        public bool HasAnimationSpeed;
        public float AnimationSpeed;

        public int ShowBodySizeAtStep;
        public int ShowPopulationAtStep;
        public int ShowTraitsAtStep;

        #region DISPLAY_UI_PARAMETERS
        // What UI elements are ON or OFF
        public bool ShowBodySize = true;
        public bool ShowCardTooltips = true;
        public bool ShowDeckSize = true;
        public bool ShowEndGameCollectionAnimations = true;
        public bool ShowDinoMeeple = true;
        public bool ShowEndTurnButton = true;
        public bool ShowFoodCardValue = true;
        public bool ShowFoodTotal = true;
        public bool ShowNameplate = true;
        public bool ShowNewSpecies = true;
        public bool ShowPhaseIndicator = true;
        public bool ShowPopulation = true;
        public bool ShowTraits = true;
        #endregion // DISPLAY_UI_PARAMETERS

        public bool HasIntroduction;
        /// <summary>
        /// IntroductionTexts, IntroHasCard and IntroCard are separate lists, and nothing in this
        /// class keeps their lengths in step.
        /// </summary>
        public List<string> IntroductionTexts;
        public List<bool> IntroHasCard;
        public List<string> IntroCard;

        public bool HasScriptedSteps;

        public List<SequenceStep> SequenceSteps;

        public bool HasWinCondition;
        public List<SequenceStep> WinConditionSteps;

        public List<SequenceStep> LoseConditionSteps;

        // Name of the sequence
        public string SequenceName;
        public string SequenceDescription;



        // Does the level span multiple parts?
        public bool HasParts;
        public int NumberOfParts;

        /// <summary>
        /// Unity calls this when the asset is loaded or created. Only fields that are still null
        /// are replaced, so values already stored in the asset are kept.
        /// </summary>
        void OnEnable()
        {
            if (StartState == null) StartState = new GameState();

            if (IntroductionTexts == null) IntroductionTexts = new List<string>();
            if (IntroHasCard == null) IntroHasCard = new List<bool>();
            if (IntroCard == null) IntroCard = new List<string>();

            if (SequenceSteps == null) SequenceSteps = new List<SequenceStep>();
            if (WinConditionSteps == null) WinConditionSteps = new List<SequenceStep>();
            if (LoseConditionSteps == null) LoseConditionSteps = new List<SequenceStep>();

        }
    }
}
