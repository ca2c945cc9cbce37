// The admin tool's scene: EvoAdminMainPage, EvoAdminPlayerPage and EvoAdminGamePage, whose buttons switch pages.
using UnityEngine;

namespace Evolution.Host
{
    public static partial class ToolScenes
    {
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
            games.SelectedGame = Ui<RectTransform>("SelectedGame", games.transform).gameObject;

            Button("PlayersButton", main.transform, "Players", main.OnPlayerPageClick);
            Button("GamesButton", main.transform, "Games", main.OnGamePageClick);
            Button("SearchButton", players.transform, "Search", players.OnPlayerSearchClick);
            Button("MainPageButton", players.transform, "Main Page", players.OnMainPageClick);
            Button("MainPageButton", games.transform, "Main Page", games.OnMainPageClick);
            main.gameObject.SetActive(true);
        }

        private static T Page<T>(string name, Transform parent) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.SetActive(false);
            go.transform.SetParent(parent, false);
            return go.AddComponent<T>();
        }
    }
}
