/*
 * Drives the end-of-game panel that presents creature cards one after another: first each
 * "sighted" creature from rank progress, then each creature newly unlocked by the trait
 * combinations the game produced. OnGameEndEvent fills the unlock list and marks those entries
 * unlocked in the database, so it must run before ShowUnlockedCreatures builds the card chain.
 * Each card is counted twice: "registered" when it is queued into the tween chain and "shown" when
 * its setup callback actually runs. The close button uses the gap between those counters to skip
 * ahead, and the share button captures and shares a screenshot.
 */
using Core.API;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Evo.UI;
using I2.Loc;
using System;
using System.IO;
using System.Collections;
using Core.Idle;

namespace Evo.PlaySpace
{
    public class CreatureCreatorUI : MonoBehaviour
    {
        /// <summary>
        /// Localization term key; its translation goes before the commissioner's name.
        /// </summary>
        private const string CREATURE_COMMISIONED = "CreatureCreator_CommisionedBy";

        public CreatureCreatorManager CreatureCreatorManager;
        public Image CreatureSketch;
        public Image Header;
        public Image CreatureName;
        public Button ShareButton;
        public TextMeshProUGUI CommissionedText;
        public RectTransform CCRectTransform;
        public Sprite SightedHeaderSprite;
        public Sprite UnlockedHeaderSprite;

        /// <summary>
        /// Trait combinations unlocked in the last finished game; refilled by OnGameEndEvent and
        /// indexed by _unlockedCreaturesShown during setup.
        /// </summary>
        private List<TraitComboContainer> _unlockedTraitCombos = new List<TraitComboContainer>();
        private int _ranking = 0;
        /// <summary>
        /// Number of sighting cards to show; zero means the sighting phase is skipped entirely.
        /// </summary>
        private int _ranksProgressed = 0;
        /// <summary>
        /// False until the first card is built, so only the first card grows from zero scale
        /// without first shrinking.
        /// </summary>
        private bool _introduced = false;
        /// <summary>
        /// The "shown" counters advance when setup callbacks fire. The "registered" counters
        /// advance when cards are queued, so they run ahead while a chain is playing.
        /// </summary>
        private int _sightedCreatureShown = 0;
        private int _unlockedCreaturesShown = 0;
        private int _sightedCreatureRegistered = 0;
        private int _unlockedCreaturesRegistered = 0;
        /// <summary>
        /// Outermost sequence of the current chain. The nested calls assign it first and the outer
        /// call overwrites it last, so killing it stops the whole queued chain.
        /// </summary>
        private Sequence _currentSeq;

        /// <summary>
        /// Passes a progression level straight through as an image index; this works because each
        /// database entry's ProgressionLevel equals its list position.
        /// </summary>
        public Sprite GetSpeciesImageDiscoveredOnProgression(int progressionLevel)
        {
            return CreatureCreatorManager.GetCreatureCreatorImage(progressionLevel);
        }
        
        public Sprite GetSpeciesImageUnlockedHeader(int index)
        {
            return CreatureCreatorManager.GetCreatureCreatorHeader(index);
        }

        /// <summary>
        /// Returns null when the feature is off or nothing is pending, so callers must handle a
        /// null sequence.
        /// </summary>
        public Sequence ShowUnlockedCreatures(float speedMultiplier, int ranking, int totalRanksProgressed)
        {
            _ranking = ranking;
            _ranksProgressed = totalRanksProgressed;
            if (PlatformManager.Instance.CreatureCreatorEnabled)
            {
                // Registers the first card before building so that ShowNextUnlockedCreature's own
                // check only queues cards after it. Sightings are registered before unlocks,
                // matching the order setup shows them.
                if (HasUnregisteredUnlocks() || HasUnregisteredSightings())
                {
                    if (HasUnregisteredSightings())
                    {
                        _sightedCreatureRegistered++;
                    }
                    else
                    {
                        _unlockedCreaturesRegistered++;
                    }
                    return ShowNextUnlockedCreature(speedMultiplier);
                }
            }
            return null;
        }

