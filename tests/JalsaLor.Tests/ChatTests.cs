/*
 * End-to-end chat tests. Each one stores groups and messages on the shared test server through the
 * app's own data layer, then starts the app signed in as a member, opens a group's chat page and
 * acts on it through AppDriver. Results are checked in the views shown, in the group's message
 * files on disk and in the server's store. Other members act through in-process Info objects whose
 * FileArrivedRoutine reports what their hub receives.
 */
extern alias server;

using JalsaLor.Common;
using JalsaLor.Maui.Model;
using JalsaLor.Maui.Resources.Translations;
using JalsaLor.Maui.View;
using JalsaLor.Maui.ViewModel;
using JalsaLor.Models;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Storage;
using Xunit;
using ServerGroupMember = server::JalsaLor.Models.GroupMember;
using ServerMember = server::JalsaLor.Models.Member;
using ServerMessage = server::JalsaLor.Models.Message;

namespace JalsaLor.Tests
{
    /// <summary>
    /// Shares one ServerFixture with every class in the "Server" collection, and xUnit runs the
    /// tests of one collection one after another; these tests change global settings and
    /// preferences.
    /// </summary>
    [Collection("Server")]
    public class ChatTests
    {
        private readonly ServerFixture _server;

        public ChatTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Groups of Alice's unit with Alice and the adults given, stored through the app's data layer. All the infos of a test
        /// share this device's folder: one signed in before the groups exist stands for another device (its hub leaves them alone)
        /// </summary>
        private async Task<int[]> StoreGroups(string[] names, params int[] memIds)
        {
            Info alice = await _server.SignedIn(2, "token-alice");
            var ids = new List<int>();
            foreach (string name in names)
            {
                // Every group goes into unit 1, and member 2 is joined ahead of the given ids:
                // names {"Cooks", "Drivers"} with memIds {6} give two groups, each joined by 2 and
                // then 6.
                Group group = await Info.NewGroup(alice);
                group.GroUniId = 1;
                group.GroName = name;
                Assert.True(await group.Insert(), group.ErrorMessage);
                foreach (int memId in memIds.Prepend(2))
                {
                    GroupMember member = await Info.NewGroupMember(alice);
                    Assert.True(await member.Join(Constants.QueryJoins.InsertGroupAdultMember, group.GroId, memId, 0, 2), member.ErrorMessage);
                }
                // GroId is read after Insert has filled it in; the ids come back in the order of
                // the names.
                ids.Add(group.GroId);
            }
            return ids.ToArray();
        }

        private async Task<int> StoreGroup(string name, params int[] memIds)
        {
            return (await StoreGroups(new[] { name }, memIds))[0];
        }

        private static async Task Send(Info info, int groId, string text, DateTime sent)
        {
            Message message = await Info.NewMessage(info);
            message.MesGroId = groId;
            message.MesFlag = string.Empty;
            // The sent time is the caller's, so tests can order messages, e.g. one sent two
            // minutes ago and one sent one minute ago.
            message.MesSentTime = sent;
            message.MesMemId = info.MyMemberData.MyMember.MemId;
            message.MesText = text;
            Assert.True(await message.Insert(), message.ErrorMessage);
        }

        /// <summary>
        /// A later start of the app as the member, then a tap on the group in Chats: its ChatPage built and listening
        /// </summary>
        private async Task<AppDriver> OpenChat(int memId, string token, int groId)
        {
            // Stores sign-in secrets with normal status for the member, so the AppDriver built
            // next starts already signed in and lands on ChatsPage.
            await Info.SetAppSecrets(Info.AppSecrets.AppStatusNormal, memId, new DateTime(2030, 1, 1), token);
            var app = new AppDriver(_server.Url);
            var chats = (ChatsViewModel)app.WaitForPage<ChatsPage>().BindingContext;
            // Waits for the list to finish loading and to hold the group, because Single in the
            // tap below would throw on a missing entry.
            app.WaitFor(() => chats.IsNotBusy && chats.Chats.Any(c => c.ChaGroId == groId));
            app.Do(() => chats.GoToDetailsCommand.Execute(chats.Chats.Single(c => c.ChaGroId == groId)));
            app.WaitForPage<ChatPage>();
            var info = (Info)app.App.Services.GetService(typeof(Info));
            // The chat page installs its FileArrivedRoutine on the shared Info; waiting for it
            // keeps a test from sending before the page hears arrivals.
            app.WaitFor(() => info.FileArrivedRoutine != null);
            return app;
        }

