/*
 * Tests of the app's data layer against the shared test server, without the UI. They cover signing
 * in from stored secrets, the hub delivering messages as files, the chats list, and a record's
 * round trip through Insert, Fetch, Update, Query and Delete under several device cultures. They
 * also cover failures ending in ErrorMessage, the profanity filter and how member names show. Some
 * tests start a server of their own and point the global settings at it, putting the shared URL
 * back in finally.
 */
extern alias server;

using System.Globalization;
using JalsaLor.Maui.Model;
using JalsaLor.Maui.Resources.Translations;
using JalsaLor.Maui.Services;
using JalsaLor.Maui.ViewModel;
using JalsaLor.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Xunit;
using server::JalsaLor.Server;
using static JalsaLor.Common.Constants;

namespace JalsaLor.Tests
{
    [Collection("Server")]
    public class DataLayerTests
    {
        private readonly ServerFixture _server;

        public DataLayerTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Inserts a message as the Info's own member, sent now, with an empty flag.
        /// </summary>
        private static async Task SendAs(Info info, int groId, string text)
        {
            Message message = await Info.NewMessage(info);
            message.MesGroId = groId;
            message.MesFlag = string.Empty;
            message.MesSentTime = DateTime.UtcNow;
            message.MesMemId = info.MyMemberData.MyMember.MemId;
            message.MesText = text;
            Assert.True(await message.Insert(), message.ErrorMessage);
        }

        [Fact]
        public async Task InfoGetFromStoredSecretsLoadsMemberUnitGroupsAndSubscribes()
        {
            Info alice = await _server.SignedIn(2, "token-alice");

            Assert.Equal("Alice", alice.MyMemberData.MyMember.MemFirst);
            Assert.Equal("Troop 42", alice.MyMemberData.MyUnit.UniName);
            Assert.Subset(alice.MyMemberData.MySubscribeGroups.Keys.ToHashSet(), new HashSet<int> { 1, 2, 3, 4 });
            // MySubscribeGroups maps group ids to group names.
            Assert.Equal("Patrol Leaders", alice.MyMemberData.MySubscribeGroups[4]);

            string arrived = null;
            // Keeps only the file of the matching text, so other messages arriving meanwhile do
            // not end the wait.
            alice.FileArrivedRoutine = (file, dict) => arrived = dict["T"] == "Meeting moved to 7pm" ? file : arrived;
            Info bob = await _server.SignedIn(3, "token-bob");
            await SendAs(bob, 4, "Meeting moved to 7pm");

            await ServerFixture.WaitFor(() => arrived != null);
            // The file lands in group 4's folder and holds the text.
            Assert.StartsWith(ChatsViewModel.GetGroupFolder("4"), arrived);
            Assert.Contains("Meeting moved to 7pm", File.ReadAllText(arrived));
        }

        [Fact]
        public async Task AfterTheHubReconnectsByItselfTheGroupsAreHeardAgain()
        {
            // a server of its own that goes down and comes back at the same address
            var first = ServerHost.Create("http://127.0.0.1:0");
            await first.StartAsync();
            string url = first.Urls.Single();
            // Created now but started only after the first host stops, so the hub loses its
            // connection and then finds a server at the same address.
            var second = ServerHost.Create(url);
            JalsaLor.Common.Common.Settings.InitSettings(url + "/Mobile/");
            try
            {
                Info alice = await _server.SignedIn(2, "token-alice");
                string arrived = null;
                // Keeps the text of whatever reaches member 2's hub.
                alice.FileArrivedRoutine = (file, dict) => arrived = dict["T"];
                await first.StopAsync();
                await second.StartAsync();

                Info bob = await _server.SignedIn(3, "token-bob");
                for (int i = 0; i < 20 && arrived == null; i++) // until the hub is back: its second try is 2 seconds on
                {
                    // Sends again on each try until one is heard; 20 tries 500 ms apart, plus the
                    // time the sends take, allow about ten seconds.
                    await SendAs(bob, 4, "Back online");
                    await Task.Delay(500);
                }
                Assert.Equal("Back online", arrived);
            }
            finally
            {
                // Restores the shared server's URL for later tests, whatever the outcome.
                JalsaLor.Common.Common.Settings.InitSettings(_server.Url);
                await second.StopAsync();
            }
        }

