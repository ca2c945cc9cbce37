/*
 * Runs the main page of the online scroll. Every frame it enables the matchmaker and multiplayer
 * buttons only while PlatformManager reports the platform is online, and shows the Offline image
 * otherwise. Its click handlers check unlock state, currency and a preference flag, then either
 * show a paywall or alert through the manager or tell the owning FieldGuideOnlineScroll to switch
 * pages.
 */
using UnityEngine;
using I2.Loc;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

namespace Evo.FieldGuide
{
    public class FieldGuideOnlineMainPage : FieldGuideScrollPage
    {
        public Button MatchmakerButton;
        public Button MultiplayerButton;
        public Image Offline;

        private FieldGuideOnlineScroll _parent;

        private void Awake()
        {
            // The base page class fades through this CanvasGroup when UpdateOpacity is called.
            elementGroup = GetComponent<CanvasGroup>();
        }

        // Use this for initialization
        void Start()
        {
            _parent = Parent as FieldGuideOnlineScroll;
        }

        // Update is called once per frame
        void Update()
        {
            UpdateOpacity();

            // These are set again every frame, so the buttons follow connectivity changes without
            // any event subscription.
            MatchmakerButton.interactable = PlatformManager.Instance.Online;
            MultiplayerButton.interactable = PlatformManager.Instance.Online;
            Offline.gameObject.SetActive(!PlatformManager.Instance.Online);
        }

        public void OnMatchmakerClick()
        {
            // Without the unlock, matchmaking is still allowed while StatMPCurrency is above zero.
            // At zero or below, the paywall is shown instead.
            if (!PlatformManager.Instance.PlatformUnlocked && PlatformManager.Instance.StatMPCurrency <= 0)
            {
                _parent.Manager.ShowPaywall();
            }
            else if (PlatformManager.Instance.MatchmakerDontShow)
            {
                // Once MatchmakerDontShow is set, the matchmaker opens directly and the alert is
                // skipped.
                _parent.OpenMatchmaker();
            }
            else
            {
                Parent.Manager.ShowMatchmakerAlert();
            }
        }

        public void OnMultiplayerClick()
        {
            // Unlike the matchmaker, multiplayer has no currency fallback, so it needs the
            // platform unlock.
            if (!PlatformManager.Instance.PlatformUnlocked)
            {
                _parent.Manager.ShowPaywall();
            }
            else
            {
                _parent.OpenMultiplayer();
            }
        }
    }
}
