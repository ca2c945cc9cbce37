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

	public List<Text> FoodCards = new List<Text>();

	public List<Text> PlayerNames = new List<Text>();

	public List<Text> PlayerScores = new List<Text>();

    public List<Text> PlayerCards = new List<Text>();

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

    private GameObject _gameObject;

    private string _selectedGame;
    private List<string> _oldGames = new List<string>();
    private const string GAMES = "EvoAdminGames";
	private float _lastUpdate;
	private const float UPDATE_INTERVAL = 5.0f;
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
	}

	public void OnMainPageClick()
	{
		DisablePage ();
		MainPage.EnablePage ();
	}

	public void OnGameSelected(int selectedIndex, string selectedString)
	{
	}

	public void OnPlayFabError(PlayFabError error)
	{
		Debug.LogWarning (error.Error);
		Debug.LogWarning (error.ErrorMessage);
		Debug.LogWarning (error.GenerateErrorReport ());
	}
}
