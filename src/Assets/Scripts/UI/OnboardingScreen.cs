/*
 * Runs onboarding as a chain of panels: name entry, then account registration (behind the paywall
 * when the platform is locked), then a notification prompt, then a confirmation. Button handlers
 * start requests on the PlatformManager singleton and set pending flags. Update polls the manager
 * each frame and moves the UI forward when the manager reports an error, success or an offline
 * state. Initialization waits until the manager reports a logged-in player, so it may happen in
 * Awake or in a later Update. At the end the parent campaign map is notified and the screen
 * destroys itself.
 */
using I2.Loc;
using PlayFab;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Component for onboarding UI
/// </summary>
public class OnboardingScreen : MonoBehaviour
{
    public GameObject NamePanel;
    public TMP_InputField NameField;
    public I2.Loc.Localize NameError;
    public Image NameCheck;
    public Button NameSubmit;
    public Button NameContinue;

    public GameObject EmailPanel;
    public TMP_InputField EmailField;
    public TMP_InputField PasswordField;
    /// <summary>
    /// Toggled by OnPasswordVisible; false means the field masks its input.
    /// </summary>
    private bool _showPassword;
    public Image PasswordButton;
    public Sprite PasswordHidden;
    public Sprite PasswordVisible;
    public TextMeshProUGUI RegisterError;
    public Button RegisterButton;
    public Button FacebookButton;
    public TextMeshProUGUI SkipButton;
    public Button BackToPayButton;
    public GameObject Divider;

    public GameObject NotificationPanel;
    public Button NotificationContinue;

    public GameObject ConfirmPanel;
    public TextMeshProUGUI ConfirmText;
    public Button ConfirmContinue;
    public Button ConfirmMainMenu;

    private string _selectedName;
    private string _emailRegister;
    /// <summary>
    /// OnCreateAccount reads these two properties, not the text of EmailField or PasswordField.
    /// They must therefore be set before the register button is pressed.
    /// </summary>
    public string EmailRegister { get { return _emailRegister; } set { _emailRegister = value; } }
    private string _passwordRegister;
    public string PasswordRegister { get { return _passwordRegister; } set { _passwordRegister = value; } }

    [HideInInspector]
    public CampaignMapInteractions Parent;

    /// <summary>
    /// Guards InitializeOnboarding so the alias is copied into the name field only once.
    /// </summary>
    private bool _initialized;
    private bool _showEmail;
    private bool _showComplete;
    /// <summary>
    /// _updatingName and _addingExternalAccount mark a request in flight. Update polls
    /// PlatformManager only while one of them is set, and clears it once an outcome arrives.
    /// </summary>
    private bool _updatingName;
    private bool _addingExternalAccount;

    private const string IMAGE_PATH = "Image_Path";

    private const string NAME_ERROR_KEY = "Onboarding_Name_Error";
    private const string NAME_PROFANE_KEY = "Onboarding_Name_Profane";
    private const string CONFIRM_PREFIX_KEY = "Onboarding_Confirm_Prefix";
    private const string CONFIRM_SUFFIX_KEY = "Onboarding_Confirm_Suffix";

    private const string ERROR_DISPLAY_NAME = "Error_0000";
    private const string ERROR_EMAIL = "Error_0001";
    private const string ERROR_PASSWORD = "Error_0002";

    /// <summary>
    /// Cached in Awake from the serialized components, so Update and the handlers toggle the same
    /// objects.
    /// </summary>
    private GameObject _nameErrorObject;
    private GameObject _nameContinueObject;
    private GameObject _nameSubmitObject;
    private GameObject _registerErrorObject;

