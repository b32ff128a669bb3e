/*
 * Drives the app against the shared test server to check group management as member 2. It covers
 * creating groups with adults and a youth, finishing a save cut off by a lost connection, the
 * unit's minimum of adults, renaming with read-only changes, a group made for an upcoming event,
 * and deletion after confirmation. Tests work through toolbar items, named views and popups on
 * GroupsPage and GroupPage, then check rows in the server's store. IAsyncLifetime records the
 * group ids present before each test and deletes any new ones afterwards, so the groups other
 * tests in the collection rely on stay as they were. Confirmations are answered ahead with
 * app.Answer before the tool that asks.
 */
extern alias server;

using CommunityToolkit.Maui.Views;
using JalsaLor.Common;
using JalsaLor.Maui.Model;
using JalsaLor.Maui.Resources.Translations;
using JalsaLor.Maui.View;
using JalsaLor.Maui.ViewModel;
using JalsaLor.Models;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;
using Xunit;
using ServerGroup = server::JalsaLor.Models.Group;
using ServerGroupMember = server::JalsaLor.Models.GroupMember;

namespace JalsaLor.Tests
{
    /// <summary>
    /// Shares the one ServerFixture with the other "Server" tests, which xUnit runs one after
    /// another.
    /// </summary>
    [Collection("Server")]
    public class GroupTests : IAsyncLifetime
    {
        private readonly ServerFixture _server;
        /// <summary>
        /// Holds the ids of groups in the store when the test began; any group outside this set is
        /// deleted in DisposeAsync.
        /// </summary>
        private HashSet<int> _groupsBefore;

        public GroupTests(ServerFixture server)
        {
            _server = server;
        }

        public Task InitializeAsync()
        {
            // xUnit calls this after the constructor and before the test, so the snapshot excludes
            // whatever the test creates.
            _groupsBefore = _server.Store.All<ServerGroup>().Select(g => g.GroId).ToHashSet();
            return Task.CompletedTask;
        }

        /// <summary>
        /// The groups a test made go again: the seeded members' groups stay as the other tests expect them
        /// </summary>
        public async Task DisposeAsync()
        {
            Info alice = await _server.SignedIn(2, "token-alice");
            // Groups present before the test are left alone.
            foreach (ServerGroup made in _server.Store.All<ServerGroup>().Where(g => !_groupsBefore.Contains(g.GroId)))
            {
                Group group = await Info.NewGroup(alice);
                // Delete needs only the id, so no fetch is done first.
                group.GroId = made.GroId;
                Assert.True(await group.Delete(), group.ErrorMessage);
            }
        }

        /// <summary>
        /// A later start as Alice (a chat master), on Groups with the unit's groups listed
        /// </summary>
        private async Task<(AppDriver App, GroupsViewModel Groups)> StartAliceOnGroups()
        {
            await Info.SetAppSecrets(Info.AppSecrets.AppStatusNormal, 2, new DateTime(2030, 1, 1), "token-alice");
            var app = new AppDriver(_server.Url);
            app.WaitForPage<ChatsPage>();
            // A relative route by page name pushes GroupsPage onto the current stack.
            app.Do(() => _ = Shell.Current.GoToAsync(nameof(GroupsPage)));
            var groups = (GroupsViewModel)app.WaitForPage<GroupsPage>().BindingContext;
            // The wait relies on the unit having at least one group.
            app.WaitFor(() => groups.Groups.Count > 0 && groups.IsNotBusy);
            return (app, groups);
        }

        /// <summary>
        /// Taps the named group on Groups: GroupPage on screen with its members listed
        /// </summary>
        private static GroupViewModel OpenGroup(AppDriver app, GroupsViewModel groups, string name)
        {
            // The list may still be loading or refreshing, so the wait lasts until the named group
            // is present and the model is idle.
            app.WaitFor(() => groups.IsNotBusy && groups.Groups.Any(g => g.GroName == name));
            app.Do(() => groups.GoToDetailsCommand.Execute(groups.Groups.Single(g => g.GroName == name)));
            var model = (GroupViewModel)app.WaitForPage<GroupPage>().BindingContext;
            // Only works for a group with at least one adult member.
            app.WaitFor(() => model.AdultMembers.Count > 0 && model.IsNotBusy);
            return model;
        }

        /// <summary>
        /// A group of Alice's unit with the adults given (none read-only), stored through the app's data layer
        /// </summary>
        private async Task<int> StoreGroup(string name, params int[] memIds)
        {
            Info alice = await _server.SignedIn(2, "token-alice");
            Group group = await Info.NewGroup(alice);
            group.GroUniId = 1;
            group.GroName = name;
            Assert.True(await group.Insert(), group.ErrorMessage);
            foreach (int memId in memIds)
            {
                GroupMember member = await Info.NewGroupMember(alice);
                // Each memId joins the new group through the adult-member join; the summary has
                // them all stored as writable.
                Assert.True(await member.Join(Constants.QueryJoins.InsertGroupAdultMember, group.GroId, memId, 0, 2), member.ErrorMessage);
            }
            return group.GroId;
        }

