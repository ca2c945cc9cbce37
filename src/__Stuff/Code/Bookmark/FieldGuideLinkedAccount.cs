/*
 * Shows which accounts are linked to the player's profile and offers link and unlink buttons.
 * Awake loads localized sprites from Resources, using a path prefix taken from the Image_Path
 * translation term, then refreshes the view. Update refreshes again the first time the player is
 * logged in, and after that whenever PlatformManager reports LinkedActionComplete. The refresh
 * fills up to two other-device slots from the Steam and iOS link flags. It remembers which
 * platform went in each slot, so the matching unlink button calls the right platform.
 */
using Evo.UI;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Evo.FieldGuide
{
    public class FieldGuideLinkedAccount : FieldGuidePages
    {
		public Image ThisTitle;
		public Image OtherTitle;
        public Button LinkThis;
        public Button LinkFacebook;
		public Button BackButton;
		public Image Divider;
		public Image ThisBackground;
		public Image FacebookBackground;
		public Image OtherOneBackground;
		public Image OtherTwoBackground;
		public Image ThisAvatar;
		public Image FacebookAvatar;
		public TextMeshProUGUI ThisName;
		public TextMeshProUGUI FacebookName;
		public Sprite SteamSprite;
		public Sprite iOSSprite;
		public Sprite GoogleSprite;
		public Sprite FacebookSprite;
		/// <summary>
		/// Set only by a refresh that ran while logged in, so Update keeps retrying until login.
		/// </summary>
		private bool _isInitialized;
		/// <summary>
		/// Platforms shown in the two other-device slots, read by the matching unlink handlers.
		/// </summary>
		private OtherPlatform _otherOne;
		private OtherPlatform _otherTwo;
		private const string IMAGE_PATH = "Image_Path";

		private void Awake()
		{
			// Each path is "UI/Titles/" or "UI/Buttons/", then the translated prefix, then the
			// asset name, so every language can supply its own art.
			ThisTitle.sprite = Resources.Load<Sprite>("UI/Titles/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Title_Linked-Account_ThisDevice");
			OtherTitle.sprite = Resources.Load<Sprite>("UI/Titles/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Title_Linked-Account_OtherDevices");
			LinkFacebook.image.sprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Account/Button_Link_Facebook");
			LinkThis.image.sprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Account/Button_Link_GooglePlay");
			ThisBackground.sprite = GoogleSprite;
			BackButton.image.sprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Account/Button_Back_Default");
			BackButton.spriteState = new SpriteState() { highlightedSprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Account/Button_Back_Hover") };

			UpdateLinkedAccounts();
		}

		private void Update()
		{
			// Before the first logged-in refresh, this waits for login. After it, the page
			// refreshes on every frame that LinkedActionComplete reads true.
			if((!_isInitialized && PlatformManager.Instance.IsLoggedIn) || (_isInitialized && PlatformManager.Instance.LinkedActionComplete)) { UpdateLinkedAccounts(); }
		}

		private void UpdateLinkedAccounts()
		{
			// When not logged in, nothing changes and _isInitialized stays false.
			if (PlatformManager.Instance.IsLoggedIn)
			{
				// The link button and the linked background for this device are always opposites
				// of each other.
				LinkThis.gameObject.SetActive(!PlatformManager.Instance.IsLinked);
				ThisBackground.gameObject.SetActive(PlatformManager.Instance.IsLinked);

				// The Facebook button needs linking to be possible and no existing link, while the
				// Facebook background shows only when a link exists.
				LinkFacebook.gameObject.SetActive(PlatformManager.Instance.CanLinkToFacebook && !PlatformManager.Instance.HasLinkToFacebook);
				FacebookBackground.gameObject.SetActive(PlatformManager.Instance.HasLinkToFacebook);

				// The divider shows only when neither this device nor Facebook is linked.
				Divider.gameObject.SetActive(!PlatformManager.Instance.IsLinked && !PlatformManager.Instance.HasLinkToFacebook);

				OtherOneBackground.gameObject.SetActive(false);
				OtherTwoBackground.gameObject.SetActive(false);

				ThisAvatar.gameObject.SetActive(false);
				ThisName.gameObject.SetActive(false);

				// Steam always takes slot one. iOS takes slot two when Steam is linked, otherwise
				// slot one. With both linked, slot one is Steam and slot two is iOS.
				if (PlatformManager.Instance.HasLinkToSteam)
				{
					_otherOne = OtherPlatform.Steam;
					OtherOneBackground.gameObject.SetActive(true);
					OtherOneBackground.sprite = SteamSprite;
				}

				if (PlatformManager.Instance.HasLinkToIOS)
				{
					if (PlatformManager.Instance.HasLinkToSteam)
					{
						_otherTwo = OtherPlatform.iOS;
						OtherTwoBackground.gameObject.SetActive(true);
						OtherTwoBackground.sprite = iOSSprite;
					}
					else
					{
						_otherOne = OtherPlatform.iOS;
						OtherOneBackground.gameObject.SetActive(true);
						OtherOneBackground.sprite = iOSSprite;
					}
				}

				_isInitialized = true;
			}
		}

		public void OnLinkThis()
        {
			PlatformManager.Instance.LinkToPlatform();
        }

        public void OnLinkFacebook()
		{
			PlatformManager.Instance.LinkFacebook();
		}

		public void OnUnlinkThis()
        {
			PlatformManager.Instance.UnlinkToPlatform();
        }

		public void OnUnlinkFacebook()
		{
			PlatformManager.Instance.UnlinkFacebook();
		}

		public void OnUnlinkOtherOne()
        {
			// Unlinks whichever platform the last refresh put in slot one.
			switch(_otherOne)
            {
				case OtherPlatform.Steam:
					PlatformManager.Instance.UnlinkSteam();
					break;
				case OtherPlatform.iOS:
					PlatformManager.Instance.UnlinkiOS();
					break;
				case OtherPlatform.Android:
					PlatformManager.Instance.UnlinkAndroid();
					break;
            }
        }

		public void OnUnlinkOtherTwo()
		{
			switch (_otherTwo)
			{
				case OtherPlatform.Steam:
					PlatformManager.Instance.UnlinkSteam();
					break;
				case OtherPlatform.iOS:
					PlatformManager.Instance.UnlinkiOS();
					break;
				case OtherPlatform.Android:
					PlatformManager.Instance.UnlinkAndroid();
					break;
			}
		}

		public void OnBack()
		{
			// Returns to the account management page as a forward move.
			FieldGuideManager.ChangeMenu(PageData, FieldGuideManager.AccountManagement.PageData, true);
		}

		private enum OtherPlatform { Steam, iOS, Android };
    }
}
