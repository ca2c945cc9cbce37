using System;
using System.IO;
using System.Linq;
using Core.API;
using HostProgram = Evolution.Host.Host;
using PlayFab;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Evolution.Tests
{
    // Accounts and friends: the jobs through PlatformManager and BackendManager over the PlayFab stand-in, from the host's start.
    public class AccountTests
    {
        private static string NewDataDirectory()
        {
            string dir = Path.Combine(Path.GetTempPath(), "evo-account-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

        private static PlatformManager Start(string data)
        {
            EngineLoop.Shutdown();
            PlayFabStandIn.Offline = false;
            HostProgram.Start(new[] { "--data", data, "--seed", "5" });
            Step(0.5f);
            return PlatformManager.Instance;
        }

        private static void Step(float seconds)
        {
            for (float t = 0; t < seconds; t += HostProgram.FrameTime) EngineLoop.Step(HostProgram.FrameTime);
        }

        [Fact]
        public void StartLogsInSilentlyWithTheDeviceAccount()
        {
            PlatformManager pm = Start(NewDataDirectory());
            Assert.True(pm.IsLoggedIn);
            Assert.True(pm.Online);
            Assert.False(string.IsNullOrEmpty(pm.MyPlayFabID));
            Assert.True(pm.IsLinked);
        }

        private static PlatformManager Register(string data, string name, string email, string password = "secret1")
        {
            PlatformManager pm = Start(data);
            pm.RegisterUser(name, email, password);
            Step(0.2f);
            return pm;
        }

        [Fact]
        public void RegisterLogsInWithTheNewNameAndLogInAgainAfterLogout()
        {
            string name = Unique("Reg"), email = name + "@example.com";
            PlatformManager pm = Register(NewDataDirectory(), name, email);
            Assert.True(pm.IsLoggedIn, pm.ErrorMessage);
            Assert.Equal(name, pm.PlayerAlias);
            string id = pm.MyPlayFabID;
            pm.Logout();
            Assert.False(pm.IsLoggedIn);
            pm = Start(NewDataDirectory());
            pm.Login(email, "secret1");
            Step(0.2f);
            Assert.True(pm.IsLoggedIn);
            Assert.Equal(id, pm.MyPlayFabID);
            Assert.Equal(name, pm.PlayerAlias);
            Assert.Equal(email, pm.Email);
        }

        [Fact]
        public void ProfileIsKeptInTheSaveAndOnTheServer()
        {
            string name = Unique("Pro"), email = name + "@example.com";
            PlatformManager pm = Register(NewDataDirectory(), name, email);
            pm.ProfilePicture = 3;
            pm.ProfileColor = 2;
            pm.PlayerAlias = name + "x";
            pm.Email = "contact" + email;
            Step(0.2f);
            Assert.True(pm.UserInformationComplete);
            pm.Logout();
            pm = Start(NewDataDirectory());
            pm.Login(email, "secret1");
            Step(0.2f);
            Assert.Equal(name + "x", pm.PlayerAlias);
            Assert.Equal("contact" + email, pm.Email);
            Assert.Equal(3, pm.ProfilePicture);
            Assert.Equal(2, pm.ProfileColor);
        }
    }
}