        /// <summary>
        /// The messages on the chat page: sender and text
        /// </summary>
        private static List<(string Sender, string Text)> Shown(AppDriver app)
        {
            // Each message is a VerticalStackLayout inside Vsl. The sender is the first Label of
            // its first child layout, and the text is its last Label. Read on the app's thread
            // through AppHost.Invoke.
            return AppHost.Invoke(() => app.View<StackLayout>("Vsl").Children.OfType<VerticalStackLayout>()
                .Select(m => (((Layout)m[0]).OfType<Label>().First().Text, m.OfType<Label>().Last().Text)).ToList());
        }

        private static void Type(AppDriver app, string text)
        {
            app.Do(() => app.View<Editor>("myChatMessage").Text = text);
            Assert.True(app.View<Button>("sendButton").IsEnabled);
            app.Do(() => app.View<Button>("sendButton").SendClicked());
        }

        [Fact]
        public async Task AMessageSentThroughThePageReachesASecondMembersHubAndFile()
        {
            int groId = await StoreGroup("Chat Relay", 3);
            Info bob = await _server.SignedIn(3, "token-bob");
            Dictionary<string, string> arrived = null;
            string arrivedFile = null;
            // Records the file path and the field dictionary that the hub hands to member 3's
            // Info.
            bob.FileArrivedRoutine = (file, dict) => (arrivedFile, arrived) = (file, dict);
            AppDriver app = await OpenChat(2, "token-alice", groId);

            Type(app, "Tents go up at five");

            await ServerFixture.WaitFor(() => arrived != null);
            // Field O carries the sender's member id as text, and field T carries the message
            // text.
            Assert.Equal(("2", "Tents go up at five"), (arrived["O"], arrived["T"]));
            Assert.Equal(ChatsViewModel.GetGroupFolder(groId.ToString()), Path.GetDirectoryName(arrivedFile));
            await ServerFixture.WaitFor(() => File.ReadAllText(arrivedFile).Contains("Tents go up at five"));
            // The editor is emptied after a send that succeeds.
            Assert.Equal(string.Empty, app.View<Editor>("myChatMessage").Text);
        }

        [Fact]
        public async Task AnotherMembersMessageShowsAtOnceAndOneForAnotherGroupMarksItInChats()
        {
            // Signing in before StoreGroups runs is what makes this Info a separate device;
            // swapping the two calls changes that.
            Info carol = await _server.SignedIn(6, "token-carol");
            int[] groIds = await StoreGroups(new[] { "Cooks", "Drivers" }, 6);
            AppDriver app = await OpenChat(2, "token-alice", groIds[0]);

            await Send(carol, groIds[0], "Pancakes on Sunday", DateTime.UtcNow);
            // A message to the open group appears on the page without the page being left.
            app.WaitFor(() => Shown(app).Contains(("Carol Nguyen", "Pancakes on Sunday")));
            await Send(carol, groIds[1], "Two vans are booked", DateTime.UtcNow);
            var chat = (ChatViewModel)app.Page.BindingContext;
            // A message for the other group sets ChaDiskOutOfSynch on that group's entry in the
            // page's ChatList.
            app.WaitFor(() => chat.ChatList.Single(c => c.ChaGroId == groIds[1]).ChaDiskOutOfSynch);

            AppHost.GoBack();
            var chats = (ChatsViewModel)app.WaitForPage<ChatsPage>().BindingContext;
            // Back on Chats the list reloads; waiting for ChaHasMessage on the second group avoids
            // reading the list before that load ends.
            app.WaitFor(() => chats.IsNotBusy && chats.Chats.Any(c => c.ChaGroId == groIds[1] && c.ChaHasMessage));
            Chat drivers = chats.Chats.Single(c => c.ChaGroId == groIds[1]);
            // The second group shows the last sender and text and stays marked out of sync, while
            // the opened group is not marked.
            Assert.Equal(("Carol Nguyen", "Two vans are booked", true), (drivers.ChaLastMessageUser, drivers.ChaLastMessagetext, drivers.ChaDiskOutOfSynch));
            Assert.False(chats.Chats.Single(c => c.ChaGroId == groIds[0]).ChaDiskOutOfSynch);
        }

        [Fact]
        public async Task ABadWordIsRefusedAndNothingIsSent()
        {
            int groId = await StoreGroup("Clean Talk", 3);
            AppDriver app = await OpenChat(2, "token-alice", groId);

            Type(app, "What the hell happened?");

            // The alert gives the offending word as its message; the text stays in the editor, and
            // the server stores no message for the group.
            app.WaitFor(() => app.Alerts.Any(a => a.Title == AppResources.UnacceptableTextInMessage && a.Message == "hell"));
            Assert.Equal("What the hell happened?", app.View<Editor>("myChatMessage").Text);
            Assert.DoesNotContain(_server.Store.All<ServerMessage>(), m => m.MesGroId == groId);
        }