        /// <summary>
        /// Builds the entire chain recursively up front. Each call adds one card's scale animation
        /// with setup in the middle, then, if anything is still unregistered, registers it, waits,
        /// and nests the next call. Example with speedMultiplier 2: each scale takes 0.25s and each
        /// card then stays for 2.5s.
        /// </summary>
        Sequence ShowNextUnlockedCreature(float speedMultiplier)
        {
            float speedBasis = 0.5f / speedMultiplier;
            Sequence sequence = DOTween.Sequence();
            if (!_introduced)
            {
                _introduced = true;
                // Scale is set to zero immediately, not inside the sequence, so the panel stays
                // hidden until the sequence starts growing it.
                CCRectTransform.localScale = Vector3.zero;
                sequence.AppendCallback(() => CreatureCreatorSetup());
                sequence.Append(CCRectTransform.DOScale(Vector3.one, speedBasis));
            }
            else
            {
                // Later cards shrink to nothing, swap content while invisible, then grow back.
                sequence.Append(CCRectTransform.DOScale(Vector3.zero, speedBasis));
                sequence.AppendCallback(() => CreatureCreatorSetup());
                sequence.Append(CCRectTransform.DOScale(Vector3.one, speedBasis));
            }

            if (HasUnregisteredUnlocks() || HasUnregisteredSightings())
            {
                if (HasUnregisteredSightings())
                {
                    _sightedCreatureRegistered++;
                }
                else
                {
                    _unlockedCreaturesRegistered++;
                }
                sequence.AppendInterval(5f / speedMultiplier);
                sequence.Append(ShowNextUnlockedCreature(speedMultiplier));
            }
            _currentSeq = sequence;
            return sequence;
        }

        /// <summary>
        /// Fills the panel for the next unshown card, taking sightings first and unlocks after.
        /// Only unlock cards show the creature name image.
        /// </summary>
        private void CreatureCreatorSetup()
        {
            bool isUnlocked = false;
            int index = -1;
            if (HasSightingsLeft())
            {
                // Sightings count down from the top rank reached. Example: ranking 5 and
                // ranksProgressed 2 give index 5 + (2 - 0 - 1) - 1 = 5 for the first card and 5 +
                // (2 - 1 - 1) - 1 = 4 for the second.
                index = _ranking + (_ranksProgressed - _sightedCreatureShown - 1);
                index--; // convert to index
                _sightedCreatureShown++;
                Header.sprite = SightedHeaderSprite;
            }else if (HasUnlocksLeft())
            {
                isUnlocked = true;
                // Index is the creature's position in the database list, the same index the
                // manager uses for its header, commissioner and image lookups.
                index = PlatformManager.Instance.GetCreatureCreatorDatabase().GetCreatureIndexBasedOnTraitCombo(_unlockedTraitCombos[_unlockedCreaturesShown]);
                CreatureName.sprite = CreatureCreatorManager.GetCreatureCreatorHeader(index);
                string commissioner = CreatureCreatorManager.GetCreatureCreatorCommissioner(index);
                // An empty commissioner hides the credit line rather than showing the bare
                // translated prefix.
                if (commissioner == string.Empty)
                {
                    CommissionedText.gameObject.SetActive(false);
                }
                else
                {
                    CommissionedText.gameObject.SetActive(true);
                    CommissionedText.text = LocalizationManager.GetTermTranslation(CREATURE_COMMISIONED) + " " + commissioner;
                }
                Header.sprite = UnlockedHeaderSprite;
                _unlockedCreaturesShown++;
            }
            CreatureSketch.sprite = CreatureCreatorManager.GetCreatureCreatorImage(index);
            CreatureName.gameObject.SetActive(isUnlocked);
        }