        [Fact]
        public async Task ChatsListTheMembersGroupsWithTheirLastMessage()
        {
            Info carol = await _server.SignedIn(6, "token-carol");
            string arrived = null;
            // Waiting for member 6's hub to receive the message means it has reached the server
            // before the list is read.
            carol.FileArrivedRoutine = (file, dict) => arrived = dict["T"] == "Bring a flashlight" ? file : arrived;
            Info alice = await _server.SignedIn(2, "token-alice");
            await SendAs(alice, 3, "Bring a flashlight");
            await ServerFixture.WaitFor(() => arrived != null);

            // Built directly on member 6's Info, with no pages involved.
            var viewModel = new ChatsViewModel(new JalsaLorService(carol), carol);
            await viewModel.GetChatsAsync();

            // Among these three names the list keeps this order, and Patrol Leaders is absent for
            // member 6.
            Assert.Equal(new[] { "Moderators", "Spring Campout", "Troop 42" }, viewModel.Chats.Select(c => c.ChaName).Where(n => n is "Moderators" or "Spring Campout" or "Troop 42"));
            Assert.DoesNotContain(viewModel.Chats, c => c.ChaName == "Patrol Leaders");
            Chat campout = viewModel.Chats.Single(c => c.ChaGroId == 3);
            Assert.True(campout.ChaHasMessage);
            Assert.Equal("Bring a flashlight", campout.ChaLastMessagetext);
            Assert.Equal("Alice Parker", campout.ChaLastMessageUser);
            // The campout entry carries the last message's text and sender and is marked out of
            // sync with the disk.
            Assert.True(campout.ChaDiskOutOfSynch);
        }

        [Theory]
        [InlineData("")]
        [InlineData("de-DE")]
        [InlineData("th-TH")]
        public async Task BaseModelRoundTripKeepsDatesAfterNoonAndDecimals(string deviceCulture)
        {
            // Runs the same round trip under the invariant culture, German (comma decimals) and
            // Thai (Buddhist calendar by default), so no value may depend on the device's culture
            // format.
            CultureInfo.CurrentCulture = new CultureInfo(deviceCulture);
            Info alice = await _server.SignedIn(2, "token-alice");
            UnitEvent seeded = await Info.NewUnitEvent(alice);
            seeded.EveId = 2;
            Assert.True(await seeded.Fetch(), seeded.ErrorMessage);
            // Seeded event 2 is fetched first, and its evening time must come back unchanged.
            Assert.Equal(new DateTime(2027, 2, 11, 19, 0, 0), seeded.EveWhenDateTime);

            UnitEvent unitEvent = await Info.NewUnitEvent(alice);
            unitEvent.EveUniId = 1;
            unitEvent.EveTitle = "Canoe trip";
            // 13:45 and 00:30 test an hour after noon and one just after midnight, and 12.75 tests
            // the decimal separator.
            unitEvent.EveWhenDateTime = new DateTime(2027, 6, 5, 13, 45, 0);
            unitEvent.EveEndDateTime = new DateTime(2027, 6, 5, 0, 30, 0);
            unitEvent.EveCutoffDateTime = new DateTime(2027, 6, 1, 12, 0, 0);
            unitEvent.EveCost = 12.75m;
            Assert.True(await unitEvent.Insert(), unitEvent.ErrorMessage);
            // The server assigns an id past the seeded events and records member 2 as the last
            // updater.
            Assert.True(unitEvent.EveId > 3);
            Assert.Equal(2, unitEvent.EveLastUpdateUser);

            UnitEvent fetched = await Info.NewUnitEvent(alice);
            fetched.EveId = unitEvent.EveId;
            Assert.True(await fetched.Fetch(), fetched.ErrorMessage);
            Assert.Equal(new DateTime(2027, 6, 5, 13, 45, 0), fetched.EveWhenDateTime);
            Assert.Equal(new DateTime(2027, 6, 5, 0, 30, 0), fetched.EveEndDateTime);
            Assert.Equal(new DateTime(2027, 6, 1, 12, 0, 0), fetched.EveCutoffDateTime);
            // A reminder that was never set comes back null.
            Assert.Null(fetched.EveReminderDateTime1);
            Assert.Equal(12.75m, fetched.EveCost);

            fetched.EveTitle = "Canoe and kayak trip";
            Assert.True(await fetched.Update(), fetched.ErrorMessage);
            UnitEvent query = await Info.NewUnitEvent(alice);
            query.EveUniId = 1;
            // Queries events by the current value of EveUniId, 1; the updated title must be in the
            // result.
            Assert.True(await query.Query("EveUniId"), query.ErrorMessage);
            Assert.Contains(query.QueryList.Cast<UnitEvent>(), e => e.EveId == unitEvent.EveId && e.EveTitle == "Canoe and kayak trip");

            Group group = await Info.NewGroup(alice);
            group.GroUniId = 1;
            group.GroName = "Canoe crew";
            Assert.True(await group.Insert(), group.ErrorMessage);
            // A group inserted without an event keeps GroEveId null.
            Assert.Null(group.GroEveId);
            Assert.True(group.GroId > 4);

            Member members = await Info.NewMember(alice);
            // The Parents join with 4 returns two members, compared in sorted order.
            Assert.True(await members.Join(QueryJoins.Parents, 4), members.ErrorMessage);
            Assert.Equal(new[] { "Alice", "Bob" }, members.QueryList.Cast<Member>().Select(m => m.MemFirst).Order());

            Mimage image = await Info.NewMimage(alice);
            // The bytes are made from the culture name, so they differ for each case of the
            // theory, and the query below must find this image's own bytes.
            image.MimImage = System.Text.Encoding.Unicode.GetBytes("PNG" + deviceCulture);
            Assert.True(await image.Insert(), image.ErrorMessage);
            Assert.True(await image.Query("MimId"), image.ErrorMessage);
            Assert.Equal(image.MimImage, image.QueryList.Cast<Mimage>().Single(m => m.MimId == image.MimId).MimImage);

            Assert.True(await fetched.Delete(), fetched.ErrorMessage);
            // Fetch after Delete fails, with the server's not-found text in ErrorMessage.
            Assert.False(await fetched.Fetch());
            Assert.Equal("Request failed: UnitEvent not found", fetched.ErrorMessage);
        }