    private void Awake()
    {
        //Size for normal tablets and phones.
        transform.localScale = new Vector3(1.7f, 1.7f, 0);

        // Only the name panel starts visible; the handlers below open the other three in sequence.
        NamePanel.gameObject.SetActive(true);
        EmailPanel.gameObject.SetActive(false);
        NotificationPanel.gameObject.SetActive(false);
        ConfirmPanel.gameObject.SetActive(false);

        // These caches must be filled before InitializeOnboarding runs below, because it uses
        // _nameContinueObject and _nameSubmitObject.
        _nameErrorObject = NameError.gameObject;
        _nameContinueObject = NameContinue.gameObject;
        _nameSubmitObject = NameSubmit.gameObject;
        _registerErrorObject = RegisterError.gameObject;

        //Handle if the platform IS unlocked since new accounts get login flow
        SkipButton.gameObject.SetActive(PlatformManager.Instance.PlatformUnlocked);

        // If login has already finished, initialize now. Otherwise Update keeps checking each
        // frame until IsLoggedIn turns true.
        if (!_initialized && PlatformManager.Instance.IsLoggedIn)
        {
            InitializeOnboarding();
        }

        //Language Sprites needing to be loaded manually
        NameContinue.image.sprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Onboarding/Button_Continue_Default");
        // Each button's default and hover sprites are loaded from Resources with the localized
        // IMAGE_PATH term inserted into the path, so each language resolves to its own folder. The
        // new SpriteState sets only the highlighted sprite.
        NameContinue.spriteState = new SpriteState()
        {
            highlightedSprite = 
            Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Onboarding/Button_Continue_Hover")
        };
        RegisterButton.image.sprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Onboarding/Button_Create_Account_Default");
        RegisterButton.spriteState = new SpriteState()
        {
            highlightedSprite =
            Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Onboarding/Button_Create_Account_Hover")
        };
        FacebookButton.image.sprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Onboarding/Button_FB_Connect_Default");
        FacebookButton.spriteState = new SpriteState()
        {
            highlightedSprite =
            Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Onboarding/Button_FB_Connect_Hover")
        };
        ConfirmMainMenu.image.sprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Onboarding/Button_Go-To-MM_Default");
        ConfirmMainMenu.spriteState = new SpriteState()
        {
            highlightedSprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Onboarding/Button_Go-To-MM_Hover")
        };
        ConfirmContinue.image.sprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Onboarding/Button_Continue-Campaign_Default");
        ConfirmContinue.spriteState = new SpriteState()
        {
            highlightedSprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Onboarding/Button_Continue-Campaign_Hover")
        };
        NotificationContinue.image.sprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Onboarding/Button_Got-It_Default");
        NotificationContinue.spriteState = new SpriteState()
        {
            highlightedSprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Onboarding/Button_Got-It_Hover")
        };

        //Disable facebook
        FacebookButton.gameObject.SetActive(false);
        Divider.SetActive(false);
    }

