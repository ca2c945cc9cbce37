/*
 * Drives the field guide's main menu. Awake picks sprites for the online button from a localized
 * resource path, based on whether the platform is unlocked or a free multiplayer game is
 * available, and shows the stored postcard. Update polls the PlatformManager singleton every
 * frame. It swaps sprites only when that state changes, keeps a countdown to the next free game
 * while neither holds, and mirrors platform news into the news view. The same loop sends the
 * view's selections and read flags back to the manager and the platform, and button clicks are
 * routed to FieldGuideManager.
 */
using System.Collections.Generic;
using System.Text;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Evo.FieldGuide
{
    public sealed class FieldGuideMainMenu : FieldGuidePages
    {
        public Button LocalButton;
        public Button OnlineButton;

        public TextMeshProUGUI MPStatusText;

        public EvoNews.EvoNewsView NewsView;

        public GameObject PostcardContainer;
        public Image Postcard;
        public List<Sprite> PostcardImages = new List<Sprite>();

        /// <summary>
        /// These record the state last applied to the online button, so Update reassigns sprites
        /// only on a transition and not every frame.
        /// </summary>
        private bool _paid;
        private bool _hasFreeGame;
        private Sprite _onlinePaidDefault;
        private Sprite _onlinePaidHover;
        private Sprite _onlineDisabled;
        private Sprite _onlineUnpaidDefault;
        private Sprite _onlineUnpaidHover;
        private float _rechargeTime;
        private const int FULL_HOUR = 3600;
        private const string IMAGE_PATH = "Image_Path";
        private const string NEXT_GAME_IN = "Next_Game_In";
        private const string NEXT_GAME_HOURS = "Next_Game_Hours";
        private const string NEXT_GAME_MINUTES = "Next_Game_Minutes";
        private const string NEXT_GAME_SECONDS = "Next_Game_Seconds";

        /// <summary>
        /// Reused every frame to build the countdown without new strings. Its maximum capacity is
        /// 100 characters, so appending past that throws ArgumentOutOfRangeException.
        /// </summary>
        private StringBuilder _nextTime = new StringBuilder(100,100);
        
        /// <summary>
        /// Index of the news item whose alert is being shown. It holds that index only while
        /// ShowAnnouncementAlert runs and is -1 otherwise.
        /// </summary>
        public int SelectedNews{ get; private set; }

        private void Awake()
        {
            // Each path embeds the translation of the Image_Path term, so the art folder follows
            // the language active when Awake runs. Sprites are not reloaded later.
            _onlinePaidDefault = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_Main_Online-Game_Default");
            _onlinePaidHover = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_Main_Online-Game_Hover");
            _onlineDisabled = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_Main_Online-Game_Disabled");
            _onlineUnpaidDefault = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_Main_Online-Game-Free_Default");
            _onlineUnpaidHover = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_Main_Online-Game-Free_Hover");


            _paid = PlatformManager.Instance.PlatformUnlocked;
            _hasFreeGame = PlatformManager.Instance.StatMPCurrency > 0;
            // Priority is paid, then free game, then disabled. The status text is visible only in
            // the last case.
            OnlineButton.image.sprite = _paid ? _onlinePaidDefault : _hasFreeGame ? _onlineUnpaidDefault : _onlineDisabled;
            OnlineButton.spriteState = new SpriteState {highlightedSprite = _paid ? _onlinePaidHover : _hasFreeGame ? _onlineUnpaidHover : _onlineDisabled, disabledSprite = _onlineDisabled};
            MPStatusText.gameObject.SetActive(!(_paid || _hasFreeGame));

            // The postcard index must lie in [0, Count). For example, -1 or a value equal to Count
            // hides the container and leaves the sprite untouched.
            PostcardContainer.SetActive(PlatformManager.Instance.Postcard >= 0 && PlatformManager.Instance.Postcard < PostcardImages.Count);
            
            if (PlatformManager.Instance.Postcard >= 0 && PlatformManager.Instance.Postcard < PostcardImages.Count)
            {
                Postcard.sprite = PostcardImages[PlatformManager.Instance.Postcard];
            }
        }

        private void Update()
        {
            // Interactivity follows the online flag separately from the paid or free sprite state
            // below.
            OnlineButton.interactable = PlatformManager.Instance.Online;
            // Unlocking takes precedence. The free-game branch runs only while locked with
            // currency above zero. The last branch runs while locked with no currency: it resets
            // the sprites once and then refreshes the countdown every frame.
            if (PlatformManager.Instance.PlatformUnlocked && !_paid)
            {
                OnlineButton.image.sprite = _onlinePaidDefault;
                OnlineButton.spriteState = new SpriteState {highlightedSprite = _onlinePaidHover, disabledSprite = _onlineDisabled};
                MPStatusText.gameObject.SetActive(false);
                _paid = true;
            }
            else if (!PlatformManager.Instance.PlatformUnlocked && PlatformManager.Instance.StatMPCurrency > 0 && !_hasFreeGame)
            {
                OnlineButton.image.sprite = _onlineUnpaidDefault;
                OnlineButton.spriteState = new SpriteState {highlightedSprite = _onlineUnpaidHover, disabledSprite = _onlineDisabled};
                MPStatusText.gameObject.SetActive(false);
                _hasFreeGame = true;
            }
            else if (!PlatformManager.Instance.PlatformUnlocked && PlatformManager.Instance.StatMPCurrency <= 0)
            {
                if (_hasFreeGame)
                {
                    OnlineButton.image.sprite = _onlineDisabled;
                    OnlineButton.spriteState = new SpriteState {highlightedSprite = _onlineDisabled, disabledSprite = _onlineDisabled};
                    MPStatusText.gameObject.SetActive(true);
                    _hasFreeGame = false;
                }

                // Clearing the length reuses the same buffer for this frame's text.
                _nextTime.Length = 0;
                _nextTime.Append(LocalizationManager.GetTermTranslation(NEXT_GAME_IN));
                _nextTime.Append(' ');
                // StatMPTime is treated as seconds. For 5400, the hours are 5400/3600 = 1 and the
                // minutes are (5400/60)%60 = 30. Exactly 3600 falls to the else branch and shows
                // 60 minutes 0 seconds.
                if (PlatformManager.Instance.StatMPTime > FULL_HOUR)
                {
                    _nextTime.Append((int) (PlatformManager.Instance.StatMPTime / 60f / 60f));
                    _nextTime.Append(' ');
                    _nextTime.Append(LocalizationManager.GetTermTranslation(NEXT_GAME_HOURS));
                    _nextTime.Append(' ');
                    _nextTime.Append((int)((PlatformManager.Instance.StatMPTime / 60f) % 60f));
                    _nextTime.Append(' ');
                    _nextTime.Append(LocalizationManager.GetTermTranslation(NEXT_GAME_MINUTES));
                }
                else
                {
                    // For 125 seconds this gives 2 minutes and 5 seconds.
                    _nextTime.Append((int)(PlatformManager.Instance.StatMPTime / 60f));
                    _nextTime.Append(' ');
                    _nextTime.Append(LocalizationManager.GetTermTranslation(NEXT_GAME_MINUTES));
                    _nextTime.Append(' ');
                    _nextTime.Append((int) (PlatformManager.Instance.StatMPTime % 60f));
                    _nextTime.Append(' ');
                    _nextTime.Append(LocalizationManager.GetTermTranslation(NEXT_GAME_SECONDS));
                }

                MPStatusText.text = _nextTime.ToString();
            }

            // The list is rebuilt only when the counts differ, so a same-length change in content
            // is not picked up. Items are added newest-index first, and each read flag is seeded
            // from ReadNews.
            if (PlatformManager.Instance.NewsItems.Count != NewsView.DataSource.Count)
            {
                NewsView.DataSource.Clear();
                
                for (int i = PlatformManager.Instance.NewsItems.Count - 1; i >= 0; i--)
                {
                    NewsView.DataSource.Add(new EvoNews.EvoNewsLine
                    {
                        ID = PlatformManager.Instance.NewsItems[i].ID, 
                        Title = PlatformManager.Instance.NewsItems[i].Title, 
                        Message = PlatformManager.Instance.NewsItems[i].Message, 
                        Read = PlatformManager.Instance.ReadNews.Contains(PlatformManager.Instance.NewsItems[i].ID)
                    });
                }

                // Indices into the old list no longer apply after a rebuild.
                SelectedNews = -1;
            }

            for (int i = 0; i < NewsView.DataSource.Count; i++)
            {
                // SelectedNews is set to i only while the alert opens. Clearing the view's
                // selection afterwards stops the alert from reopening on the next frame.
                if (NewsView.DataSource[i].Selected && i != SelectedNews)
                {
                    SelectedNews = i;
                    FieldGuideManager.ShowAnnouncementAlert();
                    SelectedNews = -1;
                    NewsView.ClearSelected();
                }

                // Read flags set in the view are pushed to the platform. The Contains check keeps
                // MarkAsReadNews from being called again for the same ID.
                if (NewsView.DataSource[i].Read && !PlatformManager.Instance.ReadNews.Contains(NewsView.DataSource[i].ID))
                {
                    PlatformManager.Instance.MarkAsReadNews(NewsView.DataSource[i].ID);
                }
            }
        }

        public void OnLocalGameClick()
        {
            FieldGuideManager.OpenLocalScroll();
        }

        public void OnOnlineGameClick()
        {
            // Clicks are ignored while offline, matching the interactable state set in Update.
            if (!PlatformManager.Instance.Online)
            {
                return;
            }
            
            // The out-of-date alert appears only for a logged-in user. Otherwise the scroll opens
            // even if OutOfDate is set.
            if (PlatformManager.Instance.IsLoggedIn && PlatformManager.Instance.OutOfDate)
            {
                FieldGuideManager.ShowOutOfDateAlert();
            }
            else
            {
                // Both flags are cleared before opening, so values left over from an earlier
                // opening do not carry into this one.
                FieldGuideManager.OnlineScroll.OpenToMatchmaker = false;
                FieldGuideManager.OnlineScroll.OpenToPrivateLobby = false;
                FieldGuideManager.OpenOnlineScroll();
            }
        }
    }
}