        [Fact]
        public async Task AChatMasterDeletesAMessageAndItDisappearsFromTheGroupFolder()
        {
            Info bob = await _server.SignedIn(3, "token-bob");
            int groId = await StoreGroup("Delete Drill", 3);
            // Two messages from member 3, two minutes old and one minute old, are sent before
            // member 2 opens the chat.
            await Send(bob, groId, "Oops, wrong group", DateTime.UtcNow.AddMinutes(-2));
            await Send(bob, groId, "Tents are in the shed", DateTime.UtcNow.AddMinutes(-1));
            AppDriver app = await OpenChat(2, "token-alice", groId);
            string folder = ChatsViewModel.GetGroupFolder(groId.ToString());
            // Each message is its own file in the group folder; the file holding the first text is
            // the one to delete.
            string file = Directory.GetFiles(folder).Single(f => File.ReadAllText(f).Contains("Oops, wrong group"));

            // Queued before the tap, so the confirmation alert is answered Yes.
            app.Answer(AppResources.Yes);
            app.Do(() =>
            {
                // A message's layout carries its file name as ClassId, which is how the tap
                // reaches the right message.
                var message = app.View<StackLayout>("Vsl").Children.OfType<VerticalStackLayout>().Single(m => m.ClassId == Path.GetFileName(file));
                message.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(message);
            });

            Assert.Contains(app.Alerts, a => a.Title == AppResources.DeleteThisMessage1);
            // Deleting posts a message flagged P whose text is the deleted file's name, and the
            // original message ends up flagged D.
            await ServerFixture.WaitFor(() => _server.Store.All<ServerMessage>().Any(m => m.MesGroId == groId && m.MesFlag == "P" && m.MesText == Path.GetFileName(file)));
            // the page rebuilds for the delete and for each message the hub brings: the other message shows once
            await Task.Delay(500);
            Assert.False(File.Exists(file));
            Assert.Equal(new[] { ("Bob Parker", "Tents are in the shed") }, Shown(app));
            Assert.Equal("D", _server.Store.All<ServerMessage>().Single(m => m.MesGroId == groId && m.MesText == "Oops, wrong group").MesFlag);
        }

        [Fact]
        public async Task AMemberMayDeleteOnlyAnOwnMessage()
        {
            Info alice = await _server.SignedIn(2, "token-alice");
            Info bob = await _server.SignedIn(3, "token-bob");
            int groId = await StoreGroup("Own Delete", 3);
            await Send(alice, groId, "Alice's note", DateTime.UtcNow.AddMinutes(-2));
            await Send(bob, groId, "Bob's note", DateTime.UtcNow.AddMinutes(-1));
            AppDriver app = await OpenChat(3, "token-bob", groId);

            app.Do(() =>
            {
                var messages = app.View<StackLayout>("Vsl").Children.OfType<VerticalStackLayout>().ToList();
                Assert.Equal(2, messages.Count);
                // A message can be deleted only if its layout has a tap recognizer; for member 3
                // that is its own note and not member 2's.
                bool Deletable(string text) => messages.Single(m => m.OfType<Label>().Last().Text == text).GestureRecognizers.OfType<TapGestureRecognizer>().Any();
                Assert.True(Deletable("Bob's note"));
                Assert.False(Deletable("Alice's note"));
            });
        }

        [Fact]
        public async Task AMemberOnModerationSendsIntoTheModeratorsGroupAndIsToldOnce()
        {
            // Ed is on moderation; his token is whatever his last sign-in gave him
            string token = _server.Store.All<ServerMember>().Single(m => m.MemId == 8).MemToken;
            // Removes any value stored under this key, so an earlier run cannot change whether the
            // OnModeration alert appears.
            Preferences.Default.Remove("JalsaLorModerated");
            // Opens group 1, yet the sends below are stored in group 2, with group 1 kept as
            // MesModGroId.
            AppDriver app = await OpenChat(8, token, 1);

            Type(app, "May I bring my dog?");
            app.WaitFor(() => app.Alerts.Any(a => a.Title == AppResources.OnModeration));
            Type(app, "He is very calm.");
            await ServerFixture.WaitFor(() => _server.Store.All<ServerMessage>().Any(m => m.MesText == "He is very calm."));

            List<ServerMessage> sent = _server.Store.All<ServerMessage>().Where(m => m.MesMemId == 8 && (m.MesText == "May I bring my dog?" || m.MesText == "He is very calm.")).ToList();
            Assert.All(sent, m => Assert.Equal((2, 1), (m.MesGroId, m.MesModGroId)));
            Assert.Equal(2, sent.Count);
            // Both texts were sent, but the OnModeration alert appeared only once.
            Assert.Single(app.Alerts, a => a.Title == AppResources.OnModeration);
        }