        [Fact]
        public async Task BaseModelCallsThatCannotBeServedEndWithAnErrorMessage()
        {
            // A Member built from a token alone, with MemId and MyMemId set, can fetch without an
            // Info.
            Member tokenOnly = new Member("token-alice") { MemId = 2, MyMemId = 2 };
            Assert.True(await tokenOnly.Fetch(), tokenOnly.ErrorMessage);
            Assert.Equal("Alice", tokenOnly.MemFirst);

            Info alice = await _server.SignedIn(2, "token-alice");
            WebApplication unavailable = WebApplication.Create();
            unavailable.Urls.Add("http://127.0.0.1:0");
            // A local server that answers every POST to /Mobile with 503.
            unavailable.MapPost("/Mobile", () => Results.StatusCode(StatusCodes.Status503ServiceUnavailable));
            await unavailable.StartAsync();
            JalsaLor.Common.Common.Settings.InitSettings(unavailable.Urls.First() + "/Mobile/");
            try
            {
                Member member = await Info.NewMember(alice);
                member.MemId = 2;
                Task<bool> fetch = member.Fetch();
                // The fetch must finish within 30 seconds rather than hang, and it then reports
                // the unavailable text.
                Assert.Same(fetch, await Task.WhenAny(fetch, Task.Delay(TimeSpan.FromSeconds(30))));
                Assert.False(await fetch);
                Assert.Equal("JalsaLor server is currently unavailable, please try later", member.ErrorMessage);
            }
            finally
            {
                JalsaLor.Common.Common.Settings.InitSettings(_server.Url);
                await unavailable.StopAsync();
            }
        }

        [Fact]
        public void ProfanityFilterRules()
        {
            // Null and clean text give an empty string; a hit returns the word in lower case, e.g.
            // Damn gives damn.
            Assert.Equal(string.Empty, ProfanityFilter.CheckMessage(null));
            Assert.Equal(string.Empty, ProfanityFilter.CheckMessage("Hello, see you at the campout"));
            Assert.Equal("damn", ProfanityFilter.CheckMessage("Damn, it rained"));
            Assert.Equal("butt", ProfanityFilter.CheckMessage("a pain in the butt"));
            // "buttons" is not flagged, yet "hellfire" gives hell. A capitalised Dick before a
            // surname and bastard before file are not flagged either, while "don't be a dick" and
            // "you bastard" are.
            Assert.Equal(string.Empty, ProfanityFilter.CheckMessage("the buttons are blue"));
            Assert.Equal("hell", ProfanityFilter.CheckMessage("what the hellfire"));
            Assert.Equal(string.Empty, ProfanityFilter.CheckMessage("Dick Smith drives"));
            Assert.Equal("dick", ProfanityFilter.CheckMessage("don't be a dick"));
            Assert.Equal(string.Empty, ProfanityFilter.CheckMessage("the bastard file is damaged"));
            Assert.Equal("bastard", ProfanityFilter.CheckMessage("you bastard"));
        }

        [Fact]
        public async Task AYouthSeesAnAdultAsTitleAndLastName()
        {
            Info penny = await _server.SignedIn(4, "token-penny");
            var service = new JalsaLorService(penny);

            // A youth viewer sees adult 2 as title and last name and youth 5 by full name; id 1
            // shows as the Reminder resource.
            Assert.Equal("Mrs. Parker", await service.GetMemberName(2));
            Assert.Equal("Pete Parker", await service.GetMemberName(5));
            Assert.Equal(AppResources.Reminder, await service.GetMemberName(1));

            Info alice = await _server.SignedIn(2, "token-alice");
            // An adult viewer sees another adult by full name.
            Assert.Equal("Bob Parker", await new JalsaLorService(alice).GetMemberName(3));
        }

        [Fact]
        public async Task UnitNamesThatCannotBeFetchedComeBackEmpty()
        {
            // no names read yet, and the fetch refused
            Info carol = await _server.SignedIn(6, "token-carol");
            // A wrong token makes the server refuse the fetch.
            carol.MyMemberData.MyMember.MemToken = "not-carols-token";
            var service = new JalsaLorService(carol);

            // Both argument values give an empty result rather than an error.
            Assert.Empty(await service.GetUnitNames(true));
            Assert.Empty(await service.GetUnitNames(null));
        }
    }
}
