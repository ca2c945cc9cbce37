/*
 * Drives a player's sliding nameplate, filling it from a PlayerState with either the AI panel or
 * the human panel and sliding it in and out with Animator states chosen by the nameplate's
 * position. The human panel shows friend and mute status read from PlatformManager, and its
 * add-friend and mute buttons send changes back there. Slide completion comes back through
 * OnCompleteSlideIn and OnCompleteSlideOut, which chain the one-off introduction: slide in, slide
 * out, then notify the PlaySpaceNameplate. Clicking the nameplate itself toggles between slid in
 * and slid out.
 */
using System;
using Core.API;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Evo.PlaySpace
{
    public class NameplateSlider : MonoBehaviour
    {
        /// <summary>
        /// Set only by PlayIntroductionAnimation; OnCompleteSlideOut dereferences it while the
        /// introduction flag is on.
        /// </summary>
        private PlaySpaceNameplate PlaySpaceNameplate;
        private const string TYPE_FRIENDS_ADDED = "Player_Friend_Added";
        private const string RANK_NAME = "Rank_";

        public Animator NameplateSliderAnimator;
        public PlayerPosInPlaySpace PlayerPosition;
        public GameObject PlayerPanel;
        // Player
        public ColorAvatar PlayerAvatar;
        public Image MuteAvatarSprite;
        public TextMeshProUGUI PlayerName;
        public TextMeshProUGUI InfoRank;
        public TextMeshProUGUI InfoWins;
        public GameObject EloSection;
        public TextMeshProUGUI InfoElo;
        public GameObject PaintMask;
        public Image Paint;
        public Localize PaintType;
        public Button AddFriendButton;
        public Button MuteButton;
        public ParticleSystem AddFriendFX;

        // AI
        public GameObject AIPanel;
        public ColorAvatar AIAvatar;
        public TextMeshProUGUI AIName;
        public Localize AIDescription;

        public Sprite AddedPaint;
        public Sprite MuteSprite;
        public Sprite UnmuteSprite;
        
        private static string LEFT_SLIDE_IN = "NP_LeftSlide_In";
        private static string LEFT_SLIDE_OUT = "NP_LeftSlide_Out";
        private static string RIGHT_SLIDE_IN = "NP_RightSlide_In";
        private static string RIGHT_SLIDE_OUT = "NP_RightSlide_Out";
        private static string TOP_SLIDE_IN = "NP_TopSlide_In";
        private static string TOP_SLIDE_OUT = "NP_TopSlide_Out";
        private string _playerID;
        private bool _mute;
        public void InitializeSliderNameplate(PlayerState player)
        {
            _playerID = player.PID;
            PlayerAvatarManager avatarManager = EvoManager.Instance.PlaySpaceController.WorldSpaceUI.PlayerAvatarManager;

            if (player.Type == "AI")
            {
                // Activate/Deactivate the correct panels
                PlayerPanel.SetActive(false);
                AIPanel.SetActive(true);

                // Enum.Parse throws if Difficulty or Personality does not match an enum member
                // name.
                AIDifficulty difficulty = (AIDifficulty)Enum.Parse(typeof(AIDifficulty), player.Difficulty);
                AIPersonality personality = (AIPersonality)Enum.Parse(typeof(AIPersonality), player.Personality);

                Sprite sprite = avatarManager.GetAIAvatarSprite(difficulty, personality, player.PlayerAvatar);
                Color primaryColor = avatarManager.GetAIPrimaryColor(difficulty, personality);
                Color secondaryColor = avatarManager.GetAISecondaryColor(difficulty, personality);

                AIName.text = player.Name;
                // A Balanced AI is described by its difficulty and any other AI by its
                // personality, so the term is built as AI_ plus that name plus _Description.
                AIDescription.SetTerm("AI_" + (personality == AIPersonality.Balanced ? player.Difficulty : player.Personality) + "_Description");
                AIAvatar.Initialize();
                AIAvatar.SetAvatar(sprite, primaryColor, secondaryColor);
            }
            //human player
            else
            {
                // Activate/Deactivate the correct panels
                PlayerPanel.SetActive(true);
                AIPanel.SetActive(false);

                Sprite sprite = avatarManager.GetAvatarSprite(player.PlayerAvatar);
                Color primaryColor = avatarManager.GetPrimaryColor(player.PlayerColor);
                Color secondaryColor = avatarManager.GetSecondaryColor(player.PlayerColor);

                PlayerName.text = player.Name;
                PlayerAvatar.Initialize();
                PlayerAvatar.SetAvatar(sprite, primaryColor, secondaryColor);
                // Ranks below 10 are zero-padded to two digits, so Ranking 7 looks up Rank_07 and
                // Ranking 12 looks up Rank_12.
                InfoRank.SetText(LocalizationManager.GetTermTranslation(
                        RANK_NAME + ((player.Ranking < 10) ? "0" : string.Empty) + player.Ranking
                    ));
                InfoWins.SetText(player.Wins.ToString());
                EloSection.gameObject.SetActive(false);// hide elo until elo is added
                InfoElo.SetText(player.Elo.ToString());

                // A friend gets the painted mask and loses both the add-friend and the mute
                // button; the mute list is checked only for non-friends.
                bool isPlayerFriend = false;
                for (int i = 0; i < PlatformManager.Instance.Friends.Count; ++i)
                {
                    if (PlatformManager.Instance.Friends[i].PlayFabID.Equals(_playerID))
                    {
                        isPlayerFriend = true;
                        break;
                    }
                }
                PaintMask.SetActive(isPlayerFriend);
                AddFriendButton.gameObject.SetActive(!isPlayerFriend);
                MuteButton.gameObject.SetActive(!isPlayerFriend);

                if (!isPlayerFriend)
                {
                    // isPlayerFriend is reused here to hold whether the PID appears in the mute
                    // list; it becomes _mute, so a muted player shows the mute overlay and the
                    // button offers the unmute sprite.
                    for (int i = 0; i < PlatformManager.Instance.MuteList.Count; ++i)
                    {
                        if (PlatformManager.Instance.MuteList[i].Equals(_playerID))
                        {
                            isPlayerFriend = true;
                            break;
                        }
                    }
                    _mute = isPlayerFriend;
                    MuteAvatarSprite.gameObject.SetActive(_mute);
                    MuteButton.image.sprite = _mute ? UnmuteSprite : MuteSprite;
                }
            }

            // This also runs for AI players, writing the name into the human panel's text even
            // though that panel is hidden.
            PlayerName.text = player.Name;
        }

        /// <summary>
        /// True from PlayIntroductionAnimation until the following slide-out completes; while it is
        /// set, the completion callbacks continue the introduction instead of stopping.
        /// </summary>
        private bool _introductionAnimation = false;

        /// <summary>
        /// The sequence is SlideIn, then OnCompleteSlideIn starts SlideOut, then OnCompleteSlideOut
        /// clears the flag and calls PlaySpaceNameplate.OnComplete. The click toggle _isEnabled is
        /// not changed.
        /// </summary>
        public void PlayIntroductionAnimation(PlaySpaceNameplate nameplate)
        {
            _introductionAnimation = true;
            PlaySpaceNameplate = nameplate;
            SlideIn();
        }

        private bool _isEnabled = false;

        /// <summary>
        /// _isEnabled starts false, so the first click slides the nameplate in and the next click
        /// slides it out.
        /// </summary>
        private void OnMouseUpAsButton()
        {
            if (_isEnabled)
            {
                SlideOut();
            }
            else
            {
                SlideIn();
            }
            _isEnabled = !_isEnabled;
        }

        /// <summary>
        /// The suffix is appended only while the human panel is active, and it is appended again on
        /// every call.
        /// </summary>
        public void OnPlayerDropped()
        {
            if (PlayerPanel.activeSelf)
            {
                PlayerName.text += " AI";
            }
        }

        /// <summary>
        /// Both buttons are hidden right after the request is sent, and the painted mask is shown
        /// as InitializeSliderNameplate does for existing friends, but with the added sprite and
        /// term.
        /// </summary>
        public void OnAddFriendButton()
        {
            PlatformManager.Instance.AddFriend(_playerID);

            AddFriendButton.gameObject.SetActive(false);
            MuteButton.gameObject.SetActive(false);
            
            PaintMask.SetActive(true);
            Paint.sprite = AddedPaint;
            PaintType.SetTerm(TYPE_FRIENDS_ADDED);
            AddFriendFX.Play();
        }

        public void OnMuteButton()
        {
            // The flag is toggled first and its new value is passed on, so true mutes and false
            // unmutes; the overlay and the button sprite follow the same rule as in
            // InitializeSliderNameplate.
            _mute = !_mute;
            PlatformManager.Instance.MutePlayer(_playerID, _mute);

            MuteAvatarSprite.gameObject.SetActive(_mute);
            MuteButton.image.sprite = _mute ? UnmuteSprite : MuteSprite;
        }

        private void SlideIn()
        {
            NameplateSliderAnimator.StopPlayback();

            // Positions other than Left, Top and Right play no slide-in state.
            switch (PlayerPosition)
            {
                case PlayerPosInPlaySpace.Left:
                    NameplateSliderAnimator.Play(LEFT_SLIDE_IN);
                    break;
                case PlayerPosInPlaySpace.Top:
                    NameplateSliderAnimator.Play(TOP_SLIDE_IN);
                    break;
                case PlayerPosInPlaySpace.Right:
                    NameplateSliderAnimator.Play(RIGHT_SLIDE_IN);
                    break;
            }
        }

        private void SlideOut()
        {
            NameplateSliderAnimator.StopPlayback();

            // Mirrors SlideIn with the _Out states; other positions play nothing.
            switch (PlayerPosition)
            {
                case PlayerPosInPlaySpace.Left:
                    NameplateSliderAnimator.Play(LEFT_SLIDE_OUT);
                    break;
                case PlayerPosInPlaySpace.Top:
                    NameplateSliderAnimator.Play(TOP_SLIDE_OUT);
                    break;
                case PlayerPosInPlaySpace.Right:
                    NameplateSliderAnimator.Play(RIGHT_SLIDE_OUT);
                    break;
            }
        }

        /// <summary>
        /// Called through the NameplateSliderAnimator handler; outside the introduction, a finished
        /// slide-in is left as it is.
        /// </summary>
        public void OnCompleteSlideIn()
        {
            if (_introductionAnimation)
            {
                SlideOut();
            }
        }

        public void OnCompleteSlideOut()
        {
            if (_introductionAnimation)
            {
                _introductionAnimation = false;
                PlaySpaceNameplate.OnComplete();
            }
        }
    }
}
