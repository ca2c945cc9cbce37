/*
 * Runs the campaign's first screen, which offers either a choice between novice and experienced
 * paths or an account login. The yes and no buttons set the next area through
 * CampaignMapInteractions and then remove this screen. Login checks the stored email and password
 * and calls PlatformManager.Login. Update then polls PlatformManager each frame until it reports a
 * login or an error. Errors are shown on LoginErrorText at full opacity for a set time, and the
 * same Update loop fades them out.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Evo;
using I2.Loc;

public class CampaignInitialScreen : MonoBehaviour
{
    public CampaignMapInteractions CampaignMapInteractions;
    public TextMeshProUGUI IntroText;
    public GameObject ChoicePanel;
    public GameObject OpenLoginButton;
    public Button ChoiceNoButton;
    public Button ChoiceYesButton;
    public GameObject LoginPanel;
    public Button OpenChoiceButton;
    public TextMeshProUGUI LoginErrorText;
    public TMP_InputField LoginPasswordField;
    public Image LoginPasswordButton;
    public GameObject LoginButton;
    public Sprite PasswordHidden;
    public Sprite PasswordVisible;

    /// <summary>
    /// Countdown state for the visible error; Update only decrements _errorTimer while
    /// _displayError is set.
    /// </summary>
    private bool _displayError;
    private float _errorTimer;
    private string _emailLogin;
    private string _passwordLogin;
    private bool _showLoginPassword;
    /// <summary>
    /// True from the moment Login is requested until Update sees success or an error, so the result
    /// is handled only once.
    /// </summary>
    private bool _isLoggingIn;

    private const string IMAGE_PATH = "Image_Path";
    private const string ERROR_EMAIL = "Error_0001";
    private const string ERROR_PASSWORD = "Error_0002";

    /// <summary>
    /// OnAccountLogin reads the backing fields, so both values must be set through these properties
    /// before the login button is pressed.
    /// </summary>
    public string EmailLogin
    {
        get { return _emailLogin; }
        set { _emailLogin = value; }
    }

    public string PasswordLogin
    {
        get { return _passwordLogin; }
        set { _passwordLogin = value; }
    }

    private void Update()
    {
        if (_displayError)
        {
            _errorTimer -= Time.deltaTime;
            if (_errorTimer < 0f)
            {
                HideError();
            }
        }
        
        // Success is tested before error, so a frame where PlatformManager reports both counts as
        // a login.
        if (_isLoggingIn && PlatformManager.Instance.IsLoggedIn)
        {
            _isLoggingIn = false;
            
            // migration
            PlatformManager.Instance.Onboarded = true;
            
            // Always load the 'story' sequence
            PlatformManager.Instance.SelectedSequenceType = EvoSequence.SequenceType.None;
            PlatformManager.Instance.SelectedSequenceIndex = 0;
            PlatformManager.Instance.SelectedSequencePart = 0;
            
            //Hack for Tutorial progress being cached during login
            if (PlatformManager.Instance.TutorialProgress <= 3) 
            {
                PlatformManager.Instance.TutorialProgress = 4;
                PlatformManager.Instance.TutorialProgressCached = 3;
            }
                
            PlatformManager.Instance.LoadMainMenu(false);
        }
        else if (_isLoggingIn && PlatformManager.Instance.HasError)
        {
            _isLoggingIn = false;
            LoginButton.SetActive(true);
            OpenChoiceButton.gameObject.SetActive(true);
            DisplayError(PlatformManager.Instance.ErrorMessage,5f,LoginErrorText);
        }
    }

    public void OnYesClick()
    {
        CampaignMapInteractions.SetNextAreaToExperiencedPlayer();
        HideChoicePanel();
    }

    public void OnNoClick()
    {
        CampaignMapInteractions.SetNextAreaToNovicePlayer();
        HideChoicePanel();
    }

    public void HideChoicePanel()
    {
        // Destroys the whole screen's GameObject, not only the choice panel, so this component
        // stops updating too.
        Destroy(gameObject);
    }

    public void OnChoicePanelClick()
    {
        ChoicePanel.SetActive(true);
        LoginPanel.SetActive(false);
    }

    public void OnLoginPanelClick()
    {
        ChoicePanel.SetActive(false);
        LoginPanel.SetActive(true);
    }
    
    private void DisplayError(string errorMsg, float displayTime, TextMeshProUGUI errorText)
    {
        errorText.text = errorMsg;
        // Only alpha changes, so the text colour set in the editor is kept; HideError sets the
        // same alpha back to 0 on LoginErrorText.
        errorText.color = new Color(errorText.color.r, errorText.color.g, errorText.color.b, 1f);
        _errorTimer = displayTime;
        _displayError = true;
    }

    private void HideError()
    {
        _displayError = false;
        LoginErrorText.color = new Color(LoginErrorText.color.r, LoginErrorText.color.g, LoginErrorText.color.b, 0f);
    }

    public void OnLoginPasswordVisible()
    {
        // The flag holds the current state, so each branch switches to the opposite one: visible
        // text becomes masked with the hidden icon, and masked text becomes visible.
        if (_showLoginPassword)
        {
            LoginPasswordButton.sprite = PasswordHidden;
            LoginPasswordField.contentType = TMP_InputField.ContentType.Password;
            // ForceLabelUpdate redraws the already typed text so the new content type shows at
            // once.
            LoginPasswordField.ForceLabelUpdate();
        }
        else
        {
            LoginPasswordButton.sprite = PasswordVisible;
            LoginPasswordField.contentType = TMP_InputField.ContentType.Standard;
            LoginPasswordField.ForceLabelUpdate();
        }
        _showLoginPassword = !_showLoginPassword;
    }

    public void OnAccountLogin()
    {
        // Email is checked first, so if both fields are empty only the email error term is shown.
        if (string.IsNullOrEmpty(_emailLogin))
        {
            DisplayError(LocalizationManager.GetTermTranslation(ERROR_EMAIL), 5f, LoginErrorText);
        }
        else if (string.IsNullOrEmpty(_passwordLogin))
        {
            DisplayError(LocalizationManager.GetTermTranslation(ERROR_PASSWORD), 5f, LoginErrorText);
        }
        else
        {
            // If the user is already logged in, no request is sent and _isLoggingIn stays false,
            // so Update will not load the main menu; only the button is hidden.
            if (!PlatformManager.Instance.IsLoggedIn)
            {
                _isLoggingIn = true;
                PlatformManager.Instance.Login(_emailLogin, _passwordLogin);
            }
            LoginButton.SetActive(false);
        }

    }
}
