/*
 * Handles the login and registration page. The submit handlers check the typed fields, hide their
 * buttons and start an account request through PlatformManager. Update then polls that request
 * each frame until it succeeds or reports an error. When a session is already active, the request
 * first logs out, and Update follows with the login or registration once the logout completes.
 * _hasExistingAccount, set by the tab selectors, decides which call is made, which buttons come
 * back and which error text is used. On success the player's profile is copied into
 * FieldGuideManager and the main menu opens, unless an active game prompts a resume alert.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;

namespace Evo
{
  namespace FieldGuide
  {
    public sealed class FieldGuideRegistration : FieldGuidePages
    {
      public RectTransform RegisterLeftTab;
      public RectTransform RegisterRightTab;
      public RectTransform LoginTab;
      public GameObject RegisterButton;
      public GameObject LoginButton;
      public GameObject OpenRegisterButton;
      public GameObject OpenLoginButton;
      public TextMeshProUGUI LoginErrorText;
      public TextMeshProUGUI RegisterErrorText;
      public TMP_InputField RegisterPasswordField;
      public Image RegisterPasswordButton;
      public TMP_InputField LoginPasswordField;
      public Image LoginPasswordButton;
      public Sprite PasswordHidden;
      public Sprite PasswordVisible;

      /// <summary>
      /// Error countdown: DisplayError sets it, Update decrements it by frame time, and HideError
      /// runs when it drops below zero.
      /// </summary>
      bool _displayError;
      float _errorTimer;

      string _emailLogin;
      string _passwordLogin;
      string _nameRegister;
      string _emailRegister;
      string _passwordRegister;

      bool _showRegisterPassword;
      bool _showLoginPassword;
      /// <summary>
      /// True on the login tab and false on the registration tab; many branches below depend on it.
      /// </summary>
      bool _hasExistingAccount;
      /// <summary>
      /// Request flags polled by Update: _isLoggingOut while a logout is pending before a new login
      /// or registration, _isLoggingIn while the account call itself is pending.
      /// </summary>
      bool _isLoggingIn;
      bool _isLoggingOut;

      const string ERROR_DISPLAY_NAME = "Error_0000";
      const string ERROR_EMAIL = "Error_0001";
      const string ERROR_PASSWORD = "Error_0002";

      void Update()
      {
        if (_displayError)
        {
          _errorTimer -= Time.deltaTime;
          if (_errorTimer < 0)
          {
            HideError();
          }
        }

        // Step two of the chain: after the logout completes, the same Update sends the login or
        // registration, based on the active tab.
        if (_isLoggingOut && PlatformManager.Instance.LinkedActionComplete)
        {
          _isLoggingOut = false;
          if (_hasExistingAccount)
          {
            _isLoggingIn = true;
            PlatformManager.Instance.Login(_emailLogin, _passwordLogin);
          }
          else
          {
            _isLoggingIn = true;
            PlatformManager.Instance.RegisterUser(_nameRegister, _emailRegister, _passwordRegister);
          }
        }
        else if (_isLoggingIn && PlatformManager.Instance.IsLoggedIn)
        {
          _isLoggingIn = false;
          if (_hasExistingAccount)
          {
            LoginButton.SetActive(true);
            OpenRegisterButton.SetActive(true);
          }
          else
          {
            RegisterButton.SetActive(true);
            OpenLoginButton.SetActive(true);
          }
          if (PlatformManager.Instance.HasActiveGame)
          {
            FieldGuideManager.ResumeMultiAlert();
          }
          else
          {
            FieldGuideManager.SetPlayerAvatar(PlatformManager.Instance.ProfilePicture, PlatformManager.Instance.ProfileColor);
            FieldGuideManager.SetSpeciesAvatar(PlatformManager.Instance.SelectedAvatar, PlatformManager.Instance.SelectedAvatarColor);
            FieldGuideManager.SetName(PlatformManager.Instance.PlayerAlias);
            FieldGuideManager.SetEmail(PlatformManager.Instance.Email);
            FieldGuideManager.SetRanking(PlatformManager.Instance.StatRanking);
            FieldGuideManager.SetGameCount(PlatformManager.Instance.StatGamesTotal);
            FieldGuideManager.ChangeMenu(PageData, FieldGuideManager.MainMenu.PageData, true);
          }
        }
        else if (_isLoggingIn || _isLoggingOut)
        {
          if (PlatformManager.Instance.HasError)
          {
            _isLoggingIn = false;
            _isLoggingOut = false;
            if (_hasExistingAccount)
            {
              LoginButton.SetActive(true);
              OpenRegisterButton.SetActive(true);
              DisplayError(PlatformManager.Instance.ErrorMessage, 5f, LoginErrorText);
            }
            else
            {
              RegisterButton.SetActive(true);
              OpenLoginButton.SetActive(true);
              DisplayError(PlatformManager.Instance.ErrorMessage, 5f, RegisterErrorText);
            }
          }
        }
      }

      #region Validation

      /// <summary>
      /// Backing strings for the typed fields, read by the submit handlers and by Update's
      /// follow-up call. Null or empty values fail validation.
      /// </summary>
      public string EmailLogin
      {
        get
        {
          return _emailLogin;
        }
        set
        {
          _emailLogin = value;
        }
      }

      public string PasswordLogin
      {
        get
        {
          return _passwordLogin;
        }
        set
        {
          _passwordLogin = value;
        }
      }

      public string NameRegister
      {
        get
        {
          return _nameRegister;
        }
        set
        {
          _nameRegister = value;
        }
      }

      public string EmailRegister
      {
        get
        {
          return _emailRegister;
        }
        set
        {
          _emailRegister = value;
        }
      }

      public string PasswordRegister
      {
        get
        {
          return _passwordRegister;
        }
        set
        {
          _passwordRegister = value;
        }
      }

      /// <summary>
      /// Shows the message at full alpha and starts the countdown. A new error replaces the running
      /// timer.
      /// </summary>
      void DisplayError(string errorMsg, float displayTime, TextMeshProUGUI errorText)
      {
        errorText.text = errorMsg;
        errorText.color = new Color(errorText.color.r, errorText.color.g, errorText.color.b, 1);
        _errorTimer = displayTime;
        _displayError = true;
      }

      /// <summary>
      /// Sets alpha to zero only on the error text that matches the active tab.
      /// </summary>
      void HideError()
      {
        _displayError = false;
        if (_hasExistingAccount)
        {
          LoginErrorText.color = new Color(LoginErrorText.color.r, LoginErrorText.color.g, LoginErrorText.color.b, 0);
        }
        else
        {
          RegisterErrorText.color = new Color(RegisterErrorText.color.r, RegisterErrorText.color.g, RegisterErrorText.color.b, 0);
        }
      }
      #endregion

      #region Registration

      /// <summary>
      /// Tab selectors: they set the mode flag that the submit and Update branches use, and show
      /// the matching panels.
      /// </summary>
      public void OnSelectLogin()
      {
        _hasExistingAccount = true;
        RegisterLeftTab.gameObject.SetActive(false);
        RegisterRightTab.gameObject.SetActive(false);
        LoginTab.gameObject.SetActive(true);
      }

      public void OnSelectRegistration()
      {
        _hasExistingAccount = false;
        RegisterLeftTab.gameObject.SetActive(true);
        RegisterRightTab.gameObject.SetActive(true);
        LoginTab.gameObject.SetActive(false);
      }

      /// <summary>
      /// The flag holds the current state. A visible password switches back to the masked content
      /// type, a hidden one to standard text, and ForceLabelUpdate redraws the field with the new
      /// type.
      /// </summary>
      public void OnRegisterPasswordVisible()
      {
        if (_showRegisterPassword)
        {
          RegisterPasswordButton.sprite = PasswordHidden;
          RegisterPasswordField.contentType = TMP_InputField.ContentType.Password;
          RegisterPasswordField.ForceLabelUpdate();
        }
        else
        {
          RegisterPasswordButton.sprite = PasswordVisible;
          RegisterPasswordField.contentType = TMP_InputField.ContentType.Standard;
          RegisterPasswordField.ForceLabelUpdate();
        }
        _showRegisterPassword = !_showRegisterPassword;
      }

      public void OnLoginPasswordVisible()
      {
        if (_showLoginPassword)
        {
          LoginPasswordButton.sprite = PasswordHidden;
          LoginPasswordField.contentType = TMP_InputField.ContentType.Password;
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

      public void OnForgotPassword()
      {
        FieldGuideManager.PasswordResetAlert();
      }

      /// <summary>
      /// Fields are checked in order and only the first empty one is reported. A valid submit hides
      /// the login and register-tab buttons until Update restores them on success or error.
      /// </summary>
      public void OnAccountLogin()
      {
        if (string.IsNullOrEmpty(_emailLogin))
        {
          DisplayError(LocalizationManager.GetTermTranslation(ERROR_EMAIL, true, 0, true, false, null, null), 5f, LoginErrorText);
        }
        else if (string.IsNullOrEmpty(_passwordLogin))
        {
          DisplayError(LocalizationManager.GetTermTranslation(ERROR_PASSWORD, true, 0, true, false, null, null), 5f, LoginErrorText);
        }
        else
        {
          // With a session already active, the request only logs out; Update sends the login after
          // LinkedActionComplete.
          if (PlatformManager.Instance.IsLoggedIn)
          {
            _isLoggingOut = true;
            PlatformManager.Instance.Logout();
          }
          else
          {
            _isLoggingIn = true;
            PlatformManager.Instance.Login(_emailLogin, _passwordLogin);
          }
          LoginButton.SetActive(false);
          OpenRegisterButton.SetActive(false);
        }
      }

      /// <summary>
      /// Same flow as login, with three checks in the order name, email, password, and RegisterUser
      /// as the final call.
      /// </summary>
      public void OnAccountRegistration()
      {
        if (string.IsNullOrEmpty(_nameRegister))
        {
          DisplayError(LocalizationManager.GetTermTranslation(ERROR_DISPLAY_NAME, true, 0, true, false, null, null), 5f, RegisterErrorText);
        }
        else if (string.IsNullOrEmpty(_emailRegister))
        {
          DisplayError(LocalizationManager.GetTermTranslation(ERROR_EMAIL, true, 0, true, false, null, null), 5f, RegisterErrorText);
        }
        else if (string.IsNullOrEmpty(_passwordRegister))
        {
          DisplayError(LocalizationManager.GetTermTranslation(ERROR_PASSWORD, true, 0, true, false, null, null), 5f, RegisterErrorText);
        }
        else
        {
          if (PlatformManager.Instance.IsLoggedIn)
          {
            _isLoggingOut = true;
            PlatformManager.Instance.Logout();
          }
          else
          {
            _isLoggingIn = true;
            PlatformManager.Instance.RegisterUser(_nameRegister, _emailRegister, _passwordRegister);
          }
          RegisterButton.SetActive(false);
          OpenLoginButton.SetActive(false);
        }
      }
      #endregion
    }
  }
}