        /// <summary>
        /// Runs only for Idle, MP, Scenario and Sequence games with statistics available. It
        /// replaces the unlock list with this game's combinations, sets IsUnlocked on each matching
        /// database entry, then asks the platform manager to update its unlock data.
        /// </summary>
        public void OnGameEndEvent()
        {
            if (!PlatformManager.Instance.CreatureCreatorEnabled)
            {
                return;
            }

            GameFormat gameFormat = EvoManager.Instance.EvoAPI.GetCurrentGameFormat();

            switch (gameFormat)
            {
                case GameFormat.Idle:
                case GameFormat.MP:
                case GameFormat.Scenario:
                case GameFormat.Sequence:
                    break;
                default:
                    return;
            }

            if (EvoManager.Instance.GameController.GetGameStatistics() == null)
            {
                Debug.Log("Game Statistics not found");
                return;
            }

            // Cleared first because the statistics call appends into the list it is given.
            _unlockedTraitCombos.Clear();
            EvoManager.Instance.GameController.GetGameStatistics().GetUnlockableTraitCombinations(_unlockedTraitCombos);

            CreatureCreatorDatabase creatureCreatorDatabase = PlatformManager.Instance.GetCreatureCreatorDatabase();

            if (creatureCreatorDatabase == null || _unlockedTraitCombos.Count == 0)
            {
                return;
            }

            for (int i = 0; i < _unlockedTraitCombos.Count; i++)
            {
                int index = creatureCreatorDatabase.GetCreatureIndexBasedOnTraitCombo(_unlockedTraitCombos[i]);
                creatureCreatorDatabase.CreatureCreatorData[index].IsUnlocked = true;
            }
            PlatformManager.Instance.UpdateCreatureCreatorUnlockData();
        }

        /// <summary>
        /// While cards remain, this skips the current wait. It kills the chain, rolls the
        /// registered counters back to what has actually been shown, registers the next card and
        /// rebuilds from there using the global animation speed. Once everything has been shown, it
        /// hides the panel.
        /// </summary>
        public void OnClickCloseButton()
        {
            if (HasUnlocksLeft() || HasSightingsLeft())
            {
                _currentSeq.Kill();
                _sightedCreatureRegistered = _sightedCreatureShown;
                _unlockedCreaturesRegistered = _unlockedCreaturesShown;
                if (HasUnregisteredSightings())
                {
                    _sightedCreatureRegistered++;
                }
                else
                {
                    _unlockedCreaturesRegistered++;
                }
                ShowNextUnlockedCreature(PlatformManager.Instance.AnimationSpeed);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
        
        /// <summary>
        /// The "Left" checks compare against shown counts and decide what setup displays next. The
        /// "Unregistered" checks compare against registered counts and decide what still needs
        /// queueing.
        /// </summary>
        bool HasSightingsLeft()
        {
            return _ranksProgressed > 0 && _sightedCreatureShown < _ranksProgressed;
        }

        bool HasUnlocksLeft()
        {
            return _unlockedTraitCombos.Count > 0 && _unlockedCreaturesShown < _unlockedTraitCombos.Count;
        }
        
        bool HasUnregisteredSightings()
        {
            return _ranksProgressed > 0 && _sightedCreatureRegistered < _ranksProgressed;
        }
        
        bool HasUnregisteredUnlocks()
        {
            return _unlockedTraitCombos.Count > 0 && _unlockedCreaturesRegistered < _unlockedTraitCombos.Count;
        }

        public void OnShareClick()
        {
            StartCoroutine(ShareScreenshot());
        }

        /// <summary>
        /// Waits for the end of the frame so ReadPixels captures the fully rendered screen,
        /// including this UI.
        /// </summary>
        private IEnumerator ShareScreenshot()
        {
            yield return new WaitForEndOfFrame();

            // A timestamped name to the second keeps repeated shares from overwriting each other
            // in the temporary cache folder.
            var filename = "share-" + DateTime.Now.ToString("MMddyyyy-HHmmss") + ".png";
            var screenshotPath = Path.Combine(Application.temporaryCachePath, filename);

            var ss = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
            ss.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
            ss.Apply();

            File.WriteAllBytes(screenshotPath, ss.EncodeToPNG());
            // The texture is destroyed once its PNG bytes are written; only the file on disk is
            // handed to NativeShare.
            Destroy(ss);

            NativeShare imageShare = new NativeShare();
            imageShare.AddFile(screenshotPath);
            imageShare.Share();
        }
    }
}