        private static TPopup WaitForPopup<TPopup>(AppDriver app) where TPopup : Popup
        {
            // Popup.Open is polled until its last entry is the wanted type, so an earlier popup
            // does not satisfy the wait. The cast then runs on the UI thread.
            app.WaitFor(() => Popup.Open.LastOrDefault() is TPopup);
            return AppHost.Invoke(() => (TPopup)Popup.Open.Last());
        }

        /// <summary>
        /// In PopupGroupMembers: ticks the members named (and read-only for those in readOnly), then its Save
        /// </summary>
        private static void ChooseMembers(AppDriver app, string[] names, params string[] readOnly)
        {
            PopupGroupMembers popup = WaitForPopup<PopupGroupMembers>(app);
            app.Do(() =>
            {
                foreach (string name in names)
                {
                    // A member's label has as its parent the row holding that member's check box
                    // and read-only switch. Single throws if a name is shown twice.
                    var row = (Layout)popup.Descendants().OfType<Label>().Single(l => l.Text == name).Parent;
                    row.Children.OfType<CheckBox>().Single().IsChecked = true;
                    // The switch is set on every ticked row: on only for names in readOnly, and
                    // off for all the others.
                    row.Children.OfType<Switch>().Single().IsToggled = readOnly.Contains(name);
                }
                // The first ImageButton in the popup is taken as its Save.
                popup.Descendants().OfType<ImageButton>().First().SendClicked();
            });
        }

        private static void Tool(AppDriver app, string text)
        {
            // First, not Single, is used, so a duplicate toolbar text takes the earliest item.
            app.Do(() => app.Page.ToolbarItems.First(t => t.Text == text).Activate());
        }

        private List<ServerGroupMember> MembersOf(int groId)
        {
            return _server.Store.All<ServerGroupMember>().Where(m => m.GrmGroId == groId).ToList();
        }

        [Fact]
        public async Task ANewGroupIsSavedWithTwoAdultsAndAYouthWhoseParentsAreCopiedIn()
        {
            // Carol's app is running: she is told through the hub and her groups refresh
            Info carol = await _server.SignedIn(6, "token-carol");
            (AppDriver app, _) = await StartAliceOnGroups();

            app.Answer(AppResources.No); // not a group for an event
            Tool(app, AppResources.Add);
            var model = (GroupViewModel)app.WaitForPage<GroupPage>().BindingContext;
            // The IsTheNewGroup alert confirms the page opened for a new group.
            app.WaitFor(() => app.Alerts.Any(a => a.Message == AppResources.IsTheNewGroup));
            app.Do(() => app.View<Entry>("GroupNameEntry").Text = "Campfire Crew");
            app.Do(() => app.View<ImageButton>("AddAdultButton").SendClicked());
            // Member 6 is chosen writable and the other adult read-only.
            ChooseMembers(app, new[] { "Carol Nguyen", "Ed Ramos" }, "Ed Ramos");
            app.WaitFor(() => model.AdultMembers.Count == 2 && model.IsNotBusy);
            app.Do(() => app.View<ImageButton>("AddYouthButton").SendClicked());
            ChooseMembers(app, new[] { "Penny Parker" });
            app.WaitFor(() => model.YouthMembers.Count == 1 && model.IsNotBusy);
            Tool(app, AppResources.Save);

            app.WaitForPage<GroupsPage>();
            ServerGroup saved = _server.Store.All<ServerGroup>().Single(g => g.GroName == "Campfire Crew");
            // Penny's parents Alice and Bob came in with her, read-only
            Dictionary<int, bool> members = MembersOf(saved.GroId).ToDictionary(m => m.GrmMemId, m => m.GrmReadonly);
            // There are five rows: the two adults chosen, the youth, and that youth's parents 2
            // and 3, which the app adds.
            Assert.Equal(new[] { 2, 3, 4, 6, 8 }, members.Keys.Order());
            // Members 2, 3 and 8 are read-only, namely the parents and the adult ticked read-only.
            // Members 4 and 6 are writable, so the youth is member 4.
            Assert.True(members[2] && members[3] && members[8]);
            Assert.False(members[4] || members[6]);
            // The fixture's static WaitFor polls member 6's own session until the hub's push adds
            // the new group to it.
            await ServerFixture.WaitFor(() => carol.MyMemberData.MySubscribeGroups.ContainsKey(saved.GroId));
        }

