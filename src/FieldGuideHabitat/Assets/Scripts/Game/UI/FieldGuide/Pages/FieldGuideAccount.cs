/*
 * Runs the account page of the field guide. Awake loads localized title and button sprites and
 * sets up the controls from the login state in PlatformManager. Edits to display name or email,
 * password resets and account completion each write to PlatformManager and set a pending flag.
 * Update checks those flags every frame and clears each one when PlatformManager reports HasError
 * or a completion flag, then either shows the error or passes the confirmed value to
 * FieldGuideManager. One shared timer hides both error labels. The avatar auto-update and golden
 * species toggles copy their state into PlatformManager and the checkmarks.
 */
using Core.API;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Evo.FieldGuide
{
    public sealed class FieldGuideAccount : FieldGuidePages
    {
        public Image AccountTitle;
        public Image AppearanceTitle;
        public TMP_InputField DisplayNameField;
        public Image DisplayNameLabel;
        public TMP_Text UserInfoError;
        public TMP_InputField EmailField;
        public Image EmailLabel;
        public Button SaveButton;
        public Image PlayerAvatarLabel;
        public Image SpeciesAvatarLabel;
        public Button CompleteButton;
        public GameObject CompleteFrame;
        public GameObject CompleteDialog;
        public TMP_InputField CompletePasswordField;
        public TextMeshProUGUI CompleteErrorText;
        public Image CompletePasswordButton;
        public Button CompleteConfirmButton;
        public Button CompleteCancelButton;
        public Button LinkAccountButton;
        public Button ResetPasswordButton;
        public Button LogoutButton;
        public Sprite PasswordHidden;
        public Sprite PasswordVisible;
        public Image AutoUpdateAvatarCheckmark;
        public Image GoldenSpeciesCheckmark;
        public GameObject AutoUpdateAvatarToolTip;
        public TextMeshProUGUI PlayFabID;

        /// <summary>
        /// Local copies of the two toggle settings, loaded from PlatformManager in Awake and
        /// flipped by the click handlers.
        /// </summary>
        private bool _autoUpdateAvatar = true;
        private bool _goldenSpeciesSkin = true;

        // Local transforms
        private RectTransform _emailTransform;
        private RectTransform _saveTransform;
        private RectTransform _errorTransform;

        /// <summary>
        /// Login state seen on the last frame; Update compares it with
        /// PlatformManager.Instance.IsLoggedIn so the logged-in setup runs once per change.
        /// </summary>
        private bool _loggedIn;
        /// <summary>
        /// The two error labels share _displayError and _errorTimer, so showing either error
        /// restarts the countdown for both.
        /// </summary>
        private bool _displayError;
        private float _errorTimer;

        private bool _updatingName;
        private bool _updatingEmail;
        /// <summary>
        /// Pending-request flags: each is set when a request goes to PlatformManager and cleared by
        /// Update once HasError or the matching completion flag comes back.
        /// </summary>
        private bool _displayNameToPlayFab;
        private bool _emailToPlayFab;
        private string _emailComplete;
        private string _passwordComplete;
        private bool _showCompletePassword;
        private bool _completingAccount;
        private bool _passwordReset;
        private string _shownPlayFabID;

        private const int NAME_FIELD_HEIGHT = -450;
        private const int EMAIL_FIELD_HEIGHT = -350;
        private const int NAME_UPDATE_HEIGHT = -350;
        private const int EMAIL_UPDATE_HEIGHT = -510;
        private const int NAME_ERROR_HEIGHT = -315;
        private const int EMAIL_ERROR_HEIGHT = -465;

        private const string ERROR_DISPLAY_NAME = "Error_0000";
        private const string ERROR_EMAIL = "Error_0001";
        private const string ERROR_PASSWORD = "Error_0002";

        private const string PLAYFAB_ID = "PlayFabID: ";
        private const string IMAGE_PATH = "Image_Path";

        private void Awake()
        {
            // Sprite paths are "UI/Titles/" plus the translation of the Image_Path term plus the
            // asset name, so each language can point at its own folder; a term translating to
            // "Lang/" gives "UI/Titles/Lang/Title_My_Account".
            AccountTitle.sprite = Resources.Load<Sprite>(
                "UI/Titles/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Title_My_Account");
            AppearanceTitle.sprite = Resources.Load<Sprite>(
                "UI/Titles/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Title_Appearance");
            DisplayNameLabel.sprite = Resources.Load<Sprite>(
                "UI/Titles/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Title_Display_Name");
            EmailLabel.sprite = Resources.Load<Sprite>(
                "UI/Titles/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Title_Email_Address");
            PlayerAvatarLabel.sprite = Resources.Load<Sprite>(
                "UI/Titles/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Title_Profile_Picture");
            SpeciesAvatarLabel.sprite = Resources.Load<Sprite>(
                "UI/Titles/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Title_Species_Avatar");

            SaveButton.image.sprite = Resources.Load<Sprite>("UI/Buttons/" +
                                                             LocalizationManager.GetTermTranslation(IMAGE_PATH) +
                                                             "Account/Button_Save_Changes_Default");
            // A new SpriteState sets only the highlighted sprite; the pressed, selected and
            // disabled sprites are left null.
            SaveButton.spriteState = new SpriteState {
                highlightedSprite = Resources.Load<Sprite>("UI/Buttons/" +
                    LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Account/Button_Save_Changes_Hover")};
            SaveButton.gameObject.SetActive(false);

            CompleteButton.image.sprite = Resources.Load<Sprite>(
                    "UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Account/Button_Complete_Account_Default");
            CompleteButton.spriteState = new SpriteState {
                highlightedSprite = Resources.Load<Sprite>("UI/Buttons/" +
                    LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Account/Button_Complete_Account_Hover")};

            LinkAccountButton.image.sprite = Resources.Load<Sprite>("UI/Buttons/" +
                LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Account/Button_Linked_Accounts_Default");
            LinkAccountButton.spriteState = new SpriteState {
                highlightedSprite = Resources.Load<Sprite>("UI/Buttons/" +
                                                           LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Account/Button_Linked_Accounts_Hover")};

            ResetPasswordButton.image.sprite = Resources.Load<Sprite>("UI/Buttons/" +
                LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Account/Button_Reset_Password_Default");
            ResetPasswordButton.spriteState = new SpriteState {
                highlightedSprite = Resources.Load<Sprite>("UI/Buttons/" +
                    LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Account/Button_Reset_Password_Hover")};

            LogoutButton.image.sprite = Resources.Load<Sprite>("UI/Buttons/" +
                LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Account/Button_Log_Out_Default");
            LogoutButton.spriteState = new SpriteState {
                highlightedSprite = Resources.Load<Sprite>("UI/Buttons/" +
                                                           LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Account/Button_Log_Out_Hover")};

            // Local variables
            _emailTransform = EmailField.transform as RectTransform;
            _saveTransform = SaveButton.transform as RectTransform;
            _errorTransform = UserInfoError.transform as RectTransform;

            // Login state is taken once here; from then on Update reapplies this setup only when
            // the state changes.
            _loggedIn = PlatformManager.Instance.IsLoggedIn;
            PlayFabID.gameObject.SetActive(_loggedIn);

            if (_loggedIn)
            {
                // An account that already has an email counts as complete: the email field and
                // reset-password button are shown and the completion frame is hidden.
                ShowAccountManagement(PlatformManager.Instance.IsLoggedIn &&
                                      !string.IsNullOrEmpty(PlatformManager.Instance.Email));
                // Logout is offered only when PlatformManager reports CanLogout.
                LogoutButton.gameObject.SetActive(PlatformManager.Instance.CanLogout);
                PlayFabID.SetText(PLAYFAB_ID + PlatformManager.Instance.MyPlayFabID);
            }

            // The toggles start from the values stored in PlatformManager so the checkmarks match
            // them when the page opens.
            _autoUpdateAvatar = PlatformManager.Instance.AutoUpdateAvatar;
            _goldenSpeciesSkin = PlatformManager.Instance.GoldenSpeciesSkin;
            AutoUpdateAvatarCheckmark.gameObject.SetActive(_autoUpdateAvatar);
            GoldenSpeciesCheckmark.gameObject.SetActive(_goldenSpeciesSkin);
        }

        private void Update()
        {
            if (_displayError)
            {
                // Counts the shared timer down by frame time; with 5.0 seconds it takes about 300
                // frames at 60 fps. When it drops below zero, both error labels are hidden,
                // whichever one was shown.
                _errorTimer -= Time.deltaTime;
                if (_errorTimer < 0)
                {
                    HideCompleteError();
                    HideUserInfoError();
                }
            }

            // Check if we are connected to PlayFab
            if (_loggedIn != PlatformManager.Instance.IsLoggedIn)
            {
                // Runs only on a change of login state. On a change to logged out it only hides
                // the ID label and leaves the management controls as they were.
                _loggedIn = PlatformManager.Instance.IsLoggedIn;
                PlayFabID.gameObject.SetActive(_loggedIn);

                // Activate the account management
                if (_loggedIn)
                {
                    ShowAccountManagement(PlatformManager.Instance.IsLoggedIn &&
                                          !string.IsNullOrEmpty(PlatformManager.Instance.Email));
                    LogoutButton.gameObject.SetActive(PlatformManager.Instance.CanLogout);
                    PlayFabID.SetText(PLAYFAB_ID + PlatformManager.Instance.MyPlayFabID);
                }
            }

            // A name change stays pending until PlatformManager reports an error or
            // UserInformationComplete. On error the field is reset to PlatformManager's
            // PlayerAlias and the message shows for 5 seconds. Because of the else, a pending
            // email is checked only after any pending name has cleared.
            if (_displayNameToPlayFab)
            {
                if (PlatformManager.Instance.HasError)
                {
                    DisplayNameField.text = PlatformManager.Instance.PlayerAlias;
                    DisplayUserInfoError(PlatformManager.Instance.ErrorMessage, 5.0f);
                    _displayNameToPlayFab = false;
                }
                else if (PlatformManager.Instance.UserInformationComplete)
                {
                    FieldGuideManager.SetName(PlatformManager.Instance.PlayerAlias);
                    _displayNameToPlayFab = false;
                }
            }
            else if (_emailToPlayFab)
            {
                if (PlatformManager.Instance.HasError)
                {
                    EmailField.text = PlatformManager.Instance.Email;
                    DisplayUserInfoError(PlatformManager.Instance.ErrorMessage, 5.0f);
                    _emailToPlayFab = false;
                }
                else if (PlatformManager.Instance.UserInformationComplete)
                {
                    FieldGuideManager.SetEmail(PlatformManager.Instance.Email);
                    _emailToPlayFab = false;
                }
            }

            // A failed reset request clears its flag without showing a message. Only
            // LinkedActionComplete shows the reset alert.
            if (_passwordReset)
            {
                if (PlatformManager.Instance.HasError)
                    _passwordReset = false;
                else if (PlatformManager.Instance.LinkedActionComplete)
                {
                    _passwordReset = false;
                    FieldGuideManager.ShowPasswordResetAlert();
                }
            }

            // On error the confirm and cancel buttons that OnCompleteConfirm hid are shown again
            // so the player can retry. On success the dialog closes, the completed layout is shown
            // and Logout becomes visible without checking CanLogout.
            if (_completingAccount)
            {
                if (PlatformManager.Instance.HasError)
                {
                    _completingAccount = false;
                    CompleteConfirmButton.gameObject.SetActive(true);
                    CompleteCancelButton.gameObject.SetActive(true);
                    DisplayCompleteError(PlatformManager.Instance.ErrorMessage, 5.0f);
                }
                else if (PlatformManager.Instance.LinkedActionComplete)
                {
                    _completingAccount = false;
                    CompleteDialog.SetActive(false);
                    ShowAccountManagement(true);
                    LogoutButton.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// true switches to the completed-account layout (email field and reset-password button);
        /// false shows only the completion frame.
        /// </summary>
        private void ShowAccountManagement(bool complete)
        {
            CompleteFrame.SetActive(!complete);
            EmailField.gameObject.SetActive(complete);
            ResetPasswordButton.gameObject.SetActive(complete);
        }

        #region Interaction Events
        /// <summary>
        /// Holds the email typed into the completion dialog; OnCompleteConfirm reads the backing
        /// field.
        /// </summary>
        public string EmailComplete
        {
            set => _emailComplete = value;
            get => _emailComplete;
        }

        /// <summary>
        /// Holds the password typed into the completion dialog; OnCompleteConfirm reads the backing
        /// field and sends it with AddCredentials.
        /// </summary>
        public string PasswordComplete
        {
            set => _passwordComplete = value;
            get => _passwordComplete;
        }

        public void OnUpdatingDisplayName(string newName)
        {
        }

        public void OnUpdatingEmail(string email)
        {
        }

        public void OnUpdateComplete()
        {
        }

        /// <summary>
        /// Does nothing while FieldGuideManager.UpdatingPlayerValues is set. Otherwise it marks the
        /// name as pending for Update, writes it to PlatformManager and shows it in
        /// FieldGuideManager at once; Update reverts it if PlatformManager reports an error.
        /// </summary>
        public void OnUpdateDisplayName(string newName)
        {
            if (FieldGuideManager.UpdatingPlayerValues)
                return;

            _displayNameToPlayFab = true;
            PlatformManager.Instance.PlayerAlias = newName;
            FieldGuideManager.SetName(newName);
        }

        /// <summary>
        /// Works the same way as the display-name handler: it is skipped while UpdatingPlayerValues
        /// is set, and on error Update resets the field from PlatformManager.Instance.Email.
        /// </summary>
        public void OnUpdateEmail(string email)
        {
            if (FieldGuideManager.UpdatingPlayerValues)
                return;

            _emailToPlayFab = true;
            PlatformManager.Instance.Email = email;
            FieldGuideManager.SetEmail(email);
        }

        /// <summary>
        /// Only opens the dialog; confirm, cancel and the password toggle handle the rest.
        /// </summary>
        public void OnCompleteAccount()
        {
            CompleteDialog.SetActive(true);
        }
        #endregion

        #region Display Error
        /// <summary>
        /// Makes the label visible by setting alpha to 1 while keeping its color, then arms the
        /// shared timer that Update counts down.
        /// </summary>
        private void DisplayUserInfoError(string errorMsg, float displayTime)
        {
            UserInfoError.text = errorMsg;
            UserInfoError.color = new Color(UserInfoError.color.r, UserInfoError.color.g, UserInfoError.color.b, 1.0f);
            _errorTimer = displayTime;
            _displayError = true;
        }

        /// <summary>
        /// Hides the label by setting alpha to 0; the object stays active, so its text stays in
        /// place.
        /// </summary>
        private void HideUserInfoError()
        {
            _displayError = false;
            UserInfoError.color = new Color(UserInfoError.color.r, UserInfoError.color.g, UserInfoError.color.b, 0);
        }

        /// <summary>
        /// Same as DisplayUserInfoError but for the dialog's label; it restarts the timer that the
        /// user-info error also uses.
        /// </summary>
        private void DisplayCompleteError(string errorMsg, float displayTime)
        {
            CompleteErrorText.text = errorMsg;
            CompleteErrorText.color = new Color(CompleteErrorText.color.r, CompleteErrorText.color.g,
                CompleteErrorText.color.b, 1.0f);
            _errorTimer = displayTime;
            _displayError = true;
        }

        private void HideCompleteError()
        {
            _displayError = false;
            CompleteErrorText.color = new Color(CompleteErrorText.color.r, CompleteErrorText.color.g,
                CompleteErrorText.color.b, 0);
        }

        /// <summary>
        /// Switches between masked and plain text. For example, when the password is hidden a click
        /// shows the PasswordVisible sprite and sets the Standard content type. ForceLabelUpdate
        /// redraws the text with the new content type at once.
        /// </summary>
        public void OnCompletePasswordVisible()
        {
            if (_showCompletePassword)
            {
                CompletePasswordButton.sprite = PasswordHidden;
                CompletePasswordField.contentType = TMP_InputField.ContentType.Password;
                CompletePasswordField.ForceLabelUpdate();
            }
            else
            {
                CompletePasswordButton.sprite = PasswordVisible;
                CompletePasswordField.contentType = TMP_InputField.ContentType.Standard;
                CompletePasswordField.ForceLabelUpdate();
            }

            _showCompletePassword = !_showCompletePassword;
        }

        /// <summary>
        /// Checks the email first, then the password, each against null or empty, and shows the
        /// matching localized term for 5 seconds. Only when both are present does it mark
        /// completion as pending and hide confirm and cancel, so neither can be pressed until
        /// Update shows them again, and then call AddCredentials.
        /// </summary>
        public void OnCompleteConfirm()
        {
            if (string.IsNullOrEmpty(_emailComplete))
            {
                DisplayCompleteError(LocalizationManager.GetTermTranslation(ERROR_EMAIL), 5.0f);
            }
            else if (string.IsNullOrEmpty(_passwordComplete))
            {
                DisplayCompleteError(LocalizationManager.GetTermTranslation(ERROR_PASSWORD), 5.0f);
            }
            else
            {
                _completingAccount = true;
                CompleteConfirmButton.gameObject.SetActive(false);
                CompleteCancelButton.gameObject.SetActive(false);
                PlatformManager.Instance.AddCredentials(_emailComplete, _passwordComplete);
            }
        }

        /// <summary>
        /// Closes the dialog without clearing the stored email and password, so they are still
        /// there if the dialog is reopened.
        /// </summary>
        public void OnCompleteCancel()
        {
            CompleteDialog.SetActive(false);
        }
        #endregion

        /// <summary>
        /// The three appearance handlers only turn on the matching editor through
        /// FieldGuideManager.
        /// </summary>
        public void OnPlayerAvatarClick()
        {
            FieldGuideManager.SetPlayerAvatarEnabled(true);
        }

        public void OnPlayerColorClick()
        {
            FieldGuideManager.SetPlayerColorEnabled(true);
        }

        public void OnSpeciesAvatarClick()
        {
            FieldGuideManager.SetSpeciesAvatarEnabled(true);
        }

        /// <summary>
        /// Navigates from this page to the linked-accounts page through
        /// FieldGuideManager.ChangeMenu, passing true as the third argument.
        /// </summary>
        public void OnLinkAccountClick()
        {
            FieldGuideManager.ChangeMenu(PageData, FieldGuideManager.LinkedAccounts.PageData, true);
        }

        /// <summary>
        /// The flag allows only one pending recovery-email request at a time; Update clears it on
        /// error or completion.
        /// </summary>
        public void OnResetPasswordClick()
        {
            if (!_passwordReset)
            {
                _passwordReset = true;
                PlatformManager.Instance.SendAccountRecoveryEmail();
            }
        }
        public void OnLogoutClick()
        {
            // Clearing the local flag before Logout means Update sees no state change to handle
            // once PlatformManager reports logged out.
            _loggedIn = false;
            PlatformManager.Instance.Logout();
            FieldGuideManager.ChangeMenu(PageData, FieldGuideManager.MainMenu.PageData, true);
        }

        public void OnAutoUpdateAvatarClick()
        {
            // Flips the setting and writes it straight to PlatformManager; nothing is saved
            // through the Save button.
            _autoUpdateAvatar = !_autoUpdateAvatar;
            PlatformManager.Instance.AutoUpdateAvatar = _autoUpdateAvatar;
            AutoUpdateAvatarCheckmark.gameObject.SetActive(_autoUpdateAvatar);
        }

        public void OnGoldenSpeciesClick()
        {
            _goldenSpeciesSkin = !_goldenSpeciesSkin;
            PlatformManager.Instance.GoldenSpeciesSkin = _goldenSpeciesSkin;
            GoldenSpeciesCheckmark.gameObject.SetActive(_goldenSpeciesSkin);
        }
        
        /// <summary>
        /// The tooltip is shown only while the pointer is over the auto-update image and hidden
        /// again on exit.
        /// </summary>
        public void OnAutoUpdateAvatarImagePointerEnter()
        {
            AutoUpdateAvatarToolTip.SetActive(true);
        }
        
        public void OnAutoUpdateAvatarImagePointerExit()
        {
            AutoUpdateAvatarToolTip.SetActive(false);
        }
    }
}
