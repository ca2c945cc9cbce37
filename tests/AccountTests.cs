/*
 * Starts the whole host program as a player would and checks accounts, friends, messages,
 * statistics and discoveries through PlatformManager and through PlayFabStandIn's static state.
 * Each start shuts the engine loop down and begins again on a given data directory. A new
 * directory is used as a new install, while accounts registered with PlayFabStandIn live on across
 * starts within the test process, so every name and email is made unique. Answers arrive only as
 * frames run, so each call is followed by Step. The first group of tests calls PlatformManager
 * directly; the later group drives the Field Guide pages with host commands and reads the results
 * from the screen text.
 */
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
        /// <summary>
        /// Each call gives a new empty directory under the temp path, so a Start on it finds no
        /// save from an earlier run.
        /// </summary>
        private static string NewDataDirectory()
        {
            string dir = Path.Combine(Path.GetTempPath(), "evo-account-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// The prefix plus the first 8 hex digits of a new GUID, so "Pro" gives an 11-character
        /// name that will not meet a name or email registered by an earlier test.
        /// </summary>
        private static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// Shuts any previous run down and puts the backend online before starting on the data
        /// directory with seed 5. Half a second of frames lets the device's silent login finish, as
        /// the first test checks, and Instance is read only afterwards, so it is this run's
        /// manager.
        /// </summary>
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
            // Runs whole frames of FrameTime until the summed time reaches seconds; Step(0) runs
            // none, and float sums may add one extra frame.
            for (float t = 0; t < seconds; t += HostProgram.FrameTime) EngineLoop.Step(HostProgram.FrameTime);
        }

        [Fact]
        public void StartLogsInSilentlyWithTheDeviceAccount()
        {
            PlatformManager pm = Start(NewDataDirectory());
            // A new install logs in by itself: online, with an id, and with this device linked to
            // the account.
            Assert.True(pm.IsLoggedIn);
            Assert.True(pm.Online);
            Assert.False(string.IsNullOrEmpty(pm.MyPlayFabID));
            Assert.True(pm.IsLinked);
        }

        private static PlatformManager Register(string data, string name, string email, string password = "secret1")
        {
            PlatformManager pm = Start(data);
            // The device's own account is logged out before a new one is registered; "secret1" is
            // the password that later Login calls use.
            pm.Logout();
            pm.RegisterUser(name, email, password);
            Step(0.2f);
            return pm;
        }

        [Fact]
        public void ProfileIsKeptInTheSaveAndOnTheServer()
        {
            string name = Unique("Pro"), email = name + "@example.com", data = NewDataDirectory();
            PlatformManager pm = Register(data, name, email);
            pm.ProfilePicture = 3;
            pm.ProfileColor = 2;
            pm.UpdateSpeciesAvatar(0, 4);
            pm.GoldenSpeciesSkin = false;
            pm.AutoUpdateAvatar = false;
            pm.PlayerAlias = name + "x";
            pm.Email = "contact" + email;
            Step(0.2f);
            // The settings above go to the save and to the server; after the step
            // UserInformationComplete must hold.
            Assert.True(pm.UserInformationComplete);
            // A restart on the same directory must restore them from the save.
            pm = Start(data);
            Assert.Equal(3, pm.ProfilePicture);
            Assert.False(pm.GoldenSpeciesSkin);
            Assert.False(pm.AutoUpdateAvatar);
            pm.Logout();
            // A new install logged in by email must get them from the server, with
            // UpdateSpeciesAvatar(0, 4) read back as SelectedAvatarColor 4.
            pm = Start(NewDataDirectory());
            pm.Logout();
            pm.Login(email, "secret1");
            Step(0.2f);
            Assert.Equal(name + "x", pm.PlayerAlias);
            Assert.Equal("contact" + email, pm.Email);
            Assert.Equal(3, pm.ProfilePicture);
            Assert.Equal(2, pm.ProfileColor);
            Assert.Equal(4, pm.SelectedAvatarColor);
        }

        [Fact]
        public void CompletingTheDeviceAccountLetsItLogInByEmail()
        {
            string email = Unique("dev") + "@example.com";
            PlatformManager pm = Start(NewDataDirectory());
            // Kept to compare after an email login on a new install, which shows that the
            // credentials went to this same account.
            string id = pm.MyPlayFabID;
            // Until it has an email and a password, the device account cannot log out.
            Assert.False(pm.CanLogout);
            pm.AddCredentials(email, "secret1");
            Step(0.2f);
            Assert.Equal(email, pm.Email);
            Assert.True(pm.CanLogout);
            pm = Start(NewDataDirectory());
            pm.Logout();
            pm.Login(email, "secret1");
            Step(0.2f);
            Assert.Equal(id, pm.MyPlayFabID);
        }

        [Fact]
        public void LinkingAndUnlinkingThisDeviceAnotherDevicesLinkAndFacebookCancelled()
        {
            string email = Unique("lnk") + "@example.com";
            PlatformManager pm = Start(NewDataDirectory());
            pm.AddCredentials(email, "secret1");
            Step(0.2f);
            Assert.True(pm.IsLinked);
            // Unlinking and linking again turn IsLinked off and back on for this device.
            pm.UnlinkToPlatform();
            Step(0.2f);
            Assert.False(pm.IsLinked);
            pm.LinkToPlatform();
            Step(0.2f);
            Assert.True(pm.IsLinked);
            // The same account's client on an iPhone links that device.
            PlayFabClientAPI.LinkIOSDeviceID(new PlayFab.ClientModels.LinkIOSDeviceIDRequest { DeviceId = Unique("ios") }, r => { }, e => { });

            // On a new install logged in by email, the link made from the iOS client shows as
            // HasLinkToIOS and can be removed.
            pm = Start(NewDataDirectory());
            pm.Logout();
            pm.Login(email, "secret1");
            Step(0.2f);
            Assert.True(pm.IsLinked);
            Assert.True(pm.HasLinkToIOS);
            pm.UnlinkiOS();
            Step(0.2f);
            Assert.False(pm.HasLinkToIOS);
            // Linking Facebook fails here: an error is set and no link is added.
            pm.LinkFacebook();
            Step(0.2f);
            Assert.True(pm.HasError);
            Assert.False(pm.HasLinkToFacebook);
        }

        [Fact]
        public void FriendsAreFoundByEmailOrNameAddedListedAndRemoved()
        {
            string friendName = Unique("Fr"), friendEmail = friendName + "@example.com";
            PlatformManager pm = Register(NewDataDirectory(), friendName, friendEmail);
            string friendId = pm.MyPlayFabID;
            // The friend's account is registered and its id kept; a second registration then
            // becomes the searching account.
            pm = Register(NewDataDirectory(), Unique("Me"), Unique("me") + "@example.com");
            // A search by email and one by display name must find the same player.
            pm.FindFriend(friendEmail);
            Step(0.2f);
            Assert.Equal(friendName, pm.FoundPlayer.DisplayName);
            pm.FindFriend(friendName);
            Step(0.2f);
            Assert.Equal(friendId, pm.FoundPlayer.PlayFabID);
            pm.AddFriend(friendId);
            Step(0.2f);
            Assert.Equal(friendName, Assert.Single(pm.Friends).DisplayName);
            pm.RemoveFriend(friendId);
            Step(0.2f);
            Assert.Empty(pm.Friends);
            // A name no account has leaves FoundPlayer null and sets HasError.
            pm.FindFriend(Unique("nobody"));
            Step(0.2f);
            Assert.Null(pm.FoundPlayer);
            Assert.True(pm.HasError);
        }

        [Fact]
        public void PrivateMessagesReachTheOtherAccountAtItsHeartbeatAndCanBeMuted()
        {
            string otherName = Unique("Oth"), otherEmail = otherName + "@example.com";
            PlatformManager pm = Register(NewDataDirectory(), otherName, otherEmail);
            string otherId = pm.MyPlayFabID;
            pm.Logout();
            string myName = Unique("Me"), myEmail = myName + "@example.com";
            pm = Register(NewDataDirectory(), myName, myEmail);
            string myId = pm.MyPlayFabID;
            // Sends and then reads the conversation; after the step the sender's own inbox for the
            // other account holds the one message.
            pm.SendPrivateMessage(otherId, "hello there");
            pm.GetMessages(otherId);
            Step(0.2f);
            Assert.Equal("hello there", Assert.Single(pm.GetInbox(otherId)).Message);
            pm.Logout();

            // On a new install logged in as the receiver, the message arrives with the sender's
            // id, display name and text, and one unread.
            pm = Start(NewDataDirectory());
            pm.Logout();
            pm.Login(otherEmail, "secret1");
            Step(0.2f);
            PlayFabMailbox mail = Assert.Single(pm.Mailbox.Receivers);
            Assert.Equal(myId, mail.Sender);
            Assert.Equal(myName, mail.DisplayName);
            Assert.Equal("hello there", mail.Message);
            Assert.Equal(1, pm.Mailbox.Unread);
            // Muting sets Mute on the mailbox entry and puts the sender in MuteList; unmuting
            // clears Mute again.
            pm.MutePlayer(myId, true);
            Step(0.2f);
            Assert.True(mail.Mute);
            Assert.Contains(myId, pm.MuteList);
            pm.MutePlayer(myId, false);
            Step(0.2f);
            Assert.False(mail.Mute);
        }

        [Fact]
        public void HeartbeatEveryHeartbeatTimeBringsNewMailAndFriends()
        {
            string otherName = Unique("Hb"), otherEmail = otherName + "@example.com";
            PlatformManager pm = Register(NewDataDirectory(), otherName, otherEmail);
            string otherId = pm.MyPlayFabID;
            pm.Logout();
            string myEmail = Unique("me") + "@example.com";
            PlatformManager me = Register(NewDataDirectory(), Unique("Me"), myEmail);
            string myId = me.MyPlayFabID;
            // No FindFriend comes before AddFriend here, and Friends stays empty until the
            // heartbeat; no mail has arrived yet either.
            me.AddFriend(otherId);
            Step(0.2f);
            Assert.Empty(me.Friends);
            Assert.DoesNotContain(me.Mailbox.Receivers, r => r.Message != null);

            // The other account writes (its client in another process); this one sees it at its next heartbeat.
            PlayFabClientAPI.LoginWithEmailAddress(new PlayFab.ClientModels.LoginWithEmailAddressRequest { Email = otherEmail, Password = "secret1" }, r => { }, e => { });
            PlayFabClientAPI.ExecuteCloudScript(new PlayFab.ClientModels.ExecuteCloudScriptRequest { FunctionName = "sendPrivateMessage", FunctionParameter = new { target = myId, text = "hi" } }, r => { }, e => { });
            PlayFabClientAPI.LoginWithEmailAddress(new PlayFab.ClientModels.LoginWithEmailAddressRequest { Email = myEmail, Password = "secret1" }, r => { }, e => { });
            // No mail after 299 seconds, mail and the friend after 2 more: the next heartbeat
            // falls between 299 and 301 seconds on.
            Step(299f);
            Assert.DoesNotContain(me.Mailbox.Receivers, r => r.Message != null);
            Step(2f);
            Assert.Equal("hi", me.Mailbox.Receivers.Single(r => r.Sender == otherId).Message);
            Assert.Equal(otherName, Assert.Single(me.Friends).DisplayName);
        }

        /// <summary>
        /// A two-player game the player won, 40 points to the AI's 30.
        /// </summary>
        private static GameResultState Win(string difficulty) => new GameResultState
        {
            PlayerCount = 2, PlayerScore = 40, PlayerTrait = 6, PlayerPop = 5, AIOneDifficulty = difficulty, AIOneScore = 30, AIOneTrait = 5, AIOnePop = 4
        };

        [Fact]
        public void WonSinglePlayerGamesAreRankedAndTheStatisticsUpdated()
        {
            PlatformManager pm = Register(NewDataDirectory(), Unique("Sp"), Unique("sp") + "@example.com");
            // A new account starts at StatRanking 24; a Beginner win makes one game and one point.
            Assert.Equal(24, pm.StatRanking);
            pm.OnRegisterSPGame(Win("Beginner"));
            Step(0.2f);
            Assert.Equal(1, pm.StatGamesTotal);
            Assert.Equal(1, pm.StatPoints);
            // A loss, 20 to 30, counts no game.
            pm.OnRegisterSPGame(new GameResultState { PlayerCount = 2, PlayerScore = 20, AIOneDifficulty = "Beginner", AIOneScore = 30 });
            Step(0.2f);
            Assert.Equal(1, pm.StatGamesTotal);
            // An Expert win then gives two games, ranking 23 and points back at 0.
            pm.OnRegisterSPGame(Win("Expert"));
            Step(0.2f);
            Assert.Equal(2, pm.StatGamesTotal);
            Assert.Equal(23, pm.StatRanking);
            Assert.Equal(0, pm.StatPoints);
        }

        [Fact]
        public void DiscoveriesAreStoredOnTheServer()
        {
            string email = Unique("cc") + "@example.com";
            PlatformManager pm = Register(NewDataDirectory(), Unique("Cc"), email);
            // Unlocks discovery index 4 and stores it on the account.
            pm.GetCreatureCreatorDatabase().CreatureCreatorData[4].IsUnlocked = true;
            pm.UpdateCreatureCreatorUnlockData();
            Step(0.2f);
            pm.Logout();
            pm = Start(NewDataDirectory());
            // A new install's own account, with OfflineCreature false after 16 seconds of frames,
            // must not have it; an email login brings it back with index 5 still locked.
            Step(16f);
            Assert.False(pm.OfflineCreature);
            Assert.False(pm.GetCreatureCreatorDatabase().CreatureCreatorData[4].IsUnlocked);
            pm.Logout();
            pm.Login(email, "secret1");
            Step(0.2f);
            Assert.True(pm.GetCreatureCreatorDatabase().CreatureCreatorData[4].IsUnlocked);
            Assert.False(pm.GetCreatureCreatorDatabase().CreatureCreatorData[5].IsUnlocked);
        }

        [Fact]
        public void AStartRegistersTheDevicesPushTokenAndALoginOnTheDeviceRegistersItForThatAccount()
        {
            string name = Unique("Pt"), email = name + "@example.com", data = NewDataDirectory();
            // The email account is registered on another install and logged out; a start on data
            // then registers a push token for that install's device account.
            Register(NewDataDirectory(), name, email).Logout();
            PlatformManager pm = Start(data);
            string token = PlayFabStandIn.PushToken(pm.MyPlayFabID);
            Assert.False(string.IsNullOrEmpty(token));
            // Another install gets a different token.
            Assert.NotEqual(token, PlayFabStandIn.PushToken(Start(NewDataDirectory()).MyPlayFabID));
            // Restarting on the same data and logging in by email must store that same token for
            // the email account.
            pm = Start(data);
            pm.Logout();
            pm.Login(email, "secret1");
            Step(0.2f);
            Assert.Equal(token, PlayFabStandIn.PushToken(pm.MyPlayFabID));
        }

        // Error paths

        [Fact]
        public void WhatChangesWhileTheBackendIsOfflineIsReplayedOneItemAtATimeOnceBack()
        {
            string friendName = Unique("Fo"), friendEmail = friendName + "@example.com";
            PlatformManager pm = Register(NewDataDirectory(), friendName, friendEmail);
            string friendId = pm.MyPlayFabID;
            pm.Logout();
            string name = Unique("Off"), email = name + "@example.com";
            pm = Register(NewDataDirectory(), name, email);
            pm.FindFriend(friendName);
            Step(0.2f);

            // From here the backend refuses calls: the alias still changes locally, Online turns
            // false, and each change below only raises its Offline flag.
            PlayFabStandIn.Offline = true;
            pm.PlayerAlias = name + "2";
            Step(0.2f);
            Assert.False(pm.Online);
            Assert.Equal(name + "2", pm.PlayerAlias);
            pm.AddFriend(friendId);
            pm.OnRegisterSPGame(Win("Advanced"));
            pm.GetCreatureCreatorDatabase().CreatureCreatorData[7].IsUnlocked = true;
            pm.UpdateCreatureCreatorUnlockData();
            Step(0.2f);
            Assert.True(pm.OfflineDisplayName && pm.OfflineAddFriend && pm.OfflineRanking && pm.OfflineCreature);

            PlayFabStandIn.Offline = false;
            // Back online, the manager notices within 300 seconds of frames.
            Step(300f);
            Assert.True(pm.Online);
            // After 5.5 seconds more only the display name is replayed and the friend still waits;
            // 60 seconds more replay the friend, the ranking and the discovery.
            Step(5.5f);
            Assert.False(pm.OfflineDisplayName);
            Assert.True(pm.OfflineAddFriend);
            Step(60f);
            Assert.False(pm.OfflineAddFriend || pm.OfflineRanking || pm.OfflineCreature);

            pm.Logout();
            // A new install logged in by email must show all four changes from the server.
            pm = Start(NewDataDirectory());
            Step(16f);
            pm.Logout();
            pm.Login(email, "secret1");
            Step(0.5f);
            Assert.Equal(name + "2", pm.PlayerAlias);
            Assert.Equal(friendName, Assert.Single(pm.Friends).DisplayName);
            Assert.Equal(1, pm.StatGamesTotal);
            Assert.True(pm.GetCreatureCreatorDatabase().CreatureCreatorData[7].IsUnlocked);
        }

        // Through the Field Guide's pages, as a player clicks and types them (host commands)

        private static void Run(params string[] lines)
        {
            // Runs each host command, such as "click AccountTab" or "wait 2", and discards its
            // output; tests read the screen afterwards.
            foreach (string line in lines) HostProgram.Execute(line, TextWriter.Null);
        }

        /// <summary>
        /// Keeps the screen lines under the named Field Guide page, or starting with that name,
        /// with " [selected]" removed so that asserts need not depend on which item is selected.
        /// </summary>
        private static string[] Lines(string under) =>
            HostProgram.Screen().Split('\n').Where(l => l.StartsWith("Canvas/MenuScene/FieldGuide/" + under) || l.StartsWith(under))
                .Select(l => l.Replace(" [selected]", string.Empty)).ToArray();

        // Started into the main menu; offline at the start, the device's silent login fails and the player is logged out.
        private static PlatformManager Menu(string data, bool loggedOut = false)
        {
            EngineLoop.Shutdown();
            // Offline during the start only when loggedOut is set, then online again before
            // Continue, so the pages reach the server; 6 seconds of frames run after Continue.
            PlayFabStandIn.Offline = loggedOut;
            HostProgram.Start(new[] { "--data", data, "--seed", "5" });
            Step(0.3f);
            PlayFabStandIn.Offline = false;
            Run("click ContinueButton");
            Step(6f);
            return PlatformManager.Instance;
        }

        private static void CompleteOnAccountPage(string email)
        {
            // Opens the Account tab and the Complete dialog, types the email and the password
            // "secret1", confirms and waits a second.
            Run("click AccountTab", "wait 2", "click CompleteButton", "type CompleteEmail " + email, "type CompletePasswordField secret1",
                "click CompleteConfirmButton", "wait 1");
        }

        [Fact]
        public void RegistrationPageChecksItsFieldsAndTheServerRefusesATakenName()
        {
            string taken = Unique("Tak");
            Register(NewDataDirectory(), taken, taken + "@example.com").Logout();
            string name = Unique("Pg"), email = name + "@example.com";
            // Started offline, so the device login fails and the page begins logged out.
            PlatformManager pm = Menu(NewDataDirectory(), true);
            Assert.False(pm.IsLoggedIn);
            // A first try with no password shows Error_0002 on the page's last line.
            Run("click AccountTab", "wait 2", "type RegisterName " + name, "type RegisterEmail " + email, "click RegisterButton", "wait 1");
            Assert.Contains("RegistrationPage/RightPage/RegisterRightTab/RegisterError: \"Error_0002\"", Lines("RegistrationPage")[^1]);
            // With the password kept and the taken name typed, the server's refusal shows as
            // Error_1058 and nobody logs in.
            Run("type RegisterPassword secret1", "type RegisterName " + taken, "click RegisterButton", "wait 1");
            Assert.Contains(Lines("RegistrationPage"), l => l.EndsWith("RegisterError: \"Error_1058\""));
            Assert.False(pm.IsLoggedIn);
            // The free name registers and logs in, and the Account page shows that name and email.
            Run("type RegisterName " + name, "click RegisterButton", "wait 2", "click AccountTab", "wait 6");
            Assert.True(pm.IsLoggedIn);
            Assert.Contains("Canvas/MenuScene/FieldGuide/AccountPage/RightPage/DisplayNameField: field \"" + name + "\"", Lines("AccountPage"));
            Assert.Contains("Canvas/MenuScene/FieldGuide/AccountPage/RightPage/EmailField: field \"" + email + "\"", Lines("AccountPage"));

            // After logging out, a wrong password shows Error_1142; the right one logs in and the
            // name appears on screen.
            Run("click LogoutButton", "wait 2", "click AccountTab", "wait 2", "click OpenLoginButton", "type LoginEmail " + email,
                "type LoginPassword wrong12", "click LoginButton", "wait 1");
            Assert.Contains(Lines("RegistrationPage"), l => l.EndsWith("LoginError: \"Error_1142\""));
            Run("type LoginPassword secret1", "click LoginButton", "wait 2");
            Assert.True(pm.IsLoggedIn);
            Assert.Contains(HostProgram.Screen().Split('\n'), l => l.EndsWith("\"" + name + "\""));
        }

        [Fact]
        public void TheAccountPageCompletesTheDeviceAccount()
        {
            string email = Unique("cp") + "@example.com";
            PlatformManager pm = Menu(NewDataDirectory());
            // Confirming the empty dialog shows Error_0001; completing it properly replaces
            // CompleteButton with LogoutButton.
            Run("click AccountTab", "wait 2", "click CompleteButton", "click CompleteConfirmButton");
            Assert.Contains(Lines("AccountPage"), l => l.EndsWith("CompleteDialog/CompleteErrorText: \"Error_0001\""));
            CompleteOnAccountPage(email);
            Assert.Equal(email, pm.Email);
            Assert.Contains(Lines("AccountPage"), l => l.EndsWith("RightPage/LogoutButton: [button]"));
            Assert.DoesNotContain(Lines("AccountPage"), l => l.Contains("CompleteButton"));
        }

        [Fact]
        public void PasswordResetFromTheAlertAndFromTheAccountPage()
        {
            string email = Unique("pw") + "@example.com";
            PlatformManager pm = Menu(NewDataDirectory());
            CompleteOnAccountPage(email);
            // Counts recovery mails already sent by earlier tests; this test adds exactly two.
            int mails = PlayFabStandIn.RecoveryMails.Count;
            // From the Account page the mail goes to the account's own email.
            Run("click ResetPasswordButton", "wait 1");
            Assert.Contains("Canvas/Alerts/MessageAlert/Text: term Password_Sent", HostProgram.Screen());
            Assert.Equal(email, PlayFabStandIn.RecoveryMails.Last());
            // Logged out, the login page's forgot-password button opens an alert that asks for an
            // email.
            Run("click OkButton", "click LogoutButton", "wait 2", "click AccountTab", "wait 2", "click OpenLoginButton", "click ForgotPasswordButton");
            Assert.Contains("Canvas/Alerts/PasswordAlert/Text: term Password_Reset", HostProgram.Screen());
            // An unknown email gives AccountNotFound and leaves the alert open with YesButton
            // selected; the right email sends the second mail.
            Run("type PasswordAlert/Email " + Unique("nobody") + "@example.com", "click PasswordAlert/YesButton", "wait 1");
            Assert.Equal(PlayFabErrorCode.AccountNotFound, pm.ErrorCode);
            Assert.Contains("Canvas/Alerts/PasswordAlert/YesButton: [button] [selected]", HostProgram.Screen());
            Run("type PasswordAlert/Email " + email, "click PasswordAlert/YesButton", "wait 1");
            Assert.Contains("Canvas/Alerts/MessageAlert/Text: term Password_Sent", HostProgram.Screen());
            Assert.Equal(mails + 2, PlayFabStandIn.RecoveryMails.Count);
        }

        [Fact]
        public void TheLinkedAccountsPageUnlinksAndLinksThisDeviceAndFacebookAnswersCancelled()
        {
            PlatformManager pm = Menu(NewDataDirectory());
            CompleteOnAccountPage(Unique("la") + "@example.com");
            // This device shows as linked; the Facebook button stays after its failed link, and
            // unlinking and linking swap UnlinkThisButton and LinkThis.
            Run("click LinkAccountButton", "wait 2");
            Assert.Contains(Lines("LinkedAccountPage"), l => l.EndsWith("UnlinkThisButton: [button]"));
            Run("click LinkFacebook", "wait 1");
            Assert.True(pm.HasError);
            Assert.Contains(Lines("LinkedAccountPage"), l => l.EndsWith("RightPage/LinkFacebook: [button]"));
            Run("click UnlinkThisButton", "wait 1");
            Assert.False(pm.IsLinked);
            Assert.Contains(Lines("LinkedAccountPage"), l => l.EndsWith("RightPage/LinkThis: [button]"));
            Run("click LinkThis", "wait 1");
            Assert.True(pm.IsLinked);
            Assert.DoesNotContain(Lines("LinkedAccountPage"), l => l.EndsWith("RightPage/LinkThis: [button]"));
        }

        [Fact]
        public void TheLinkedAccountsPageShowsTheAccountRegisteredAfterTheDevicesOwnerLoggedOut()
        {
            string name = Unique("Lr");
            PlatformManager pm = Menu(NewDataDirectory());
            CompleteOnAccountPage(Unique("lo") + "@example.com");
            // The completed device account logs out and a new account registers on the same
            // install; that account has no link to this device, so the page offers LinkThis.
            Run("click LogoutButton", "wait 2", "click AccountTab", "wait 2", "type RegisterName " + name, "type RegisterEmail " + name + "@example.com",
                "type RegisterPassword secret1", "click RegisterButton", "wait 2", "click AccountTab", "wait 2", "click LinkAccountButton", "wait 2");
            Assert.False(pm.IsLinked);
            Assert.Contains(Lines("LinkedAccountPage"), l => l.EndsWith("RightPage/LinkThis: [button]"));
        }

        [Fact]
        public void TheFriendsPageSearchesAddsListsRefersAndRemoves()
        {
            string friendName = Unique("Fp"), friendEmail = friendName + "@example.com";
            Register(NewDataDirectory(), friendName, friendEmail).Logout();
            PlatformManager pm = Menu(NewDataDirectory());
            // A search that matches no account shows NoResultButton; after closing it, a search by
            // email shows the friend, who is added and listed as Friend0.
            Run("click FriendsTab", "wait 2", "type Searchbox " + Unique("nobody"), "wait 1");
            Assert.Contains(Lines("FriendsPage"), l => l.EndsWith("NoResultPanel/NoResultButton: [button]"));
            Run("click NoResultButton", "type Searchbox " + friendEmail, "wait 1");
            Assert.Contains(Lines("FriendsPage"), l => l.EndsWith("ResultPanel/ResultName: \"" + friendName + "\""));
            Run("click ResultAddFriend", "wait 1");
            Assert.Contains(Lines("FriendsPage"), l => l.EndsWith("LeftPage/Friend0/Name: \"" + friendName + "\""));
            // Refer shares a text starting "Check out more at "; clicking Friend0 opens its info
            // dialog, and its remove empties both Friends and the list.
            Run("click ReferButton");
            Assert.StartsWith("Check out more at ", NativeShare.Shared.Last().Text);
            Run("click FriendsPage/LeftPage/Friend0", "wait 1");
            Assert.Contains(Lines("FriendsPage"), l => l.EndsWith("InfoDialog/InfoName: \"" + friendName + "\""));
            Run("click RemoveButton", "wait 1");
            Assert.Empty(pm.Friends);
            Assert.DoesNotContain(Lines("FriendsPage"), l => l.Contains("Friend0"));
        }

        [Fact]
        public void TheChatPageListsConversationsSendsAndMutes()
        {
            string otherName = Unique("Cp"), otherEmail = otherName + "@example.com";
            Register(NewDataDirectory(), otherName, otherEmail).Logout();
            string myEmail = Unique("me") + "@example.com";
            PlatformManager pm = Menu(NewDataDirectory());
            CompleteOnAccountPage(myEmail);
            // The alias is set and the friend is found and added through PlatformManager, not
            // through the pages.
            pm.PlayerAlias = Unique("Me");
            pm.FindFriend(otherEmail);
            Step(0.1f);
            pm.AddFriend(pm.FoundPlayer.PlayFabID);
            Step(0.1f);
            // Logged in anew, the heartbeat's friend list brings the friend's conversation.
            pm.Logout();
            pm.Login(myEmail, "secret1");
            Run("wait 1", "click ChatTab", "wait 1");
            Assert.Contains(Lines("ChatPage"), l => l.EndsWith("Template(Clone)/Name: \"" + otherName + "\""));
            // Opening the conversation and typing a message sends it and shows it as outgoing.
            Run("click Template(Clone)", "wait 1", "type ChatMessage Hello there", "wait 1");
            Assert.Contains(Lines("ChatPage"), l => l.EndsWith("OutgoingTemplate(Clone)/Message: \"Hello there\""));

            // The other player, in a program of their own, sees it at the login's heartbeat.
            pm = Menu(NewDataDirectory());
            pm.Logout();
            pm.Login(otherEmail, "secret1");
            Run("wait 1", "click ChatTab", "wait 1");
            Assert.Contains(Lines("ChatPage"), l => l.EndsWith("Template(Clone)/Message: \"Hello there\""));
            // The receiver sees the message with an unread count of 1; muting the sender removes
            // the conversation and adds one MuteList entry.
            Assert.Contains(Lines("ChatPage"), l => l.EndsWith("UnreadCount: \"1\""));
            Run("click Template(Clone)", "wait 1", "click ChatMute", "wait 1");
            Assert.DoesNotContain(Lines("ChatPage"), l => l.Contains("Template(Clone)"));
            Assert.Single(pm.MuteList);
        }

        [Fact]
        public void DiscoveriesAreShownOnTheirPageAndShared()
        {
            // A new install shows no discovery yet.
            PlatformManager pm = Menu(NewDataDirectory());
            Run("click DiscoveryTab", "wait 2");
            Assert.DoesNotContain(Lines("DiscoveriesPage"), l => l.Contains("Discovery0"));
            // The creature creator after a game: an unlocked creature stored on the server, then back to the menu.
            pm.GetCreatureCreatorDatabase().CreatureCreatorData[2].IsUnlocked = true;
            pm.UpdateCreatureCreatorUnlockData();
            // After LoadMainMenu, Continue is clicked again before the page shows Discovery0 and
            // no Discovery1.
            pm.LoadMainMenu();
            Step(0.3f);
            Run("click ContinueButton", "wait 6", "click DiscoveryTab", "wait 2");
            Assert.Contains(Lines("DiscoveriesPage"), l => l.EndsWith("LeftPage/Discovery0: [button]"));
            Assert.DoesNotContain(Lines("DiscoveriesPage"), l => l.Contains("Discovery1"));
            // Sharing hands NativeShare one file, which must exist under temporaryCachePath with a
            // name starting "share-".
            Run("click Discovery0", "click DialogShare", "wait 0.2");
            string file = NativeShare.Shared.Last().Files.Single();
            Assert.True(File.Exists(file));
            Assert.StartsWith(Path.Combine(Application.temporaryCachePath, "share-"), file);
        }

        [Fact]
        public void TheAccountPageShowsTheServersRefusalOfATakenOrProfaneName()
        {
            string taken = Unique("Tn");
            Register(NewDataDirectory(), taken, taken + "@example.com").Logout();
            PlatformManager pm = Menu(NewDataDirectory());
            string name = Unique("Nm");
            // A free name typed in the field becomes the alias.
            Run("click AccountTab", "wait 2", "type DisplayNameField " + name, "wait 1");
            Assert.Equal(name, pm.PlayerAlias);
            // A taken name shows NameNotAvailable's code and puts the previous name back in the
            // field.
            Run("type DisplayNameField " + taken, "wait 1");
            Assert.Contains("Canvas/MenuScene/FieldGuide/AccountPage/RightPage/UserInfoError: \"Error_" + (int)PlayFabErrorCode.NameNotAvailable + "\"", Lines("AccountPage"));
            Assert.Contains("Canvas/MenuScene/FieldGuide/AccountPage/RightPage/DisplayNameField: field \"" + name + "\"", Lines("AccountPage"));
            // A profane name shows ProfaneDisplayName's code, and the alias stays as it was.
            Run("type DisplayNameField Shithead", "wait 1");
            Assert.Contains("Canvas/MenuScene/FieldGuide/AccountPage/RightPage/UserInfoError: \"Error_" + (int)PlayFabErrorCode.ProfaneDisplayName + "\"", Lines("AccountPage"));
            Assert.Equal(name, pm.PlayerAlias);
            // One click on the golden skin toggle leaves GoldenSpeciesSkin false.
            Run("click GoldenSpeciesToggle");
            Assert.False(pm.GoldenSpeciesSkin);
        }

        [Fact]
        public void ThePickersNthChoicesReachTheServerAndShowAfterARestart()
        {
            string data = NewDataDirectory();
            Menu(data);
            // "#4" picks the fourth cloned button; after a restart the values read 3, 2 and 3, one
            // less than the button numbers 4, 3 and 4.
            Run("click AccountTab", "wait 2", "click AccountPage/LeftPage/PlayerAvatar", "wait 1", "click TemplateButton(Clone)#4", "wait 1",
                "click PlayerColorButton", "wait 1", "click TemplateButton(Clone)#3", "wait 1",
                "click AccountPage/LeftPage/SpeciesAvatar", "wait 1", "click TemplateButton(Clone)#4", "wait 1");
            // Menu on the same directory restarts the program, so the values come back through the
            // new start.
            PlatformManager pm = Menu(data);
            Assert.Equal(3, pm.ProfilePicture);
            Assert.Equal(2, pm.ProfileColor);
            Assert.Equal(3, pm.SelectedAvatarColor);
        }

        [Fact]
        public void TheAccountPagesCheckboxesUntickAndTickAgain()
        {
            PlatformManager pm = Menu(NewDataDirectory());
            // One click unticks: the value turns false and the checkmark line leaves the screen; a
            // second click brings both back.
            Run("click AccountTab", "wait 2", "click AutoUpdateAvatarToggle");
            Assert.False(pm.AutoUpdateAvatar);
            Assert.DoesNotContain(Lines("AccountPage"), l => l.Contains("AutoUpdateAvatarCheckmark"));
            Run("click AutoUpdateAvatarToggle");
            Assert.True(pm.AutoUpdateAvatar);
            Assert.Contains("Canvas/MenuScene/FieldGuide/AccountPage/RightPage/AutoUpdateAvatarToggle/AutoUpdateAvatarCheckmark: [ticked]", Lines("AccountPage"));
        }

        // The multiplayer page's friends' grid, as FieldGuideMultiplayer fills it: the friend's button under the page, its
        // name on it, no stray copy at the top of the scene.
        private static void InFriendsGrid(string name)
        {
            // No screen line may start with the clone's name, which would be a copy at the top of
            // the scene; the clone under Multiplayer must carry the name in its TMP text.
            Assert.DoesNotContain(HostProgram.Screen().Split('\n'), l => l.StartsWith("FriendTemplate(Clone)"));
            Assert.Equal(name, GameObject.Find("Multiplayer/FriendTemplate(Clone)/Friend/PlayerName").GetComponent<TMPro.TMP_Text>().text);
        }

        [Fact]
        public void AnAddedFriendJoinsTheMultiplayerFriendsGridAtOnceAndAtTheNextStart()
        {
            string friendName = Unique("Fg");
            Register(NewDataDirectory(), friendName, friendName + "@example.com").Logout();
            string data = NewDataDirectory();
            Menu(data);
            // A search by name and an add; the grid shows the friend at once.
            Run("click FriendsTab", "wait 2", "type Searchbox " + friendName, "wait 1", "click ResultAddFriend", "wait 1");
            InFriendsGrid(friendName);
            // After a restart on the same data directory the friend must be in the grid again.
            Menu(data);
            InFriendsGrid(friendName);
        }
    }
}