        [Fact]
        public async Task ANewGroupWhoseSaveStoppedAtItsMembersGetsThemAtTheNextSave()
        {
            (AppDriver app, _) = await StartAliceOnGroups();
            app.Answer(AppResources.No);
            Tool(app, AppResources.Add);
            var model = (GroupViewModel)app.WaitForPage<GroupPage>().BindingContext;
            app.WaitFor(() => app.Alerts.Any(a => a.Message == AppResources.IsTheNewGroup));
            app.Do(() => app.View<Entry>("GroupNameEntry").Text = "Lantern Crew");
            app.Do(() => app.View<ImageButton>("AddAdultButton").SendClicked());
            // Both adults are writable in this test.
            ChooseMembers(app, new[] { "Carol Nguyen", "Ed Ramos" });
            app.WaitFor(() => model.AdultMembers.Count == 2 && model.IsNotBusy);
            app.Do(() => app.View<ImageButton>("AddYouthButton").SendClicked());
            ChooseMembers(app, new[] { "Penny Parker" });
            app.WaitFor(() => model.YouthMembers.Count == 1 && model.IsNotBusy);
            try
            {
                // the group goes to the server, then the server is out of reach
                app.Do(() =>
                {
                    app.Page.ToolbarItems.First(t => t.Text == AppResources.Save).Activate();
                    // The URL is switched in the same UI-thread step, right after Activate starts
                    // the save. The group insert reaches the server, but the later requests go to
                    // a port with nothing listening.
                    JalsaLor.Common.Common.Settings.InitSettings("http://127.0.0.1:1/Mobile/");
                });
                // The save ends with an ApplicationError alert and an idle model, and the page
                // stays open.
                app.WaitFor(() => app.Alerts.Any(a => a.Title == AppResources.ApplicationError) && model.IsNotBusy);
            }
            finally
            {
                // The finally block restores the URL even if the wait times out, so later tests
                // are not left with the dead address.
                JalsaLor.Common.Common.Settings.InitSettings(_server.Url);
            }
            int groId = _server.Store.All<ServerGroup>().Single(g => g.GroName == "Lantern Crew").GroId;
            // The group row exists but has no members yet.
            Assert.Empty(MembersOf(groId));

            // A second Save on the same page adds the five member rows to the group already
            // stored.
            Tool(app, AppResources.Save);
            app.WaitForPage<GroupsPage>();
            Assert.Equal(new[] { 2, 3, 4, 6, 8 }, MembersOf(groId).Select(m => m.GrmMemId).Order());
        }

        [Fact]
        public async Task RemovingAnAdultBelowTheUnitsMinimumIsRefused()
        {
            // the unit requires 2 adults: of 3, one may go, the next may not
            int groId = await StoreGroup("Canoe Crew", 3, 6, 8);
            (AppDriver app, GroupsViewModel groups) = await StartAliceOnGroups();
            GroupViewModel model = OpenGroup(app, groups, "Canoe Crew");
            app.WaitFor(() => model.AdultMembers.Count == 3);

            // Each remove button carries its member's id in ClassId.
            ImageButton RemoveButton(int memId) =>
                app.View<ListView>("AdultsList").Descendants().OfType<ImageButton>().Single(b => b.ClassId == memId.ToString());

            // Removing member 8 from three adults leaves two, which the unit still allows.
            app.Do(() => RemoveButton(8).SendClicked());
            app.WaitFor(() => model.AdultMembers.Count == 2 && model.IsNotBusy);
            Assert.Equal(new[] { 3, 6 }, MembersOf(groId).Select(m => m.GrmMemId).Order());

            // Removing member 6 would leave one adult. The YouthProtectionRule alert refuses it,
            // and both the page and the store keep two.
            app.Do(() => RemoveButton(6).SendClicked());
            app.WaitFor(() => app.Alerts.Any(a => a.Title == AppResources.YouthProtectionRule));
            Assert.Equal(2, model.AdultMembers.Count);
            Assert.Equal(new[] { 3, 6 }, MembersOf(groId).Select(m => m.GrmMemId).Order());
        }

