/*
 * Polls PlayFab title data every five seconds for a JSON object of saved games, adds newly seen
 * game keys to the Games list view, and shows the full state of one selected game. Update limits
 * requests with _updating and _lastUpdate, and OnGamesReceived appends any new keys. When a game
 * is selected, OnGamesReceived also calls OnGameSelected again, so the detail panel is re-fetched
 * on every poll. OnSelectedGameReceived parses that game's entry as a RestartState and fills up to
 * four players' sets of text lists. InitializePage must run before EnablePage or DisablePage,
 * because both use the cached _gameObject.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UIWidgets;
using PlayFab;
using PlayFab.ClientModels;
using Newtonsoft.Json;

public class EvoAdminGamePage : MonoBehaviour 
{
	public EvoAdminMainPage MainPage;

	public ListView Games;
    public GameObject SelectedGame;

	/// <summary>
	/// PlayerNames.Count drives the per-player loop, so PlayerScores, PlayerCards and FoodCards
	/// each need at least that many entries. PlayerNames can have at most four, because only four
	/// sets of species lists exist.
	/// </summary>
	public List<Text> FoodCards = new List<Text>();

	public List<Text> PlayerNames = new List<Text>();

	public List<Text> PlayerScores = new List<Text>();

    public List<Text> PlayerCards = new List<Text>();

    /// <summary>
    /// Row j of a PlayerNSpecies list is shown only when that player has a j-th species. The
    /// matching SpeciesData and Trait lists are read with the same j, so each needs at least as
    /// many entries as its species list.
    /// </summary>
    public List<GameObject> Player1Species = new List<GameObject>();
	public List<Text> Player1SpeciesData = new List<Text>();
	public List<Text> Player1Trait1Data = new List<Text>();
	public List<Text> Player1Trait2Data = new List<Text>();
	public List<Text> Player1Trait3Data = new List<Text>();

	public List<GameObject> Player2Species = new List<GameObject>();
	public List<Text> Player2SpeciesData = new List<Text>();
	public List<Text> Player2Trait1Data = new List<Text>();
	public List<Text> Player2Trait2Data = new List<Text>();
	public List<Text> Player2Trait3Data = new List<Text>();

	public List<GameObject> Player3Species = new List<GameObject>();
	public List<Text> Player3SpeciesData = new List<Text>();
	public List<Text> Player3Trait1Data = new List<Text>();
	public List<Text> Player3Trait2Data = new List<Text>();
	public List<Text> Player3Trait3Data = new List<Text>();

	public List<GameObject> Player4Species = new List<GameObject>();
	public List<Text> Player4SpeciesData = new List<Text>();
	public List<Text> Player4Trait1Data = new List<Text>();
	public List<Text> Player4Trait2Data = new List<Text>();
	public List<Text> Player4Trait3Data = new List<Text>();

	public Text UpdatingText;
	public Text CardDeck;
	public Text DealtCards;
	public Text CurrentPhase;
	public Text StartingPlayer;
	public Text WateringHole;

    /// <summary>
    /// Set by InitializePage and null until then.
    /// </summary>
    private GameObject _gameObject;

    /// <summary>
    /// Key of the game whose details are shown, or null for none. DisablePage clears it, so later
    /// polls stop refreshing the detail panel.
    /// </summary>
    private string _selectedGame;
    /// <summary>
    /// Keys in the order they were added to Games. Keys are never removed, so a game that
    /// disappears from title data stays listed.
    /// </summary>
    private List<string> _oldGames = new List<string>();
    /// <summary>
    /// Title data key whose value is a JSON object mapping each game key to its saved state.
    /// </summary>
    private const string GAMES = "EvoAdminGames";
	private float _lastUpdate;
	private const float UPDATE_INTERVAL = 5.0f;
	/// <summary>
	/// True while a poll request is outstanding, so Update sends no second one. Both the result and
	/// error callbacks reset it.
	/// </summary>
	private bool _updating;

	private int[] CARNIVORE_LIST = new int[]{0, 0, 1, 1, 2, 2, 2, 3, 3, 3, 4, 4, 4, 5, 5, 6, 6}; 

	private int[] ATTACK_LIST = new int[]{-3, -2, -1, 0, 1, 2, 3};

	private int[] DEFENSE_LIST = new int[]{1, 2, 3, 3, 4, 4, 5}; 

	private int[] INTAKE_LIST = new int[]{2, 3, 4, 5, 6, 6, 7}; 

	private int[] COOPERATION_LIST = new int[]{0, 3, 3, 4, 4, 5, 5}; 

	private int[] HERDING_LIST = new int[]{2, 3, 4, 5, 6, 7, 8}; 

	private int[] FAT_TISSUE_LIST = new int[]{-1, 0, 3, 4, 4, 5, 5}; 

	private int[] INTELLIGENCE_LIST = new int[]{-2, -1, 0, 4, 5, 6, 7};

	private int[] LONG_NECK_LIST = new int[]{3, 4, 5, 6, 7, 8, 9} ;

	public void InitializePage()
	{
        _gameObject = gameObject;
    }

	public void EnablePage()
	{
		_gameObject.SetActive (true);
		SelectedGame.SetActive (false);
    }

	public void DisablePage()
	{
		_gameObject.SetActive (false);
        _selectedGame = null;
    }
	
	// Update is called once per frame
	void Update ()
	{
		// _lastUpdate starts at 0, so the first poll happens once Time.time reaches 5. After a
		// poll sent at 12s, the next one waits until 17s.
		if (_updating || Time.time - _lastUpdate < UPDATE_INTERVAL)
			return;

		_updating = true;
		// The timestamp is taken when the request is sent, so the interval counts from the request
		// rather than from the reply.
		_lastUpdate = Time.time;
		UpdatingText.text = "Updating...";
		GetTitleDataRequest request = new GetTitleDataRequest ();
		request.Keys = new List<string> () { GAMES };
		PlayFabClientAPI.GetTitleData (request, OnGamesReceived, OnUpdateError);
	}

	private void OnGamesReceived(GetTitleDataResult result)
	{
		_updating = false;
		UpdatingText.text = "";
		// Only the keys are used here. The selected game's value is parsed separately in
		// OnSelectedGameReceived.
		foreach (string game in JsonConvert.DeserializeObject<Dictionary<string, object>> (result.Data[GAMES]).Keys)
		{
			if (!_oldGames.Contains (game))
			{
				_oldGames.Add (game);
				Games.Add (game);
			}
		}
		// The index argument is not used by OnGameSelected. The call just re-fetches the selected
		// game so its details stay current.
		if (_selectedGame != null)
			OnGameSelected (_oldGames.IndexOf (_selectedGame), _selectedGame);
	}

	private void OnUpdateError(PlayFabError error)
	{
		_updating = false;
		UpdatingText.text = "";
		OnPlayFabError (error);
	}

	public void OnMainPageClick()
	{
		DisablePage ();
		MainPage.EnablePage ();
	}

	public void OnGameSelected(int selectedIndex, string selectedString)
	{
		// The key is stored before the request so that the reply handler and later polls know
		// which game to show.
		_selectedGame = selectedString;
		GetTitleDataRequest request = new GetTitleDataRequest ();
		request.Keys = new List<string> () { GAMES };
		PlayFabClientAPI.GetTitleData (request, OnSelectedGameReceived, OnPlayFabError);
	}

	private void OnSelectedGameReceived(GetTitleDataResult result)
	{
		Dictionary<string, object> games = JsonConvert.DeserializeObject<Dictionary<string, object>> (result.Data[GAMES]);
		// The game's value is turned back into text with ToString and parsed by Unity's
		// JsonUtility into a RestartState.
		Core.API.RestartState state = JsonUtility.FromJson<Core.API.RestartState> (games[_selectedGame].ToString ());
		SelectedGame.SetActive (true);

		List<GameObject>[] species = { Player1Species, Player2Species, Player3Species, Player4Species };
		List<Text>[] speciesData = { Player1SpeciesData, Player2SpeciesData, Player3SpeciesData, Player4SpeciesData };
		List<Text>[] trait1Data = { Player1Trait1Data, Player2Trait1Data, Player3Trait1Data, Player4Trait1Data };
		List<Text>[] trait2Data = { Player1Trait2Data, Player2Trait2Data, Player3Trait2Data, Player4Trait2Data };
		List<Text>[] trait3Data = { Player1Trait3Data, Player2Trait3Data, Player3Trait3Data, Player4Trait3Data };
		int dealtCards = 0;
		for (int i = 0; i < PlayerNames.Count; i++)
		{
			// Slots past the saved player count get a fresh PlayerState and a blank score.
			Core.API.PlayerState player = i < state.Players.Count ? state.Players[i] : new Core.API.PlayerState ();
			// AI players are labelled by difficulty and personality, others by their name.
			PlayerNames[i].text = player.Type == "AI" ? player.Difficulty + " " + player.Personality : player.Name;
			PlayerScores[i].text = i < state.Players.Count ? player.Food.ToString () : "";
			PlayerCards[i].text = string.Join (", ", player.Hand.ConvertAll (card => card.Name));
			// Slot i shows the i-th watering hole card, or nothing if there are fewer cards. It
			// shares only the index with player i.
			FoodCards[i].text = i < state.WateringHole.Cards.Count ? state.WateringHole.Cards[i].Name + " " + state.WateringHole.Cards[i].FoodValue : "";
			dealtCards += player.Hand.Count;

			for (int j = 0; j < species[i].Count; j++)
			{
				// Example: a player with 2 species and 5 rows gets rows 0 and 1 shown and filled,
				// while rows 2 to 4 are hidden and keep their old text.
				species[i][j].SetActive (j < player.Species.Count);
				if (j < player.Species.Count)
				{
					Core.API.SpeciesState s = player.Species[j];
					speciesData[i][j].text = "Population " + s.Population + ", body size " + s.BodySize + ", food " + s.Food;
					// At most the first three traits are shown; further ones are ignored.
					trait1Data[i][j].text = s.Traits.Count > 0 ? s.Traits[0].Name : "";
					trait2Data[i][j].text = s.Traits.Count > 1 ? s.Traits[1].Name : "";
					trait3Data[i][j].text = s.Traits.Count > 2 ? s.Traits[2].Name : "";
				}
			}
		}

		CardDeck.text = state.DeckName + ": " + string.Join (", ", state.ShuffleOrder);
		DealtCards.text = dealtCards.ToString ();
		// The phase is stored as an int and cast to the Phase enum for display.
		CurrentPhase.text = (Core.API.Phase)state.Phase + ", round " + state.Round;
		// Reads the label already written by the loop, so this must come after it. StartingPlayer
		// must be below PlayerNames.Count.
		StartingPlayer.text = PlayerNames[state.StartingPlayer].text;
		WateringHole.text = state.WateringHole.FoodValue.ToString ();
	}

	public void OnPlayFabError(PlayFabError error)
	{
		Debug.LogWarning (error.Error);
		Debug.LogWarning (error.ErrorMessage);
		Debug.LogWarning (error.GenerateErrorReport ());
	}
}