        [Fact]
        public async Task AYouthUnder12HasNoEntryAndSeesAdultsByTitleAndLastName()
        {
            // Pete is 10
            AppDriver app = await OpenChat(5, "token-pete", 1);

            // The welcome message appears once the page has loaded its messages.
            app.WaitFor(() => Shown(app).Any(m => m.Text == "Welcome to the Troop 42 chat!"));
            // Member 5 gets no entry box and so cannot write.
            Assert.False(app.View<Border>("ChatEntry").IsVisible);
            // To this member, the adult sender shows as title and last name.
            Assert.Equal("Mrs. Parker", Shown(app).First(m => m.Text == "Welcome to the Troop 42 chat!").Sender);
        }

        [Fact]
        public async Task ScrollingToTheTopLoadsTheOlderPageIntoTheFolder()
        {
            Info bob = await _server.SignedIn(3, "token-bob");
            int groId = await StoreGroup("Long Story", 3);
            // Three messages one day apart after a fixed start: Part i is sent at start plus i
            // days.
            DateTime start = new DateTime(2026, 3, 1, 15, 0, 0);
            foreach (int i in new[] { 1, 2, 3 })
            {
                await Send(bob, groId, "Part " + i, start.AddDays(i));
            }
            // Limits the page to the two newest messages; the key is removed in finally, so later
            // tests get the default count.
            Preferences.Default.Set("JalsaLorMessageCount", 2);
            try
            {
                AppDriver app = await OpenChat(2, "token-alice", groId);
                app.WaitFor(() => Shown(app).Count == 2);
                Assert.Equal(new[] { "Part 2", "Part 3" }, Shown(app).Select(m => m.Text));

                // a rebuild that fails (the control file cannot be written as a message arrives) leaves scrolling working
                string controlFile = Path.Combine(ChatsViewModel.GetGroupFolder(groId.ToString()), "ControlFile.txt");
                // The file's text is kept, and a directory under its name then makes writing the
                // file fail. The rebuild that Part 4 triggers therefore ends in an Error alert,
                // and the file is put back afterwards.
                string kept = File.ReadAllText(controlFile);
                File.Delete(controlFile);
                Directory.CreateDirectory(controlFile);
                await Send(bob, groId, "Part 4", DateTime.UtcNow);
                app.WaitFor(() => app.Alerts.Any(a => a.Title == AppResources.Error));
                Directory.Delete(controlFile);
                File.WriteAllText(controlFile, kept);

                // Reports a scroll to offset 0, 0, the top, which loads the older page.
                app.Do(() => app.View<ScrollView>("ChatScrollView").SendScrolled(0, 0));

                app.WaitFor(() => Shown(app).Any(m => m.Text == "Part 1"));
                Assert.Equal(new[] { "Part 1", "Part 2", "Part 3" }, Shown(app).Select(m => m.Text).Take(3));
                // The control file now holds Part 1's sent time, start plus one day, in round-trip
                // O format: the oldest message loaded.
                Assert.Contains(start.AddDays(1).ToString("O"), File.ReadAllText(controlFile));
            }
            finally
            {
                Preferences.Default.Remove("JalsaLorMessageCount");
            }
        }

        [Fact]
        public async Task AnAdultLeavingIsWarnedWhenTooFewAdultsRemainAndChatsRefresh()
        {
            int groId = await StoreGroup("Short Handed", 3);
            AppDriver app = await OpenChat(2, "token-alice", groId);

            // Queues two Yes answers for the alerts that leaving raises; one of them is the
            // too-few-adults warning checked below.
            app.Answer(AppResources.Yes);
            app.Answer(AppResources.Yes);
            app.Do(() => app.Page.ToolbarItems.Single(t => t.Text == "Leave").Activate());

            var chats = (ChatsViewModel)app.WaitForPage<ChatsPage>().BindingContext;
            // Chats reloads without the group that was left; Count > 0 keeps an empty list that is
            // still loading from passing the check.
            app.WaitFor(() => chats.IsNotBusy && chats.Chats.Count > 0 && chats.Chats.All(c => c.ChaGroId != groId));
            Assert.Contains(app.Alerts, a => a.Message == AppResources.ThisGroupWillBecome.Replace("adult", "2 adult"));
            // On the server only member 3 remains in the group.
            Assert.Equal(new[] { 3 }, _server.Store.All<ServerGroupMember>().Where(m => m.GrmGroId == groId).Select(m => m.GrmMemId));
        }
    }
}
