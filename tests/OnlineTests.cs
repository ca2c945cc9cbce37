using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Evo;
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
        private const string ToMatchmaker = "wait 1\nclick ContinueButton\nwait 6\nclick OnlineButton\nwait 1\nclick MatchmakerButton\nclick GotItButton\n";

        private static string NewDirectory(string kind)
        {
            string dir = Path.Combine(Path.GetTempPath(), "evo-" + kind + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        // The other player: the built host program, its commands on standard input, its screen on standard output
        private static Process OtherPlayer(string server, string commands)
        {
            string host = Path.Combine(AppContext.BaseDirectory, "Host.dll");
            var start = new ProcessStartInfo("dotnet", "\"" + host + "\" --data \"" + NewDirectory("online") + "\" --server \"" + server + "\" --seed 2")
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false
            };
            start.Environment.Remove("EVOLUTION_SERVER_DIR");
            Process process = Process.Start(start);
            process.StandardInput.Write(commands);
            process.StandardInput.Close();
            return process;
        }

        private static void Run(string commands)
        {
            foreach (string line in commands.Split('\n').Where(l => l.Length > 0)) HostProgram.Execute(line, TextWriter.Null);
        }

        [Fact]
        public void QuickMatchPutsBothPlayersInOneRoomAndStartsOneGameInBoth()
        {
            string server = NewDirectory("server");
            try
            {
                EngineLoop.Shutdown();
                HostProgram.Start(new[] { "--data", NewDirectory("online"), "--seed", "1", "--server", server });
                Process other = OtherPlayer(server, ToMatchmaker + "wait 26\nscreen\n");
                Run(ToMatchmaker + "wait 8");

                // The lobby shows both and counts down
                Assert.True(PlatformManager.Instance.InMatchmaker);
                Assert.Equal(2, PlatformManager.Instance.PlayersInRoom);
                Assert.True(PlatformManager.Instance.TimeToStart > Time.time);
                Run("wait 18");

                Assert.Equal("PlaySpace", SceneManager.GetActiveScene().name);
                Assert.Equal(2, EvoManager.Instance.EvoAPI.Players.Count);
                string screen = other.StandardOutput.ReadToEnd();
                other.WaitForExit();
                Assert.Contains("[scene PlaySpace]", screen);
                // One start state, seen from the other seat
                string you = "p" + (EvoManager.Instance.LocalPlayerIndex == 0 ? 2 : 1);
                Assert.Matches(you + " +\\(you\\)", screen);
                // Both locked players came in on the server's free online games: one used each
                Assert.False(PlatformManager.Instance.PlatformUnlocked);
                Assert.Equal(2, global::System.Text.RegularExpressions.Regex.Matches(File.ReadAllText(Path.Combine(server, "playfab.json")), "\"MP\":2").Count);
            }
            finally
            {
                Environment.SetEnvironmentVariable("EVOLUTION_SERVER_DIR", null);
                EngineLoop.Shutdown();
            }
        }
    }
}
