/*
 * Holds the four online pages (main, matchmaker, multiplayer, private lobby) and keeps at most one
 * of them open. Each Open method does nothing if its page is already visible. Otherwise it closes
 * whichever of the other three are visible and then opens the requested one. When the scroll
 * itself tweens open, two flags choose which page appears first, and when it tweens closed it
 * closes the matchmaker and private lobby pages.
 */
using UnityEngine;

namespace Evo.FieldGuide
{
    public class FieldGuideOnlineScroll : FieldGuideScroll
    {
        public FieldGuideOnlineMainPage MainPage;
        public FieldGuideMatchmaker Matchmaker;
        public FieldGuideMultiplayer Multiplayer;
        public FieldGuidePrivateLobby PrivateLobby;

        /// <summary>
        /// Set by callers before the scroll opens, and read in OnOpenTween. It takes precedence
        /// over OpenToPrivateLobby if both are true.
        /// </summary>
        public bool OpenToMatchmaker;
        public bool OpenToPrivateLobby;

        // Use this for initialization
        void Start()
        {
            // The page states set here at startup are replaced by OnOpenTween each time the scroll
            // opens.
            MainPage.SetPageVisible(true);

            Matchmaker.SetPageVisible(false);
            Multiplayer.SetPageVisible(false);
            PrivateLobby.SetPageVisible(false);
        }

        public void BackClick()
        {
            Manager.CloseOnlineScroll();
        }

        public void OpenMain()
        {
            // Returning early keeps a visible page from being closed and reopened when its button
            // is clicked twice.
            if (MainPage.Visible)
                return;

            if (Matchmaker.Visible)
                Matchmaker.ClosePage();
            if (Multiplayer.Visible)
                Multiplayer.ClosePage();
            if (PrivateLobby.Visible)
                PrivateLobby.ClosePage();

            MainPage.OpenPage();
        }

        public void OpenMatchmaker()
        {
            if (Matchmaker.Visible)
                return;

            if (MainPage.Visible)
                MainPage.ClosePage();
            if (Multiplayer.Visible)
                Multiplayer.ClosePage();
            if (PrivateLobby.Visible)
                PrivateLobby.ClosePage();

            Matchmaker.OpenPage();
        }

        public void OpenMultiplayer()
        {
            if (Multiplayer.Visible)
                return;

            if (MainPage.Visible)
                MainPage.ClosePage();
            if (Matchmaker.Visible)
                Matchmaker.ClosePage();
            if (PrivateLobby.Visible)
                PrivateLobby.ClosePage();

            Multiplayer.OpenPage();
        }

        public void OpenPrivateLobby()
        {
            if (PrivateLobby.Visible)
                return;

            if (MainPage.Visible)
                MainPage.ClosePage();
            if (Matchmaker.Visible)
                Matchmaker.ClosePage();
            if (Multiplayer.Visible)
                Multiplayer.ClosePage();

            PrivateLobby.OpenPage();
        }

        /// <summary>
        /// This sets visibility directly with SetPageVisible instead of OpenPage/ClosePage, so the
        /// chosen page appears at once. OnOpenPage is called by hand for the matchmaker and private
        /// lobby so they still run their entry setup, for example resetting the lobby's player
        /// counts.
        /// </summary>
        public override void OnOpenTween()
        {
            if (OpenToMatchmaker)
            {
                MainPage.SetPageVisible(false);
                Matchmaker.SetPageVisible(true);
                Matchmaker.OnOpenPage();
                Multiplayer.SetPageVisible(false);
                PrivateLobby.SetPageVisible(false);
            }
            else if (OpenToPrivateLobby)
            {
                MainPage.SetPageVisible(false);
                Matchmaker.SetPageVisible(false);
                Multiplayer.SetPageVisible(false);
                PrivateLobby.SetPageVisible(true);
                PrivateLobby.OnOpenPage();
            }
            else
            {
                MainPage.SetPageVisible(true);
                Matchmaker.SetPageVisible(false);
                Multiplayer.SetPageVisible(false);
                PrivateLobby.SetPageVisible(false);
            }
        }

        /// <summary>
        /// Only the matchmaker and private lobby get ClosePage here, so their close logic runs when
        /// the whole scroll closes. The main and multiplayer pages keep their visibility.
        /// </summary>
        public override void OnCloseTween()
        {
            if (Matchmaker.Visible)
                Matchmaker.ClosePage();
            if (PrivateLobby.Visible)
                PrivateLobby.ClosePage();
        }
    }
}
