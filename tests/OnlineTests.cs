using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Evo;
using Evo.FieldGuide;
using HostProgram = Evolution.Host.Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Evolution.Tests
{
    // Online play between two players: this test process is one host (in process), a second host process the other,
    // both on one shared server folder; the shared folder is only set for the test's length.
    public class OnlineTests
    {
        /// <summary>
        /// Every script ends with a newline, so it can be concatenated directly with the commands
        /// that follow.
        /// </summary>
        private const string ToMatchmaker = "wait 1\nclick ContinueButton\nwait 6\nclick OnlineButton\nwait 1\nclick MatchmakerButton\nclick GotItButton\n";

        private static string NewDirectory(string kind)
        {
            string dir = Path.Combine(Path.GetTempPath(), "evo-" + kind + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        // The other player: the built host program, its commands on standard input, its screen on standard output
        private static Process OtherPlayer(string server, string commands, string data = null, string options = "")
        {
            string host = Path.Combine(AppContext.BaseDirectory, "Host.dll");
            // Options are appended right after "--seed 2" with no separator, so they must start
            // with a space, as " --scene PlaySpace" does. Seed 2 here and seed 1 in this process
            // give the two players different seeds.
            var start = new ProcessStartInfo("dotnet", "\"" + host + "\" --data \"" + (data ?? NewDirectory("online")) + "\" --server \"" + server + "\" --seed 2" + options)
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false
            };
            // The child inherits this process's environment, so a server folder left in this
            // variable here would reach it as well as the --server argument. Removing it leaves
            // the argument as the child's only given folder.
            start.Environment.Remove("EVOLUTION_SERVER_DIR");
            Process process = Process.Start(start);
            // The whole script is written at once and input is then closed, so the child reads end
            // of input right after its last command.
            process.StandardInput.Write(commands);
            process.StandardInput.Close();
            return process;
        }

        private static void Run(string commands)
        {
            // Empty pieces are dropped, so a trailing newline adds no command. The host's replies
            // are discarded.
            foreach (string line in commands.Split('\n').Where(l => l.Length > 0)) HostProgram.Execute(line, TextWriter.Null);
        }

        // Runs on (in steps of half a second, at most the seconds given) until the condition holds
        private static void Until(Func<bool> condition, float seconds)
        {
            // The condition is checked before each half-second step, so at most seconds/0.5 steps
            // run (6 → 12). It does not fail when the condition never holds; the assertions after
            // it do.
            for (float t = 0; t < seconds && !condition(); t += 0.5f) Run("wait 0.5");
        }

        private static GameObject Find(string path) => GameObject.Find(path);

        // Both players start the program on one server and open the matchmaker; the other one's commands run on after it.
        private static Process Match(string server, string otherCommands, string data = null)
        {
            // Shutdown first, so that nothing from an earlier test's host carries into this one.
            EngineLoop.Shutdown();
            HostProgram.Start(new[] { "--data", data ?? NewDirectory("online"), "--seed", "1", "--server", server });
            // The other process starts before this one runs its own script. Both then follow the
            // same menu path, whose waits add up to 8 s (1 + 6 + 1).
            Process other = OtherPlayer(server, ToMatchmaker + otherCommands);
            Run(ToMatchmaker);
            return other;
        }

        private static void Finish(Process other)
        {
            Environment.SetEnvironmentVariable("EVOLUTION_SERVER_DIR", null);
            if (other != null && !other.HasExited) other.Kill();
            EngineLoop.Shutdown();
        }

        [Fact]
        public void QuickMatchPutsBothPlayersInOneRoomAndStartsOneGameInBoth()
        {
            string server = NewDirectory("server");
            Process other = null;
            try
            {
                other = Match(server, "wait 9\ntype Matchmaker/ChatMessage hello-lobby\nwait 17\nscreen\n");
                Run("wait 9");

                // The lobby shows both, counts down, and has the other's chat message
                Assert.True(PlatformManager.Instance.InMatchmaker);
                Assert.Equal(2, PlatformManager.Instance.PlayersInRoom);
                // A start time still ahead of now means the countdown is running.
                Assert.True(PlatformManager.Instance.TimeToStart > Time.time);
                FieldGuideMatchmaker lobby = UnityEngine.Object.FindObjectOfType<FieldGuideMatchmaker>();
                Until(() => lobby.ChatView.DataSource.Any(line => line.Incoming), 6);
                Assert.Contains(lobby.ChatView.DataSource, line => line.Incoming && line.Message == "hello-lobby");
                Run("wait 16");

                Assert.Equal("PlaySpace", SceneManager.GetActiveScene().name);
                Assert.Equal(2, EvoManager.Instance.EvoAPI.Players.Count);
                // ReadToEnd returns only once the child closes its output.
                string screen = other.StandardOutput.ReadToEnd();
                other.WaitForExit();
                Assert.Contains("[scene PlaySpace]", screen);
                // One start state, seen from the other seat
                string you = "p" + (EvoManager.Instance.LocalPlayerIndex == 0 ? 2 : 1);
                Assert.Matches(you + " +\\(you\\)", screen);
                // Both locked players came in on the server's free online games: one used each
                Assert.False(PlatformManager.Instance.PlatformUnlocked);
                // A new account starts with 3 free online games (see the paywall test), so "MP":2
                // appearing exactly twice means each account spent one: 3 → 2.
                Assert.Equal(2, global::System.Text.RegularExpressions.Regex.Matches(File.ReadAllText(Path.Combine(server, "playfab.json")), "\"MP\":2").Count);
            }
            finally
            {
                Finish(other);
            }
        }

        [Fact]
        public void RelayedGameShowsTheOthersFoodCardAndChatAndGivesTheSeatOfAPlayerWhoQuitsToAnAI()
        {
            string server = NewDirectory("server");
            Process other = null;
            try
            {
                other = Match(server, "wait 48\ndrag card1 foodspot\ntype GameMessage hello-game\nwait 6\nscreen\n");
                Until(() => EvoManager.Instance.IsGameInitialized && EvoManager.Instance.EvoAPI.ActivePhase == Core.API.Phase.FOOD_CARD
                    && Evolution.Host.PlaySpaceTable.Resolve("card1") != null, 50);
                Run("wait 2\ndrag card1 foodspot");

                // Both food cards played: the trait play has begun in this process too
                Core.API.EvoApi api = EvoManager.Instance.EvoAPI;
                Until(() => api.ActivePhase == Core.API.Phase.TRAIT_PLAY, 25);
                Run("wait 1");
                Assert.Equal(Core.API.Phase.TRAIT_PLAY, api.ActivePhase);
                Assert.Contains("hello-game", Find("ChatBubbleTop/Background/Message").GetComponent<TMPro.TextMeshProUGUI>().text);
                // The chat button opens the chat window, whose game chat view lists the line, and closes it again
                string chatLine = "PlaySpaceChat/Menu/ChatWindow/Content/GameChatView/Line(Clone)/Incoming(Clone)/Message: \"hello-game\"";
                Assert.DoesNotContain(chatLine, HostProgram.Screen());
                Run("click ChatButton\nwait 1");
                Assert.Contains(chatLine, HostProgram.Screen());
                Run("click ChatButton\nwait 1");
                Assert.DoesNotContain(chatLine, HostProgram.Screen());
                string screen = other.StandardOutput.ReadToEnd();
                other.WaitForExit();
                Assert.Contains("phase TRAIT_PLAY", screen);

                // The other process has quit: its player left the room, and an AI plays its seat
                Run("wait 2");
                Assert.EndsWith(" AI", Find("PlaySpace/WorldSpaceUI/NameplateTop/PlayerName").GetComponent<TMPro.TMP_Text>().text);
            }
            finally
            {
                Finish(other);
            }
        }

        private static string Lines(string screen, string pattern) =>
            string.Join("\n", screen.Split('\n').Where(l => global::System.Text.RegularExpressions.Regex.IsMatch(l, pattern)));

        [Fact]
        public void RelayedTraitPlaysUndoEndTurnAndFeedingShowTheSameRoundInBoth()
        {
            string server = NewDirectory("server");
            Process other = null;
            try
            {
                // The other plays its food card, ends its trait play and feeds as its turns come, and shows its screen in round 2
                string turns = string.Concat(Enumerable.Repeat("wait 2\nclick endturn\nclick p1.s1\nclick p2.s1\n", 18));
                other = Match(server, "wait 48\ndrag card1 foodspot\n" + turns + "screen\n");
                Core.API.EvoApi api = null;
                // api is assigned inside the condition, so it holds the game's API once one
                // exists. It is null until then, which the && guards.
                Until(() => (api = EvoManager.Instance.EvoAPI) != null && EvoManager.Instance.IsGameInitialized && api.ActivePhase == Core.API.Phase.FOOD_CARD
                    && Evolution.Host.PlaySpaceTable.Resolve("card1") != null, 50);
                Run("wait 2\ndrag card1 foodspot");
                Until(() => Evolution.Host.PlaySpaceTable.Resolve("endturn").activeInHierarchy, 25);

                // A trait taken back, a new species, a body size and a trait on the new species, then the end of the turn
                string me = "p" + (EvoManager.Instance.LocalPlayerIndex + 1);
                // The trait is played and undone, so s1 must show no traits afterwards (checked
                // below).
                Run("drag card1 " + me + ".s1.trait1\nwait 2\nclick undo\nwait 2");
                Run("drag card1 " + me + ".right\nwait 2\ndrag card1 " + me + ".s1.size\nwait 2\ndrag card1 " + me + ".s2.trait1\nwait 2\nclick endturn");
                string played = HostProgram.Screen();
                Assert.Contains(me + ".s1: population 1, body size 2, food 0, traits -", played);
                Assert.Matches(me + @"\.s2: population 1, body size 1, food 0, traits \w+", played);
                // At most 60 one-second steps while round 1 lasts. Only on this player's own
                // feeding turn are its two species fed.
                for (int i = 0; i < 60 && api.CurrentRound == 1; i++)
                {
                    Run("wait 1");
                    if (api.ActivePhase == Core.API.Phase.FEEDING && api.ActivePlayer == EvoManager.Instance.LocalPlayerIndex) Run("click " + me + ".s1\nclick " + me + ".s2");
                }
                Until(() => api.ActivePhase == Core.API.Phase.FOOD_CARD, 15);
                string mine = HostProgram.Screen();

                // The other's screen, in the same round: the same species, hands and history lines of round 1
                Until(() => other.HasExited, 60);
                string screen = other.StandardOutput.ReadToEnd();
                // Only the last screen dump is kept. If the other process never printed one,
                // LastIndexOf gives -1 and Substring throws, which fails the test.
                screen = screen.Substring(screen.LastIndexOf("scene: PlaySpace", StringComparison.Ordinal));
                Assert.Contains("game: round 2, phase FOOD_CARD", screen);
                // Matches species lines indented four spaces and round-1 history lines. Both
                // screens must list them alike.
                string table = @"^    p\d\.s\d: |^  history: round 1 ";
                Assert.Equal(Lines(mine, table), Lines(screen, table));
                Assert.Matches("round 1 trait play: .*\\w", Lines(screen, table));
                // Only the text from ", cards" on is compared. The part before it names the seat,
                // which each process marks differently for its own player (see the "(you)" check
                // in the quick match test).
                Assert.Equal(Lines(mine, @"^  p\d ").Split('\n').Select(l => l.Substring(l.IndexOf(", cards", StringComparison.Ordinal))),
                    Lines(screen, @"^  p\d ").Split('\n').Select(l => l.Substring(l.IndexOf(", cards", StringComparison.Ordinal))));
            }
            finally
            {
                Finish(other);
            }
        }

        [Fact]
        public void AGameAtItsEndIsNoLongerThePlayersGameToResumeAtTheNextStart()
        {
            string server = NewDirectory("server"), data = NewDirectory("online");
            Process other = null;
            try
            {
                // The other player quits once the game has begun (an AI plays its seat); the game ends here (HaltGame, as a sequence
                // stops one: the phase turns to GAME_END), and the client, ready at GAME_END, says so through the room's event
                other = Match(server, "wait 50\nquit\n", data);
                Until(() => other.HasExited, 60);
                Until(() => EvoManager.Instance.IsGameInitialized && EvoManager.Instance.EvoAPI.ActivePhase == Core.API.Phase.FOOD_CARD, 20);
                string store = Path.Combine(server, "playfab.json");
                // One "matchmade" entry per player while the game runs; after the end here only
                // the other's remains.
                Assert.Equal(2, global::System.Text.RegularExpressions.Regex.Matches(File.ReadAllText(store), "\"matchmade\"").Count);
                EvoManager.Instance.EvoAPI.HaltGame();
                Run("wait 1");
                Assert.Equal(Core.API.Phase.GAME_END, EvoManager.Instance.EvoAPI.ActivePhase);
                // This player's game is over on the server too; the other's, who quit mid-game, is still its to resume
                Assert.Single(global::System.Text.RegularExpressions.Regex.Matches(File.ReadAllText(store), "\"matchmade\""));

                // The player quits at the final scores and starts again: no online game is offered to resume
                EngineLoop.Shutdown();
                HostProgram.Start(new[] { "--data", data, "--seed", "1", "--server", server });
                Run("wait 1\nclick ContinueButton\nwait 6");
                Assert.False(PlatformManager.Instance.HasActiveGame);
                Assert.False(Find("YesNoAlert")?.activeSelf ?? false);
            }
            finally
            {
                Finish(other);
            }
        }

        [Fact]
        public void APlayerWhoJoinsTheLobbyLaterGetsItsEarlierChatInTheLobbyAndInTheGame()
        {
            string server = NewDirectory("server");
            Process other = null;
            try
            {
                // The other player waits alone in the matchmaker's room and chats; this one joins after the message is on the server
                EngineLoop.Shutdown();
                other = OtherPlayer(server, ToMatchmaker + "wait 20\ntype Matchmaker/ChatMessage before-you-came\nwait 60\n");
                string chat = Path.Combine(server, "chat.json");
                // Polls up to 120 × 250 ms = 30 s for the message to reach the server's chat file
                // before this player starts. The loop does not fail on timeout; the lobby
                // assertion below does.
                for (int i = 0; i < 120 && !(File.Exists(chat) && File.ReadAllText(chat).Contains("before-you-came")); i++) global::System.Threading.Thread.Sleep(250);
                HostProgram.Start(new[] { "--data", NewDirectory("online"), "--seed", "1", "--server", server });
                Run(ToMatchmaker);
                FieldGuideMatchmaker lobby = UnityEngine.Object.FindObjectOfType<FieldGuideMatchmaker>();
                Until(() => lobby.ChatView.DataSource.Any(line => line.Incoming), 10);
                Assert.Contains(lobby.ChatView.DataSource, line => line.Incoming && line.Message == "before-you-came");

                // The game's chat view reloads the room's channel
                Until(() => SceneManager.GetActiveScene().name == "PlaySpace" && EvoManager.Instance.IsGameInitialized, 30);
                Run("wait 1");
                var game = UnityEngine.Object.FindObjectOfType<PlaySpaceChat>().GameChatView;
                // Single: the message loaded in the lobby must not appear a second time when the
                // game's view reloads the channel.
                Assert.Single(game.DataSource, line => line.Incoming && line.Message == "before-you-came");
            }
            finally
            {
                Finish(other);
            }
        }

        [Fact]
        public void PlayVsAIFromTheMatchmakerStartsAGameAgainstThreeAIs()
        {
            EngineLoop.Shutdown();
            HostProgram.Start(new[] { "--data", NewDirectory("online"), "--seed", "1" });
            // From the matchmaker: the AI game button, then Continue.
            Run(ToMatchmaker + "wait 1\nclick AIGameButton\nwait 1\nclick ContinueButton\nwait 5");

            Assert.Equal("PlaySpace", SceneManager.GetActiveScene().name);
            Assert.Equal(4, EvoManager.Instance.EvoAPI.Players.Count);
            Assert.Equal(3, EvoManager.Instance.EvoAPI.Players.Count(p => p.PlayerType == Core.API.PlayerType.AI));
        }

        [Fact]
        public void BackgroundMatchmakerReloadsTheSinglePlayerGameIntoTheOnlineGameOnAMatch()
        {
            string server = NewDirectory("server");
            Process other = null;
            try
            {
                EngineLoop.Shutdown();
                HostProgram.Start(new[] { "--data", NewDirectory("online"), "--seed", "1", "--server", server });
                Run(ToMatchmaker + "wait 1\nclick AIGameButton\nwait 1\nclick ContinueButton\nwait 5");
                Assert.Equal(4, EvoManager.Instance.EvoAPI.Players.Count);
                // The background matchmaker stays on during the single-player game.
                Assert.True(PlatformManager.Instance.BGMatchmakerEnabled && PlatformManager.Instance.InMatchmaker);

                other = OtherPlayer(server, ToMatchmaker + "wait 40\n");
                // Two players, not the four of the AI game, shows the online game has replaced it.
                Until(() => EvoManager.Instance.IsGameInitialized && EvoManager.Instance.EvoAPI.Players.Count == 2, 50);
                Assert.Equal("PlaySpace", SceneManager.GetActiveScene().name);
                Assert.True(EvoManager.Instance.EvoAPI.IsMultiplayer());
                Assert.False(PlatformManager.Instance.BGMatchmakerEnabled);
            }
            finally
            {
                Finish(other);
            }
        }

        [Fact]
        public void WithNoFreeOnlineGamesLeftTheMatchmakerShowsThePaywall()
        {
            string server = NewDirectory("server"), data = NewDirectory("online");
            try
            {
                EngineLoop.Shutdown();
                HostProgram.Start(new[] { "--data", data, "--seed", "1", "--server", server });
                Run("wait 1\nclick ContinueButton\nwait 6");
                // A fresh account starts with 3 free online games.
                Assert.Equal(3, PlatformManager.Instance.StatMPCurrency);

                // The server's free games of this account are used up (three matchmade games elsewhere); the next start reads it
                string store = Path.Combine(server, "playfab.json");
                // If the store does not hold "MP":3, Replace changes nothing and the assertion on
                // 0 fails.
                File.WriteAllText(store, File.ReadAllText(store).Replace("\"MP\":3", "\"MP\":0"));
                EngineLoop.Shutdown();
                HostProgram.Start(new[] { "--data", data, "--seed", "1", "--server", server });
                Run("wait 1\nclick ContinueButton\nwait 6\nclick OnlineButton\nwait 1\nclick MatchmakerButton\nwait 1");

                Assert.Equal(0, PlatformManager.Instance.StatMPCurrency);
                Assert.False(PlatformManager.Instance.InMatchmaker);
                Assert.NotNull(Find("Paywall(Clone)"));
            }
            finally
            {
                Finish(null);
            }
        }

        // The invited friend (an account named Bruno made by a first run) starts again after the host's Play Now: its login heartbeat
        // brings the invitation to the menu, or, started in the play scene (its quick-play AI picked in the first run), to its single-player game
        private static Process InvitedFriend(string server, string answerCommands, bool inPlaySpace = false, string options = "")
        {
            string data = NewDirectory("online");
            string quickplay = inPlaySpace ? "click MainMenuTab\nclick LocalButton\nclick QuickplayButton\nwait 1\nclick Beginner_Balanced\nwait 1\n" : "";
            // The first run uses the same data folder as the later answering run, so the account
            // and display name it makes carry over to that run.
            Process first = OtherPlayer(server, "wait 1\nclick ContinueButton\nwait 6\nclick AccountTab\nwait 1\ntype DisplayNameField Bruno\nwait 2\n" + quickplay + "quit\n", data);
            // Output is read to its end before WaitForExit so the child is never held up writing
            // to a full output pipe. This first run must have exited before this process starts.
            first.StandardOutput.ReadToEnd();
            first.WaitForExit();
            HostProgram.Start(new[] { "--data", NewDirectory("online"), "--seed", "1", "--server", server });
            Run("wait 1\nclick ContinueButton\nwait 6\nclick FriendsTab\nwait 2\ntype Searchbox Bruno\nwait 1\nclick ResultAddFriend\nwait 1");
            Run("click MainMenuTab\nwait 1\nclick OnlineButton\nwait 1\nclick MultiplayerButton\nwait 1");
            UnityEngine.Purchasing.TestStore.CompletePurchase("com.dalteza.evolutiongame.unlock");
            // The purchase is completed in the test store before Buy is clicked, so the paywall's
            // purchase goes through at once.
            Run("click Paywall(Clone)/BuyButton\nframes 2\nwait 1\nclick ContinueButton\nwait 6\nclick OnlineButton\nwait 1\nclick MultiplayerButton\nwait 1");
            // Any options must end in "\n" because they are spliced in as commands between the
            // other clicks.
            Run("drag FriendTemplate(Clone)/Friend Multiplayer/Players/Slot2\ndrag FriendTemplate(Clone)/Friend Multiplayer/Players/Slot3\nclick AIButton\ndrag Beginner_Balanced Multiplayer/Players/Slot3\nclick OptionsButton\nclick BiomeRightButton\n" + options + "click Multiplayer/OptionsDialog/CloseButton\nclick PlayNowButton\nwait 1");
            // Both answer runs reuse the first run's data folder, so they log in as the account
            // the first run named.
            return inPlaySpace ? OtherPlayer(server, "wait 6\nscreen\n" + answerCommands, data, " --scene PlaySpace")
                : OtherPlayer(server, "wait 1\nclick ContinueButton\nwait 6\nscreen\n" + answerCommands, data);
        }

        [Fact]
        public void PrivateGameInvitesAFriendWhoAcceptsAndStartsWithAnAISeat()
        {
            string server = NewDirectory("server");
            Process other = null;
            try
            {
                EngineLoop.Shutdown();
                other = InvitedFriend(server, "click AcceptButton\nwait 24\nscreen\n");
                Until(() => PlatformManager.Instance.PlayersInRoom == 2, 20);
                // The single BiomeRightButton click in InvitedFriend gives Pastoral.
                Assert.Equal(Biome.Pastoral, (Biome)PlatformManager.Instance.OptionsBiome);
                Run("click PrivateLobby/PlayNowButton");
                Until(() => SceneManager.GetActiveScene().name == "PlaySpace" && EvoManager.Instance.IsGameInitialized, 20);
                Assert.Equal("PlaySpace", SceneManager.GetActiveScene().name);
                Assert.Equal(3, EvoManager.Instance.EvoAPI.Players.Count);
                Assert.Single(EvoManager.Instance.EvoAPI.Players, p => p.PlayerType == Core.API.PlayerType.AI);

                // The friend's process plays on: some seconds after the start it still answers and shows the host's first move
                Until(() => EvoManager.Instance.EvoAPI.ActivePhase == Core.API.Phase.FOOD_CARD && Evolution.Host.PlaySpaceTable.Resolve("card1") != null, 20);
                Run("wait 2\ndrag card1 foodspot");
                Until(() => other.HasExited, 30);
                Assert.True(other.HasExited);
                string screen = other.StandardOutput.ReadToEnd();
                Assert.Contains("InviteDialog", screen);
                Assert.Contains("[scene PlaySpace]", screen);
                // The host's food card shows face down on the other's screen.
                Assert.Contains("  food card of p" + (EvoManager.Instance.LocalPlayerIndex + 1) + ": [face down]", screen);
            }
            finally
            {
                Finish(other);
            }
        }

        [Fact]
        public void APrivateGamesTurnTimerShowsItsLastSecondsAndAtZeroPlaysTheFoodCardAndHides()
        {
            string server = NewDirectory("server");
            Process other = null;
            try
            {
                // Five minutes a turn
                EngineLoop.Shutdown();
                other = InvitedFriend(server, "click AcceptButton\nwait 40\n", options: "type OptionsTime 1\n");
                Until(() => PlatformManager.Instance.PlayersInRoom == 2, 40);
                Run("click PrivateLobby/PlayNowButton");
                Until(() => SceneManager.GetActiveScene().name == "PlaySpace" && EvoManager.Instance.IsGameInitialized
                    && EvoManager.Instance.EvoAPI.ActivePhase == Core.API.Phase.FOOD_CARD && Evolution.Host.PlaySpaceTable.Resolve("card1") != null, 30);
                // The "type OptionsTime 1" option given to InvitedFriend sets this to 300 s, five
                // minutes a turn.
                Assert.Equal(300f, EvoManager.Instance.EvoAPI.GetFoodCardTimeLimitPerTurn());
                string me = "p" + (EvoManager.Instance.LocalPlayerIndex + 1);
                string myLine = "^  " + me + " .*";

                // This player lets its food-card turn run: at once up to the last 20 s, which show, then at the clock's pace
                GameObject timer = EvoManager.Instance.PlaySpaceController.WorldSpaceUI.PlayerNameplates[EvoManager.Instance.PlayerToUIIndex(EvoManager.Instance.LocalPlayerIndex)].Timer;
                // Steps ahead one second at a time until the timer shows. 300 steps cover the
                // whole 300 s turn, so the loop cannot outlast it.
                for (int i = 0; i < 300 && !timer.activeInHierarchy; i++) EngineLoop.Step(1f);
                Run("wait 5");
                // The timer shows from 20 s left; 5 s later it reads 15, or 14 after a partly
                // elapsed second.
                Assert.Matches(myLine + ", timer 1[4-5]$", Lines(HostProgram.Screen(), myLine));

                // At zero the first card is played as the food card, and the timer is gone
                Run("wait 16");
                string screen = HostProgram.Screen();
                Assert.Contains("  food card of " + me + ": [", screen);
                Assert.DoesNotContain(", timer", Lines(screen, myLine));
            }
            finally
            {
                Finish(other);
            }
        }

        [Fact]
        public void ADeclinedInvitationShowsInTheHostsLobbyAfterItsNextHeartbeat()
        {
            string server = NewDirectory("server");
            Process other = null;
            try
            {
                EngineLoop.Shutdown();
                other = InvitedFriend(server, "click DeclineButton\nwait 1\n");
                FieldGuidePrivateLobby lobby = UnityEngine.Object.FindObjectOfType<FieldGuidePrivateLobby>();
                Until(() => other.HasExited, 40);
                Assert.Contains("InviteDialog/DeclineButton", other.StandardOutput.ReadToEnd());
                // Before the host's next heartbeat, slot 0 still shows the declined friend as
                // human.
                Assert.True(lobby.SelectedPersonalities[0].Human);

                // The host's next heartbeat (HeartbeatTime, 300 s on) brings the declined friend: the AI moves up into its slot
                EngineLoop.Step(300);
                Run("frames 2");
                Assert.False(lobby.SelectedPersonalities[0].Human);
                // The AI moved up into slot 0, so slot 1 is left empty.
                Assert.False(lobby.SelectedPersonalities[1].IsActive);
            }
            finally
            {
                Finish(other);
            }
        }

        [Fact]
        public void AnInvitationDuringASinglePlayerGameShowsInThePlaySpaceAndAcceptLeavesForThePrivateLobby()
        {
            string server = NewDirectory("server");
            Process other = null;
            try
            {
                EngineLoop.Shutdown();
                other = InvitedFriend(server, "click AcceptButton\nwait 8\nscreen\n", true);
                Until(() => PlatformManager.Instance.PlayersInRoom == 2, 30);
                Assert.Equal(2, PlatformManager.Instance.PlayersInRoom);
                Until(() => other.HasExited, 20);
                string screen = other.StandardOutput.ReadToEnd();
                // If the echoed command is missing, IndexOf gives -1 and both Substring calls
                // throw instead of asserting.
                int accept = screen.IndexOf("> click AcceptButton");
                Assert.Contains("PlaySpace/PlaySpaceCanvas/InviteDialog/AcceptButton", screen.Substring(0, accept));
                Assert.Contains("[scene MainMenu]", screen.Substring(accept));
                Assert.Contains("OnlineScroll/PrivateLobby/", screen.Substring(accept));
            }
            finally
            {
                Finish(other);
            }
        }

        [Fact]
        public void YesToResumeRejoinsTheRoomButTheServerRefusesTheRejoinAndTheMainMenuLeavesTheGame()
        {
            string server = NewDirectory("server"), data = NewDirectory("online");
            Process other = null;
            try
            {
                // The other waits 80 s so that it is still in the room while this player quits and
                // rejoins.
                other = Match(server, "wait 80\n", data);
                Until(() => SceneManager.GetActiveScene().name == "PlaySpace" && EvoManager.Instance.IsGameInitialized, 50);
                // Shutting down here is this player quitting mid-game; the same data folder then
                // restarts it as the same account.
                EngineLoop.Shutdown();
                HostProgram.Start(new[] { "--data", data, "--seed", "1", "--server", server });
                Run("wait 1\nclick ContinueButton\nwait 6\nclick YesButton");
                Until(() => SceneManager.GetActiveScene().name == "PlaySpace", 10);
                Run("wait 1");

                // The room took the player back; rejoinGame has no board to give (the refusal reaches the client's error callback): no game restored
                Assert.True(PlatformManager.Instance.IsInGame);
                Assert.True(PlatformManager.Instance.HasError);
                Assert.Equal(PlayFab.PlayFabErrorCode.InvalidParams, PlatformManager.Instance.ErrorCode);
                Assert.False(EvoManager.Instance.IsGameInitialized);

                // The settings' Main Menu (its button shows with the play scene's own game, started when none came) leaves the room for good,
                // so the server no longer keeps the game as this player's; the menu asks again, and No abandons it
                Until(() => Find("SettingsButton") != null, 10);
                Run("click SettingsButton\nwait 1\nclick MainMenuButton\nwait 1\nclick ContinueButton\nwait 6");
                Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
                Assert.False(PlatformManager.Instance.IsInGame);
                Run("click NoButton\nwait 1");
                Assert.False(PlatformManager.Instance.HasActiveGame);
                // Only the other player's entry is left after No.
                Assert.Single(global::System.Text.RegularExpressions.Regex.Matches(File.ReadAllText(Path.Combine(server, "playfab.json")), "\"matchmade\""));
            }
            finally
            {
                Finish(other);
            }
        }

        [Fact]
        public void APlayerWhoQuitMidGameIsOfferedToResumeItAtTheNextStartAndNoAbandonsIt()
        {
            string server = NewDirectory("server"), data = NewDirectory("online");
            Process other = null;
            try
            {
                other = Match(server, "wait 70\n", data);
                Until(() => SceneManager.GetActiveScene().name == "PlaySpace" && EvoManager.Instance.IsGameInitialized, 50);
                string store = Path.Combine(server, "playfab.json");
                Assert.Equal(2, global::System.Text.RegularExpressions.Regex.Matches(File.ReadAllText(store), "\"matchmade\"").Count);

                // This player's process quits mid-game and starts again: the main menu offers to resume the online game
                EngineLoop.Shutdown();
                HostProgram.Start(new[] { "--data", data, "--seed", "1", "--server", server });
                Run("wait 1\nclick ContinueButton\nwait 6");
                Assert.True(PlatformManager.Instance.HasActiveGame);
                GameObject alert = Find("YesNoAlert");
                Assert.True(alert.activeSelf);

                // No abandons it: the server no longer keeps it as this player's game
                Run("click NoButton\nwait 1");
                Assert.False(alert.activeSelf);
                Assert.Single(global::System.Text.RegularExpressions.Regex.Matches(File.ReadAllText(store), "\"matchmade\""));
            }
            finally
            {
                Finish(other);
            }
        }

        [Fact]
        public void AdminToolListsAStartedGameWithItsPlayersAndDeckAndSearchesAccounts()
        {
            string server = NewDirectory("server");
            Process alice = null, bruno = null;
            var logged = new global::System.Collections.Generic.List<string>();
            // The handler is kept in a variable so that the very same delegate can be removed in
            // finally.
            Application.LogCallback log = (text, stack, type) => logged.Add(text);
            try
            {
                const string named = "wait 1\nclick ContinueButton\nwait 6\nclick AccountTab\nwait 1\ntype DisplayNameField {0}\nclick MainMenuTab\n"
                    + "click OnlineButton\nwait 1\nclick MatchmakerButton\nclick GotItButton\nwait 40\n";
                alice = OtherPlayer(server, string.Format(named, "Alice"));
                bruno = OtherPlayer(server, string.Format(named, "Bruno"));
                EngineLoop.Shutdown();
                // "--scene Admin" starts this process straight in the admin tool instead of the
                // menu.
                HostProgram.Start(new[] { "--data", NewDirectory("online"), "--seed", "1", "--server", server, "--scene", "Admin" });
                Run("click GamesButton");
                Until(() => Find("EvoAdmin/GamePage/Games/Game0") != null, 60);

                // The started game's players and the deck it deals from, as the server started it
                Run("click Games/Game0\nwait 1");
                string screen = HostProgram.Screen();
                // Single: the server must hold exactly one start state, the game the two players
                // began.
                Newtonsoft.Json.Linq.JProperty game = ((Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(server, "playfab.json")))["StartStates"])
                    .Properties().Single();
                Assert.Contains("EvoAdmin/GamePage/Games/Game0: \"" + game.Name + "\"", screen);
                string[] names = { Find("SelectedGame/Player1/Name").GetComponent<UnityEngine.UI.Text>().text, Find("SelectedGame/Player2/Name").GetComponent<UnityEngine.UI.Text>().text };
                // Sorted, because which seat each player gets is not fixed.
                Assert.Equal(new[] { "Alice", "Bruno" }, names.OrderBy(n => n));
                Assert.Contains("SelectedGame/CardDeck: \"standard: " + string.Join(", ", game.Value["ShuffleOrder"].Values<int>()) + "\"", screen);

                // A search by name finds the account; an unknown name gives PlayFab's error
                Application.logMessageReceived += log;
                Run("click MainPageButton\nclick PlayersButton\ntype SearchTerm Alice\nclick SearchButton");
                Assert.Contains(logged, l => l.Contains("\"DisplayName\":\"Alice\""));
                logged.Clear();
                Run("type SearchTerm Nobody\nclick SearchButton");
                // An unknown name logs exactly these two messages and nothing else.
                Assert.Equal(new[] { "AccountNotFound", "User not found" }, logged);
            }
            finally
            {
                Application.logMessageReceived -= log;
                // Only one process can go to Finish, so the second one is killed here.
                if (bruno != null && !bruno.HasExited) bruno.Kill();
                Finish(alice);
            }
        }
    }
}