    void Update()
    {
        // Same deferred initialization as in Awake, retried every frame until the player is logged
        // in.
        if (!_initialized && PlatformManager.Instance.IsLoggedIn)
        {
            InitializeOnboarding();
        }

        // Polls for the result of a name update. Being offline, an error, or the alias matching
        // the submitted name each ends the wait.
        if (_updatingName && !_showEmail && !_showComplete)
        {
            // When offline, the name is accepted locally and the continue button is shown without
            // waiting for a server answer.
            if (!PlatformManager.Instance.Online)
            {
                _updatingName = false;
                _nameContinueObject.SetActive(true);
                NameCheck.enabled = true;
            }
            else if (PlatformManager.Instance.HasError)
            {
                _updatingName = false;
                _nameErrorObject.SetActive(true);
                _nameSubmitObject.SetActive(true);
                // Only these two error codes set a specific message; any other code leaves
                // NameError on the term it last had.
                switch (PlatformManager.Instance.ErrorCode)
                {
                    case PlayFabErrorCode.NameNotAvailable:
                        NameError.SetTerm(NAME_ERROR_KEY);
                        break;
                    case PlayFabErrorCode.ProfaneDisplayName:
                        NameError.SetTerm(NAME_PROFANE_KEY);
                        break;
                }
            }
            else if (_selectedName.Equals(PlatformManager.Instance.PlayerAlias) &&
                !_nameContinueObject.activeSelf)
            {
                // Success is detected when PlayerAlias reads back the submitted name. The
                // activeSelf check keeps this branch from running again once the button is already
                // shown.
                _updatingName = false;
                _nameContinueObject.SetActive(true);
                NameCheck.enabled = true;
            }
        }
        else if (_addingExternalAccount && !_showComplete)
        {
            // Polls for the result of registration. On an error, the register and skip buttons
            // come back and the manager's message is shown, so the user can retry.
            if (PlatformManager.Instance.HasError)
            {
                _addingExternalAccount = false;
                RegisterButton.gameObject.SetActive(true);
                SkipButton.gameObject.SetActive(true);

                _registerErrorObject.SetActive(true);
                RegisterError.text = PlatformManager.Instance.ErrorMessage;
            }
            else if (PlatformManager.Instance.LinkedActionComplete)
            {
                // Once the link succeeds, the player counts as onboarded and moves on to the
                // notification panel.
                _addingExternalAccount = false;
                PlatformManager.Instance.Onboarded = true;
                EmailPanel.SetActive(false);
                NotificationPanel.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Initializes the onboarding.
    /// </summary>
    private void InitializeOnboarding()
    {
        // A player who already has an alias goes straight to the continue state. An empty alias
        // leaves the buttons as they are.
        NameField.text = PlatformManager.Instance.PlayerAlias;
        if (!string.IsNullOrEmpty(PlatformManager.Instance.PlayerAlias))
        {
            NameCheck.enabled = true;
            _nameContinueObject.SetActive(true);
            _nameSubmitObject.SetActive(false);
        }
        _initialized = true;
    }

    /// <summary>Handles login related events</summary>
    public void OnLogin()
    {
        //no change if trying to add an account
        if (!_addingExternalAccount)
        {
            // While _addingExternalAccount is set, Update handles the outcome instead, so this
            // method does nothing in that case.
            EvoAnalytics.LogCustomEvent("onboardLogin");
            PlatformManager.Instance.Onboarded = true;
            PlatformManager.Instance.LoadMainMenu(false);
        }
    }

    /// <summary>
    /// On name entry pressing return key.
    /// </summary>
    public void OnNameSubmit()
    {
        OnDisplayNameChange(NameField.text);
    }

    /// <summary>
    /// Raised when the display name changes.
    /// </summary>
    /// <param name="newName">New name.</param>
    public void OnDisplayNameChange(string newName)
    {
        //Don't try to rename mid update
        if (!_updatingName)
        {
            //Show error if blank
            if (string.IsNullOrEmpty(newName))
            {
                // Empty input hides both buttons and clears the check mark, so the player cannot
                // continue until a non-empty name is entered.
                _nameErrorObject.SetActive(true);
                _nameContinueObject.SetActive(false);
                _nameSubmitObject.SetActive(false);
                NameCheck.enabled = false;
                NameError.SetTerm(ERROR_DISPLAY_NAME);
            }
            //Good data, attempt update
            else
            {
                // Assigning PlayerAlias hands the name to the manager. _selectedName keeps the
                // typed value so Update can compare it with the alias the manager later reports.
                _updatingName = true;
                _nameErrorObject.SetActive(false);
                _nameContinueObject.SetActive(false);
                _nameSubmitObject.SetActive(false);
                NameCheck.enabled = false;
                _selectedName = newName;
                PlatformManager.Instance.PlayerAlias = newName;
            }
        }
    }

    public void OnNameContinue()
    {
        // Built before any branch, so the confirm panel shows the current alias whichever route is
        // taken.
        ConfirmText.text = LocalizationManager.GetTermTranslation(CONFIRM_PREFIX_KEY)
            + PlatformManager.Instance.PlayerAlias;

        NamePanel.SetActive(false);
        // There are three routes. A locked platform opens the paywall over the email panel,
        // showing back-to-pay instead of skip. Online goes straight to registration. Offline skips
        // registration and opens the notification panel.
        if (!PlatformManager.Instance.PlatformUnlocked)
        {
            //User must pay before registering!
            Parent.ShowPaywall();
            EmailPanel.SetActive(true);
            BackToPayButton.gameObject.SetActive(true);
            SkipButton.gameObject.SetActive(false);
        }
        else if (PlatformManager.Instance.Online)
        {
            EmailPanel.SetActive(true);
        }
        else
        {
            //Skip this, user must login to continue account creation
            PlatformManager.Instance.Onboarded = true;
            NotificationPanel.SetActive(true);
        }
    }

    public void OnPaywallCompleted()
    {
        // Swaps the back-to-pay button for skip once payment is done, reversing the locked route
        // of OnNameContinue.
        BackToPayButton.gameObject.SetActive(false);
        SkipButton.gameObject.SetActive(true);
    }

    public void OnCreateAccount()
    {
        // Email is checked before password, so when both are empty only the email error text is
        // set.
        if (string.IsNullOrEmpty(_emailRegister))
        {
            RegisterError.text = LocalizationManager.GetTermTranslation(ERROR_EMAIL);
        }
        else if (string.IsNullOrEmpty(_passwordRegister))
        {
            RegisterError.text = LocalizationManager.GetTermTranslation(ERROR_PASSWORD);
        }
        else
        {
            EvoAnalytics.LogCustomEvent("onboardEmail");
            // The buttons stay hidden while the request is out; Update shows the register and skip
            // buttons again if it reports an error.
            _addingExternalAccount = true;
            _registerErrorObject.SetActive(false);
            RegisterButton.gameObject.SetActive(false);
            FacebookButton.gameObject.SetActive(false);
            SkipButton.gameObject.SetActive(false);
            PlatformManager.Instance.AddCredentials(_emailRegister, _passwordRegister);
        }
    }

    public void OnPasswordVisible()
    {
        // _showPassword holds the state from before the click, so true switches back to masked.
        // ForceLabelUpdate redraws the existing text in the new content type.
        if (_showPassword)
        {
            PasswordButton.sprite = PasswordHidden;
            PasswordField.contentType = TMP_InputField.ContentType.Password;
            PasswordField.ForceLabelUpdate();
        }
        else
        {
            PasswordButton.sprite = PasswordVisible;
            PasswordField.contentType = TMP_InputField.ContentType.Standard;
            PasswordField.ForceLabelUpdate();
        }
        _showPassword = !_showPassword;
    }

    public void OnBackToPay()
    {
        Parent.ShowPaywall();
    }

    public void OnSkip()
    {
        //no change if trying to add an account
        if (!_addingExternalAccount)
        {
            // Skipping registration still marks the player as onboarded before the notification
            // panel opens.
            EvoAnalytics.LogCustomEvent("onboardSkip");
            PlatformManager.Instance.Onboarded = true;
            EmailPanel.SetActive(false);
            NotificationPanel.SetActive(true);
        }
    }

    public void OnFacebookConnect()
    {
        EvoAnalytics.LogCustomEvent("onboardFacebook");
        // Sets the same pending flag as OnCreateAccount, so Update's registration polling handles
        // the outcome.
        _addingExternalAccount = true;
        RegisterButton.gameObject.SetActive(true);
        FacebookButton.gameObject.SetActive(true);
        SkipButton.gameObject.SetActive(true);
        PlatformManager.Instance.LinkFacebook();
    }

    /// <summary>Push notification prompt.</summary>
    public void OnNotificationContinue()
    {
        OnPushPromptResponse(true);
    }

    /// <summary>
    /// Handles popup for push notification request
    /// </summary>
    /// <param name="accepted"></param>
    private void OnPushPromptResponse(bool accepted)
    {
        // Closes the notification panel and opens the confirmation, the last panel of the flow.
        NotificationPanel.SetActive(false);
        ConfirmPanel.SetActive(true);
    }


    public void OnConfirmContinue()
    {
        // Parent is notified before this screen destroys its own GameObject, which ends the flow.
        Parent.CompleteOnboarding();
        Destroy(gameObject);
    }

    public void OnConfirmMainMenu()
    {
        // Unlike OnLogin, this calls LoadMainMenu with its default arguments.
        PlatformManager.Instance.LoadMainMenu();
    }
}
