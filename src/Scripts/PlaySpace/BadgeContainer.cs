/*
 * Keeps one player seat's species badges in an ordered list, with index 0 leftmost, and lays them
 * out in slots picked by how many badges there are. AddItem takes a badge from BadgePool, inserts
 * it at a given index and can re-lay the others. ResetPositions and HorseshoeToggle build DOTween
 * sequences that scale and move each badge to the slot GetBadgePosition gives for its index. For
 * the bottom seat with one to four badges, the left and right new-species markers are moved too.
 * Neighbour and lookup queries all rely on the list order.
 */
using DarkTonic.MasterAudio;
using Core.API;
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Evo.PlaySpace
{
	public class BadgeContainer : MonoBehaviour
	{
		#region Public

		/// <summary>
		/// Index 0 is the left marker and index 1 the right one in ResetNewSpeciesMarkerPositions.
		/// SetNewSpeciesButtonGlowsActive pairs these by index with NewSpeciesGlows, so there must
		/// be at least as many buttons as glows.
		/// </summary>
		public List<Transform> NewSpeciesButtons;
		public List<NewSpeciesGlow> NewSpeciesGlows;

		public PlayerPosInPlaySpace PlayerPosInPlaySpace;

		public int Count
        {
            get
            {
                return _badges.Count;
            }
        }

        public BadgeContainerAnimationHandler AnimationHandler;
        public BadgePool BadgePool;
        public BadgePositions BadgePositions;

		#endregion

        #region Private

        /// <summary>
        /// The list order is the layout order: badge i goes to GetBadgePosition(i, count).
        /// </summary>
        private List<PSSpecies> _badges = new List<PSSpecies>();

        /// <summary>
        /// Divided by speedMultiplier wherever it is used; a multiplier of 2 gives 0.05 seconds.
        /// </summary>
        private const float BADGE_RESPOSITION_DURATION = 0.1f;

        #endregion

        #region Hide from Insepctor

        /// <summary>
        /// This and AvatarColorIndex are passed to every badge's Initialize in AddItem.
        /// </summary>
        [HideInInspector]
        public int AvatarIndex;
        [HideInInspector]
        public int AvatarColorIndex;

        #endregion

        private void Awake()
        {
            transform.position = BadgePositions.BadgeContainerWorldPos;
        }

        /// <summary>
        /// Adds a badge
        /// 
        /// </summary>
        /// <param name="badgeIndex">Where the new badge should be added.</param>
        /// <param name="species">The species </param>
        public PSSpecies AddItem(int badgeIndex, ISpecies species, float speedMultiplier, bool resetPositions = true)
        {
            PSSpecies badge = BadgePool.GetSpeciesFromPool();
            badge.transform.SetParent(transform);
            badge.Initialize(species, AvatarIndex, AvatarColorIndex, this);
            // badgeIndex must lie between 0 and Count inclusive, or List.Insert throws.
            _badges.Insert(badgeIndex, badge);

            if (resetPositions)
            {
                // Passing the new Count as both arguments re-lays every badge for the new total.
                // For example, inserting at index 1 into two badges moves badges 0 and 2 to the
                // three-badge slots, while the new badge is only rescaled.
                ResetPositions(_badges.Count, _badges.Count, badgeIndex, speedMultiplier);
            }
            // This runs after ResetPositions, and ResetPositions does not move this badge, so it
            // keeps this local offset.
            badge.GetTransform().localPosition = new Vector3(0, 40, 0);
            badge.gameObject.SetActive(true);

            // Only the bottom seat during TRAIT_PLAY gets the local add animation; every other
            // case plays the proxy one.
            if(IsBottom() && EvoManager.Instance.EvoAPI.ActivePhase == Phase.TRAIT_PLAY)
            {
                badge.SpeciesAnimator.OnAddSpeciesLocal();
            }
            else
            {
                badge.SpeciesAnimator.OnAddSpeciesProxy();
            }

            return badge;
        }

        /// <summary>
        /// Remove a badge
        /// 
        /// </summary>
        /// <param name="badge">The species to remove.</param>
        public void RemoveItem(PSSpecies badge)
        {
            // This only drops the badge from the list. Nothing is repositioned or returned to the
            // pool here, and badges to its right shift down one index.
            _badges.Remove(badge);
        }

        public Vector3 GetBadgePosition(int badgeNumber, int totalCount)
        {
            // The error is only logged and execution continues, so an out-of-range index can still
            // throw when the table is read.
            if (badgeNumber >= totalCount)
            {
                Debug.LogError("Incorrect parameters" + badgeNumber + " " + totalCount);
            }
            // The table is chosen by total count. For three to five badges, the Left seat with
            // profile index 1 and the Right seat with profile index 3 use the horseshoe tables
            // instead.
            switch (totalCount)
            {
                case 1:
                    return BadgePositions.Count1Positions[badgeNumber];
                case 2:
                    return BadgePositions.Count2Positions[badgeNumber];
                case 3:
                    if (PlayerPosInPlaySpace == PlayerPosInPlaySpace.Left &&
                        EvoManager.Instance.PlaySpaceController.UIController.MobileUI.ProfileIndex == 1)
                    {
                        return BadgePositions.Horseshoe3Positions[badgeNumber];
                    }
                    else if (PlayerPosInPlaySpace == PlayerPosInPlaySpace.Right &&
                        EvoManager.Instance.PlaySpaceController.UIController.MobileUI.ProfileIndex == 3)
                    {
                        return BadgePositions.Horseshoe3Positions[badgeNumber];
                    }
                    return BadgePositions.Count3Positions[badgeNumber];
                case 4:
                    if (PlayerPosInPlaySpace == PlayerPosInPlaySpace.Left &&
                        EvoManager.Instance.PlaySpaceController.UIController.MobileUI.ProfileIndex == 1)
                    {
                        return BadgePositions.Horseshoe4Positions[badgeNumber];
                    }
                    else if (PlayerPosInPlaySpace == PlayerPosInPlaySpace.Right &&
                        EvoManager.Instance.PlaySpaceController.UIController.MobileUI.ProfileIndex == 3)
                    {
                        return BadgePositions.Horseshoe4Positions[badgeNumber];
                    }
                    else
                    {
                        return BadgePositions.Count4Positions[badgeNumber];
                    }
                case 5:
                    if (PlayerPosInPlaySpace == PlayerPosInPlaySpace.Left &&
                        EvoManager.Instance.PlaySpaceController.UIController.MobileUI.ProfileIndex == 1)
                    {
                        return BadgePositions.Horseshoe5Positions[badgeNumber];
                    }
                    else if (PlayerPosInPlaySpace == PlayerPosInPlaySpace.Right &&
                        EvoManager.Instance.PlaySpaceController.UIController.MobileUI.ProfileIndex == 3)
                    {
                        return BadgePositions.Horseshoe5Positions[badgeNumber];
                    }
                    else
                    {
                        return BadgePositions.Count5Positions[badgeNumber];
                    }

                case 6:
                    return BadgePositions.Count5Positions[badgeNumber];
                // A total of 0 or more than 6 logs an error and falls back to the container
                // origin.
                default:
                    Debug.LogError("Invalid total count");
                    return Vector3.zero;
            }
        }

        /// <summary>
        /// Moves badges either to or from Horseshoe position.
        /// </summary>
        public Sequence HorseshoeToggle(float speedMultiplier)
        {
            // An empty container returns null instead of a sequence, so callers must check for
            // null.
            if(_badges.Count == 0)
            {
                return null;
            }
            Sequence s = DOTween.Sequence();
            bool useSmallScale = false;
            // More than four badges switches every badge to the smaller scale. ResetPositions
            // applies the same threshold.
            if(_badges.Count > 4)
            {
                useSmallScale = true;
            }
            for (int i = 0; i < _badges.Count; i++)
            {
                PSSpecies badge = _badges[i];
                if (useSmallScale)
                {
                    s.Join(badge.GetTransform().DOScale(BadgePositions.SmallerScale, 0.33f / speedMultiplier).SetEase(Ease.Linear));
                }
                else
                {
                    s.Join(badge.GetTransform().DOScale(BadgePositions.LargerScale, 0.33f / speedMultiplier).SetEase(Ease.Linear));
                }
                // Each badge's scale and move tweens are joined, so they all run in parallel for
                // 0.33 / speedMultiplier seconds with linear easing.
                s.Join(badge.GetTransform().DOLocalMove(GetBadgePosition(i, _badges.Count), 0.33f / speedMultiplier, false).SetEase(Ease.Linear));
            }
            return s;
        }

        /// <summary>
        /// Reset the positions of the badges.
        /// </summary>
        public Sequence ResetPositions(int lastBadgeNumber, int totalCount, int badgeNotToReset, float speedMultiplier)
        {
            Sequence s = DOTween.Sequence();

            // Scale depends on the current list size, while slot positions below use the
            // totalCount argument, which may differ from it.
            bool useSmallScale = false;
            if(_badges.Count > 4)
            {
                useSmallScale = true;
            }

            // Only the first lastBadgeNumber badges are visited, so it must not exceed Count.
            for (int i = 0; i < lastBadgeNumber; i++)
            {
                PSSpecies badge = _badges[i];
                if (useSmallScale)
                {
                    s.Join(badge.GetTransform().DOScale(BadgePositions.SmallerScale, BADGE_RESPOSITION_DURATION / speedMultiplier));
                }
                else
                {
                    s.Join(badge.GetTransform().DOScale(BadgePositions.LargerScale, BADGE_RESPOSITION_DURATION / speedMultiplier));
                }

                // The excluded badge is still rescaled but keeps its position; pass an index
                // outside the range to move every badge.
                if (i != badgeNotToReset)
                {
                    s.Join(badge.GetTransform().DOLocalMove(GetBadgePosition(i, totalCount), BADGE_RESPOSITION_DURATION / speedMultiplier, false));
                }

            }

            // Markers are moved only for one to four badges, because
            // ResetNewSpeciesMarkerPositions reads its position tables at Count - 1.
            if(IsBottom() && _badges.Count > 0 && _badges.Count < 5)
            {
                s.Join(ResetNewSpeciesMarkerPositions(speedMultiplier));
            }

            return s;
        }

        /// <summary>
        /// Returns the item at <paramref name="index"/>.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public PSSpecies GetItem(int index)
        {
            return _badges[index];
        }

        /// <summary>
        /// Returns an item with the given species
        /// </summary>
        public PSSpecies GetItem(ISpecies species)
        {
            // List.Find returns the first matching badge, or null when none matches.
            return _badges.Find(b => b.Species == species);
        }

        /// <summary>
        /// Returns the index of <paramref name="badge"/>
        /// </summary>
        public int GetIndexOf(PSSpecies badge)
        {
            return _badges.IndexOf(badge);
        }

        /// <summary>
        /// Returns the badge to left of <paramref name="psSpecies"/>, null if it is the leftmost badge.
        /// </summary>
        public PSSpecies GetBadgeToLeftOf(PSSpecies psSpecies)
        {
            int index = GetIndexOf(psSpecies);
            // The badge must be in this container; the index-0 check is what yields null for the
            // leftmost badge.
            if (index == 0)
            {
                return null;
            }
            else
            {
                PSSpecies leftBadge = _badges[index - 1];
                return leftBadge;
            }
        }

        /// <summary>
        /// Returns the badge to the right of <paramref name="badge"/>; null if it is the rightmost badge.
        /// </summary>
        public PSSpecies GetBadgeToRightOf(PSSpecies badge)
        {
            int index = GetIndexOf(badge);
            // The badge must be in this container; the last index is what yields null for the
            // rightmost badge.
            if (index == _badges.Count - 1)
            {
                return null;
            }
            else
            {
                return _badges[index+1];
            }
        }

        /// <summary>
        /// Returns true if this is local player's badge container.
        /// </summary>
        public bool IsLocalPlayerContainer()
        {
            return PlayerPosInPlaySpace == PlayerPosInPlaySpace.Bottom;
        }

        /// <summary>
        /// Returns true if this is local player's badge container and the local player is not an AI.
        /// </summary>
        public bool IsLocalPlayerContainerAndNotAI()
        {
            // This also requires the local player, as reported by EvoAPI, not to be AI-controlled.
            return IsLocalPlayerContainer() && !EvoManager.Instance.EvoAPI.GetLocalPlayer().IsAI();
        }

        /// <summary>
        /// Returns true if this container contains <paramref name="badge"/>
        /// </summary>
        public bool HasBadge(PSSpecies badge)
        {
            return GetIndexOf(badge) != -1;
        }

        public bool IsBottom()
        {
            return PlayerPosInPlaySpace == PlayerPosInPlaySpace.Bottom;
        }

        public bool IsTop()
        {
            return PlayerPosInPlaySpace == PlayerPosInPlaySpace.Top;
        }

        public bool IsLeft()
        {
            return PlayerPosInPlaySpace == PlayerPosInPlaySpace.Left;
        }

        public bool IsRight()
        {
            return PlayerPosInPlaySpace == PlayerPosInPlaySpace.Right;
        }

        public void SetNewSpeciesButtonsActive(bool value)
        {
            foreach(Transform t in NewSpeciesButtons)
            {
                t.gameObject.SetActive(value);
            }
        }

        public void SetNewSpeciesButtonGlowsActive(bool value)
        {
            var playSpaceController = EvoManager.Instance.PlaySpaceController;
            // Glow and scale changes apply outside sequence mode, or in sequence mode only when
            // the sequence enables the new-species glow animation.
            if (!playSpaceController.IsSequenceMode || playSpaceController.SequenceManager.HasNewSpeciesGlowAnimation)
            {
                for (int i = 0; i < NewSpeciesGlows.Count; i++)
                {
                    NewSpeciesGlows[i].UpdateGlow(value ? GlowState.Available : GlowState.None);            
                    // Turning on scales the buttons to 0.6 and the glow effects to 1.2; turning
                    // off restores 0.5 and 1.
                    float scale = value ? 0.6f : 0.5f;
                    NewSpeciesButtons[i].DOScale(scale, 0.25f);
                    scale = value ? 1.2f : 1f;
                    NewSpeciesGlows[i].AvailableFX.transform.DOScale(scale, 0.25f);
                    NewSpeciesGlows[i].SelectedFX.transform.DOScale(scale, 0.25f);
                }
            }
        }

        public Sequence ResetNewSpeciesMarkerPositions(float speedMultiplier)
        {
            Sequence s = DOTween.Sequence();
            // Reaching exactly four badges during TRAIT_PLAY re-activates the marker buttons.
            if(_badges.Count == 4 && EvoManager.Instance.EvoAPI.ActivePhase == Phase.TRAIT_PLAY)
            {
                SetNewSpeciesButtonsActive(true);
            }
            // Targets are read at Count - 1, so three badges use index 2. These are world-space
            // moves, unlike the local moves used for badges.
            s.Join(NewSpeciesButtons[0].transform.DOMove(BadgePositions.NewSpeciesLeftPositions[_badges.Count-1], BADGE_RESPOSITION_DURATION / speedMultiplier, false));
            s.Join(NewSpeciesButtons[1].transform.DOMove(BadgePositions.NewSpeciesRightPositions[_badges.Count-1], BADGE_RESPOSITION_DURATION / speedMultiplier, false));
            return s;
        }
    }
}
