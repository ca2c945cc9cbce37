// The admin tool's scene: EvoAdminMainPage, EvoAdminPlayerPage (the account search) and EvoAdminGamePage (the started
// games and the picked one's state), whose buttons switch pages.
using System.Collections.Generic;
using UIWidgets;
using UnityEngine;
using UnityEngine.UI;

namespace Evolution.Host
{
    public static partial class ToolScenes
    {
        /// <summary>
        /// Creates the three pages under one canvas, links them to each other, builds their
        /// contents, adds the navigation buttons and then activates only the main page. The links
        /// are set before the buttons because the click handlers given to Button are bound to these
        /// page instances.
        /// </summary>
        internal static void BuildAdmin()
        {
            Camera();
            Transform canvas = Canvas("EvoAdmin");
            EvoAdminMainPage main = Page<EvoAdminMainPage>("MainPage", canvas);
            EvoAdminPlayerPage players = Page<EvoAdminPlayerPage>("PlayerPage", canvas);
            EvoAdminGamePage games = Page<EvoAdminGamePage>("GamePage", canvas);
            main.PlayerPage = players;
            main.GamePage = games;
            players.MainPage = main;
            games.MainPage = main;
            // SelectedGame must exist before BuildGames, which parents every seat's texts under
            // its transform; calling BuildGames first would dereference a null SelectedGame.
            games.SelectedGame = Ui<RectTransform>("SelectedGame", games.transform).gameObject;
            BuildSearch(players);
            BuildGames(games);

            Button("PlayersButton", main.transform, "Players", main.OnPlayerPageClick);
            Button("GamesButton", main.transform, "Games", main.OnGamePageClick);
            Button("SearchButton", players.transform, "Search", players.OnPlayerSearchClick);
            // Both MainPageButton objects share a name but sit under different pages, so each one
            // calls its own page's OnMainPageClick.
            Button("MainPageButton", players.transform, "Main Page", players.OnMainPageClick);
            Button("MainPageButton", games.transform, "Main Page", games.OnMainPageClick);
            // The player and game pages stay inactive, as Page created them, until a button
            // switches to them.
            main.gameObject.SetActive(true);
        }

        // The search field and what it searches by (the page's SEARCH_BY_* order)
        private static void BuildSearch(EvoAdminPlayerPage players)
        {
            players.SearchTerm = Ui<InputField>("SearchTerm", players.transform);
            players.SearchByDropdown = Ui<Dropdown>("SearchByDropdown", players.transform);
            players.SearchByDropdown.captionText = Ui<Text>("Label", players.SearchByDropdown.transform);
            foreach (string option in new[] { "Display name", "Email", "PlayFab id" })
                players.SearchByDropdown.options.Add(new Dropdown.OptionData { text = option });
            // The options are added after the caption label is set, so this refresh is what makes
            // the caption show the option at the dropdown's value: index 0, "Display name", at
            // first.
            players.SearchByDropdown.RefreshShownValue();
        }

        // The games' list (one Game<N> a game), the updating text, and the picked game's texts: four players' seats,
        // each with its food card, name, score, cards and five species (data and three traits)
        private static void BuildGames(EvoAdminGamePage games)
        {
            games.UpdatingText = Ui<Text>("UpdatingText", games.transform);
            games.Games = Ui<ListView>("Games", games.transform);
            // The Game text becomes the list's item template: it gets the string component that
            // writes into it and is then hidden, so only the copies the list makes are seen.
            Text item = Ui<Text>("Game", games.Games.transform);
            games.Games.DefaultItem = item.gameObject.AddComponent<ListViewStringComponent>();
            games.Games.DefaultItem.Text = item;
            item.gameObject.SetActive(false);
            games.Games.OnSelectString.AddListener(games.OnGameSelected);

            Transform selected = games.SelectedGame.transform;
            // The per-player fields are gathered into arrays so the loop can reach them by index:
            // species[p] and data[p] belong to seat p+1, and traits[p][t] to that seat's trait
            // t+1, e.g. traits[1][2] is Player2Trait3Data.
            List<GameObject>[] species = { games.Player1Species, games.Player2Species, games.Player3Species, games.Player4Species };
            List<Text>[] data = { games.Player1SpeciesData, games.Player2SpeciesData, games.Player3SpeciesData, games.Player4SpeciesData };
            List<Text>[][] traits =
            {
                new[] { games.Player1Trait1Data, games.Player1Trait2Data, games.Player1Trait3Data },
                new[] { games.Player2Trait1Data, games.Player2Trait2Data, games.Player2Trait3Data },
                new[] { games.Player3Trait1Data, games.Player3Trait2Data, games.Player3Trait3Data },
                new[] { games.Player4Trait1Data, games.Player4Trait2Data, games.Player4Trait3Data }
            };
            // The arrays hold four seats and three trait lists each, so the loops need MAX_PLAYERS
            // to be at most 4 and MAX_TRAITS at most 3; within a seat, index s of the species,
            // data and trait lists all refer to the badge Species{s+1}.
            for (int p = 0; p < Core.API.APIConstants.MAX_PLAYERS; p++)
            {
                Transform player = Ui<RectTransform>("Player" + (p + 1), selected);
                games.PlayerNames.Add(Ui<Text>("Name", player));
                games.PlayerScores.Add(Ui<Text>("Score", player));
                games.PlayerCards.Add(Ui<Text>("Cards", player));
                games.FoodCards.Add(Ui<Text>("FoodCard", player));
                for (int s = 0; s < Core.API.APIConstants.MAX_SPECIES_ON_PLAYER; s++)
                {
                    Transform badge = Ui<RectTransform>("Species" + (s + 1), player);
                    species[p].Add(badge.gameObject);
                    data[p].Add(Ui<Text>("Data", badge));
                    for (int t = 0; t < Core.API.APIConstants.MAX_TRAITS; t++) traits[p][t].Add(Ui<Text>("Trait" + (t + 1), badge));
                }
            }
            games.CardDeck = Ui<Text>("CardDeck", selected);
            games.DealtCards = Ui<Text>("DealtCards", selected);
            games.CurrentPhase = Ui<Text>("CurrentPhase", selected);
            games.StartingPlayer = Ui<Text>("StartingPlayer", selected);
            games.WateringHole = Ui<Text>("WateringHole", selected);
        }

        /// <summary>
        /// The object is made inactive before its component is added, so the component's Awake and
        /// OnEnable wait until it is activated, after BuildAdmin has set its references; SetParent
        /// with false keeps its local layout values.
        /// </summary>
        private static T Page<T>(string name, Transform parent) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.SetActive(false);
            go.transform.SetParent(parent, false);
            return go.AddComponent<T>();
        }
    }
}
