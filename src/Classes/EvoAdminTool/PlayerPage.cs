/*
 * Looks up one PlayFab account by display name, email or PlayFab ID, chosen by the dropdown's
 * index, and writes the returned account info to the log as JSON. Returning to the main page hides
 * this page and enables MainPage. InitializePage must be called before EnablePage or DisablePage.
 */
using UnityEngine;
using UnityEngine.UI;
using PlayFab;
using PlayFab.ClientModels;
using Newtonsoft.Json;

public class EvoAdminPlayerPage : MonoBehaviour 
{
	public EvoAdminMainPage MainPage;

	public InputField SearchTerm;
	public Dropdown SearchByDropdown;

	private GameObject _gameObject;

    private int _backerCount;
    private int _successCount;

    private string _currentLine;
    private string[] _currentValues;

    /// <summary>
    /// These match dropdown option positions. Any other index leaves every search field unset, but
    /// the request is still sent.
    /// </summary>
    private const int SEARCH_BY_DISPLAY_NAME = 0;
	private const int SEARCH_BY_EMAIL = 1;
    private const int SEARCH_BY_PLAYFAB_ID = 2;

    public void InitializePage()
	{
        _gameObject = gameObject;
    }

	public void EnablePage()
	{
		_gameObject.SetActive (true);
    }

	public void DisablePage()
	{
		_gameObject.SetActive (false);
	}

	public void OnMainPageClick()
	{
		DisablePage ();
		MainPage.EnablePage ();
	}

	public void OnPlayerSearchClick()
	{
		GetAccountInfoRequest request = new GetAccountInfoRequest ();
		switch (SearchByDropdown.value)
		{
			case SEARCH_BY_DISPLAY_NAME:
				request.TitleDisplayName = SearchTerm.text;
				break;
			case SEARCH_BY_EMAIL:
				request.Email = SearchTerm.text;
				break;
			case SEARCH_BY_PLAYFAB_ID:
				request.PlayFabId = SearchTerm.text;
				break;
		}
		PlayFabClientAPI.GetAccountInfo (request, OnPlayerSearchResult, OnPlayFabError);
	}

	/// <summary>
	/// The result is only logged; nothing on the page changes.
	/// </summary>
	private void OnPlayerSearchResult(GetAccountInfoResult result)
	{
		Debug.Log (JsonConvert.SerializeObject (result.AccountInfo));
	}

	public void OnPlayFabError(PlayFabError error)
	{
		Debug.LogWarning (error.Error);
		Debug.LogWarning (error.ErrorMessage);
	}
}