        [Fact]
        public async Task ARenameIsSavedWithTheReadOnlyChanges()
        {
            int groId = await StoreGroup("Rename Me", 3, 6);
            (AppDriver app, GroupsViewModel groups) = await StartAliceOnGroups();
            GroupViewModel model = OpenGroup(app, groups, "Rename Me");

            app.Do(() =>
            {
                // The name trims to 39 characters, and its first 30 are "Trail Builders and
                // Friends of ". That keeps a trailing space, because trimming happens before the
                // cut.
                app.View<Entry>("GroupNameEntry").Text = "  Trail Builders and Friends of the Troop  ";
                // The first check box in AdultsList is member 3's read-only box.
                app.View<ListView>("AdultsList").Descendants().OfType<CheckBox>().First().IsChecked = true; // Bob read-only
            });
            Tool(app, AppResources.Save);

            app.WaitForPage<GroupsPage>();
            // trimmed and cut to 30 characters
            Assert.Equal("Trail Builders and Friends of ", _server.Store.All<ServerGroup>().Single(g => g.GroId == groId).GroName);
            Assert.True(MembersOf(groId).Single(m => m.GrmMemId == 3).GrmReadonly);
            Assert.False(MembersOf(groId).Single(m => m.GrmMemId == 6).GrmReadonly);
            // GroupsPage's list picks up the new name once it is shown again.
            app.WaitFor(() => groups.Groups.Any(g => g.GroId == groId && g.GroName == "Trail Builders and Friends of "));
        }

        [Fact]
        public async Task ANewGroupForAnUpcomingEventIsNamedAfterItAndLinked()
        {
            Info alice = await _server.SignedIn(2, "token-alice");
            UnitEvent unitEvent = await Info.NewUnitEvent(alice);
            unitEvent.EveUniId = 1;
            unitEvent.EveTitle = "Klondike Derby on the Frozen Lake";
            unitEvent.EveWhere = "Lake";
            unitEvent.EveMeetAt = "Church";
            unitEvent.EveDescription = string.Empty;
            // The event is 50 days ahead with no cutoff, so it counts as upcoming and has no group
            // yet.
            unitEvent.EveWhenDateTime = DateTime.Today.AddDays(50).AddHours(9);
            unitEvent.EveEndDateTime = DateTime.Today.AddDays(50).AddHours(17);
            Assert.True(await unitEvent.Insert(), unitEvent.ErrorMessage);
            // The expected picker text is the start as "MMM d" in the current culture, then ": "
            // and the title. The app must build it the same way.
            string title = unitEvent.EveWhenDateTime.ToString("MMM d") + ": " + unitEvent.EveTitle;
            (AppDriver app, _) = await StartAliceOnGroups();

            // Yes answers that the new group is for an event, which brings up the event picker.
            app.Answer(AppResources.Yes);
            Tool(app, AppResources.Add);
            PopupSelectMember popup = WaitForPopup<PopupSelectMember>(app);
            app.Do(() =>
            {
                Picker picker = popup.Descendants().OfType<Picker>().Single();
                // Spring Campout has its group already
                Assert.DoesNotContain(picker.ItemsSource.Cast<string>(), e => e.EndsWith("Spring Campout"));
                // The event is selected by its exact text, so any difference in date format fails
                // here.
                picker.SelectedItem = title;
                popup.Descendants().OfType<ImageButton>().First().SendClicked();
            });
            var model = (GroupViewModel)app.WaitForPage<GroupPage>().BindingContext;
            app.WaitFor(() => model.HasEvent);
            Assert.Equal(title, model.EventTitle);
            // The title alone is 33 characters, so cutting the full text to 30 is always possible;
            // the entry shows that cut.
            Assert.Equal(title.Substring(0, 30), app.View<Entry>("GroupNameEntry").Text);
            Tool(app, AppResources.Save);

            app.WaitForPage<GroupsPage>();
            // The stored group links to the event by GroEveId, and its name is the cut text
            // trimmed.
            Assert.Equal(title.Substring(0, 30).Trim(), _server.Store.All<ServerGroup>().Single(g => g.GroEveId == unitEvent.EveId).GroName);
        }

        [Fact]
        public async Task DeleteAsksFirst()
        {
            int groId = await StoreGroup("Delete Me", 3, 6);
            (AppDriver app, GroupsViewModel groups) = await StartAliceOnGroups();
            OpenGroup(app, groups, "Delete Me");

            // No keeps the page open and the group stored.
            app.Answer(AppResources.No);
            Tool(app, AppResources.Delete);
            app.WaitFor(() => app.Alerts.Any(a => a.Message == AppResources.DeleteThisGroup));
            Assert.IsType<GroupPage>(app.Page);
            Assert.Contains(_server.Store.All<ServerGroup>(), g => g.GroId == groId);

            // Yes deletes the group and returns to GroupsPage; none of its member rows remain in
            // the store.
            app.Answer(AppResources.Yes);
            Tool(app, AppResources.Delete);
            app.WaitForPage<GroupsPage>();
            Assert.DoesNotContain(_server.Store.All<ServerGroup>(), g => g.GroId == groId);
            Assert.Empty(MembersOf(groId));
        }
    }
}
