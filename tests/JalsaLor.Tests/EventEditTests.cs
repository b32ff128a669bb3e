/*
 * End-to-end tests of the event editor. Each starts the app signed in as member 2 and moves the
 * Shell to the calendar. It then either adds an event or opens one stored beforehand through the
 * data layer, and fills or changes the EventEdit page and uses its toolbar. Results are checked in
 * the server's store and in the pages and alerts that follow.
 */
extern alias server;

using System.Windows.Input;
using JalsaLor.Maui.Model;
using JalsaLor.Maui.Resources.Translations;
using JalsaLor.Maui.View;
using JalsaLor.Maui.ViewModel;
using JalsaLor.Models;
using Microsoft.Maui.Controls;
using Xunit;
using ServerEvent = server::JalsaLor.Models.UnitEvent;
using ServerGroup = server::JalsaLor.Models.Group;
using ServerNeed = server::JalsaLor.Models.UnitEventNeed;
using ServerShift = server::JalsaLor.Models.UnitEventShift;

namespace JalsaLor.Tests
{
    [Collection("Server")]
    public class EventEditTests
    {
        private readonly ServerFixture _server;

        public EventEditTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// A later start as Alice (a chat master), on the calendar with its events loaded
        /// </summary>
        private async Task<(AppDriver App, UnitEventsViewModel Calendar)> StartAliceOnCalendar()
        {
            // Stored secrets make the new app start signed in as member 2; the Chats page comes
            // first, and the Shell is then sent to the events route.
            await Info.SetAppSecrets(Info.AppSecrets.AppStatusNormal, 2, new DateTime(2030, 1, 1), "token-alice");
            var app = new AppDriver(_server.Url);
            app.WaitForPage<ChatsPage>();
            // GoToAsync's task is discarded because Do takes an Action; WaitForPage below waits
            // for the navigation to finish.
            app.Do(() => _ = Shell.Current.GoToAsync("//EventsPage"));
            var calendar = (UnitEventsViewModel)app.WaitForPage<EventsPage>().BindingContext;
            // Waits until events are loaded and loading has ended, so tests can pick events from
            // the list.
            app.WaitFor(() => calendar.UnitEvents.Count > 0 && calendar.IsNotBusy);
            return (app, calendar);
        }

        private static void Tool(AppDriver app, string text)
        {
            // Activates the first toolbar item with that text on the current page.
            app.Do(() => app.Page.ToolbarItems.First(t => t.Text == text).Activate());
        }

        /// <summary>
        /// EventEdit on screen, its needs and shifts listed
        /// </summary>
        private static (EventEdit Page, UnitEventEditModel Model) WaitForEdit(AppDriver app)
        {
            EventEdit page = app.WaitForPage<EventEdit>();
            var model = (UnitEventEditModel)page.BindingContext;
            // The lists are null until the model has loaded them, and waiting avoids reading them
            // early.
            app.WaitFor(() => model.DisplayVisibleNeeds != null && model.DisplayVisibleShifts != null);
            return (page, model);
        }

        private static ImageButton Button(Page page, ICommand command)
        {
            // Single throws when no button, or more than one, is bound to the command.
            return page.Descendants().OfType<ImageButton>().Single(b => b.Command == command);
        }

        /// <summary>
        /// An event of Alice's unit a month ahead with the needs given, through the app's data layer; the calendar opens it and
        /// its Edit shows EventEdit
        /// </summary>
        private async Task<(AppDriver App, EventPage EventPage, EventEdit Page, UnitEventEditModel Model)> EditNewlyStoredEvent(
            string title, params string[] needs)
        {
            Info alice = await _server.SignedIn(2, "token-alice");
            UnitEvent unitEvent = await Info.NewUnitEvent(alice);
            unitEvent.EveUniId = 1;
            unitEvent.EveTitle = title;
            unitEvent.EveWhere = "Lake";
            unitEvent.EveMeetAt = "Church";
            unitEvent.EveDescription = string.Empty;
            // Runs from 9:00 to 17:00 on the day 30 days from today, so the calendar lists it and
            // Single can pick it.
            unitEvent.EveWhenDateTime = DateTime.Today.AddDays(30).AddHours(9);
            unitEvent.EveEndDateTime = DateTime.Today.AddDays(30).AddHours(17);
            Assert.True(await unitEvent.Insert(), unitEvent.ErrorMessage);
            // Each need is its own record, tied to the event by UenEveId.
            foreach (string need in needs)
            {
                UnitEventNeed unitEventNeed = await Info.NewUnitEventNeed(alice);
                unitEventNeed.UenEveId = unitEvent.EveId;
                unitEventNeed.UenTitle = need;
                Assert.True(await unitEventNeed.Insert(), unitEventNeed.ErrorMessage);
            }

            (AppDriver app, UnitEventsViewModel calendar) = await StartAliceOnCalendar();
            app.Do(() => calendar.GoToDetailsCommand.Execute(calendar.UnitEvents.Single(e => e.EveId == unitEvent.EveId)));
            EventPage eventPage = app.WaitForPage<EventPage>();
            Tool(app, AppResources.Edit);
            (EventEdit page, UnitEventEditModel model) = WaitForEdit(app);
            // Waits until every stored need is listed in the editor.
            app.WaitFor(() => model.DisplayVisibleNeeds.Count == needs.Length);
            return (app, eventPage, page, model);
        }

        [Fact]
        public async Task ANewEventIsSavedWithTwoNeedsTwoShiftsAndAGroup()
        {
            (AppDriver app, _) = await StartAliceOnCalendar();
            Tool(app, AppResources.Add);
            (EventEdit page, UnitEventEditModel model) = WaitForEdit(app);
            DateTime day = DateTime.Today.AddDays(40);

            app.Do(() =>
            {
                app.View<Entry>("EventTitle").Text = "Pinewood Derby";
                app.View<DatePicker>("WhenDate").Date = day;
                app.View<TimePicker>("WhenTime").Time = new TimeSpan(10, 0, 0);
                app.View<DatePicker>("EndDate").Date = day;
                app.View<TimePicker>("EndTime").Time = new TimeSpan(14, 0, 0);
                app.View<Entry>("Cost").Text = "12.50";
                // The check box sits inside the CreateGroupCheckBox layout, and checking it asks
                // for a group for the event.
                app.View<Layout>("CreateGroupCheckBox").Descendants().OfType<CheckBox>().Single().IsChecked = true;
                // Needs are split on semicolons and trimmed, so "Scale; Timer" lists Scale and
                // Timer; "Setup;Cleanup" likewise gives two shifts.
                model.NewEventNeeds = "Scale; Timer";
                Button(page, model.AddNewNeedsCommand).SendClicked();
                model.NewEventShifts = "Setup;Cleanup";
                Button(page, model.AddNewShiftsCommand).SendClicked();
            });
            Assert.Equal(new[] { "Scale", "Timer" }, model.DisplayVisibleNeeds.Select(n => n.Title));
            Tool(app, AppResources.Save);

            app.WaitForPage<EventsPage>();
            // Creating a group ends with the AddAdultsToTheGroup alert.
            Assert.Contains(app.Alerts, a => a.Message == AppResources.AddAdultsToTheGroup);
            ServerEvent saved = _server.Store.All<ServerEvent>().Single(e => e.EveTitle == "Pinewood Derby");
            // The date and time pickers combine: the chosen day plus 10 hours gives the start, and
            // plus 14 hours the end.
            Assert.Equal(day.AddHours(10), saved.EveWhenDateTime);
            Assert.Equal(day.AddHours(14), saved.EveEndDateTime);
            Assert.Equal(12.50m, saved.EveCost);
            // Sorted, because the server's order of needs and shifts is not part of the check.
            Assert.Equal(new[] { "Scale", "Timer" },
                _server.Store.All<ServerNeed>().Where(n => n.UenEveId == saved.EveId).Select(n => n.UenTitle).Order());
            Assert.Equal(new[] { "Cleanup", "Setup" },
                _server.Store.All<ServerShift>().Where(s => s.UesEveId == saved.EveId).Select(s => s.UesTitle).Order());
            ServerGroup group = _server.Store.All<ServerGroup>().Single(g => g.GroEveId == saved.EveId);
            // The group is named after the start date in MMM d format, then a colon and the title.
            Assert.Equal(day.ToString("MMM d") + ": Pinewood Derby", group.GroName);
        }

        [Fact]
        public async Task AnExistingEventIsSavedWithOneNeedRemoved()
        {
            (AppDriver app, _, EventEdit page, UnitEventEditModel model) = await EditNewlyStoredEvent("Canoe Day", "Paddles", "Sunscreen");
            int eveId = model.UnitEvent.EveId;

            app.Do(() =>
            {
                app.View<Entry>("EventTitle").Text = "Canoe Day (moved)";
                // The last image button bound to the Sunscreen need removes that need from the
                // visible list.
                page.Descendants().OfType<ImageButton>()
                    .Last(b => b.BindingContext is DisplayNeed need && need.Title == "Sunscreen").SendClicked();
            });
            Assert.Equal(new[] { "Paddles" }, model.DisplayVisibleNeeds.Select(n => n.Title));
            Tool(app, AppResources.Save);

            app.WaitForPage<EventsPage>();
            // Waits, since the removed need may still be on the server when the calendar shows.
            app.WaitFor(() => _server.Store.All<ServerNeed>().Count(n => n.UenEveId == eveId) == 1);
            Assert.Equal("Paddles", _server.Store.All<ServerNeed>().Single(n => n.UenEveId == eveId).UenTitle);
            // The title change is saved along with the removal.
            Assert.Equal("Canoe Day (moved)", _server.Store.All<ServerEvent>().Single(e => e.EveId == eveId).EveTitle);
        }

        [Fact]
        public async Task CancelReturnsToTheEventUnchanged()
        {
            (AppDriver app, EventPage eventPage, _, UnitEventEditModel model) = await EditNewlyStoredEvent("Hike Day");
            int eveId = model.UnitEvent.EveId;

            app.Do(() => app.View<Entry>("EventTitle").Text = "Not saved");
            Tool(app, AppResources.Cancel);

            // the calendar reloads and opens the event again
            app.WaitFor(() => app.Page is EventPage shown && shown != eventPage && shown.IsLoaded);
            var shownEvent = (UnitEventViewModel)app.Page.BindingContext;
            Assert.Equal(eveId, shownEvent.UnitEvent.EveId);
            // Neither the page nor the server has the unsaved title.
            Assert.Equal("Hike Day", shownEvent.UnitEvent.EveTitle);
            Assert.Equal("Hike Day", _server.Store.All<ServerEvent>().Single(e => e.EveId == eveId).EveTitle);
        }

        [Fact]
        public async Task NeedsAndShiftsThatCannotBeFetchedAreReportedAndTheEditOpens()
        {
            (AppDriver app, UnitEventsViewModel calendar) = await StartAliceOnCalendar();
            app.Do(() => calendar.GoToDetailsCommand.Execute(calendar.UnitEvents.First()));
            app.WaitForPage<EventPage>();
            JalsaLor.Common.Common.Settings.InitSettings("http://127.0.0.1:1/Mobile/"); // the server out of reach
            try
            {
                // Edit runs while the server is out of reach, so fetching the needs and shifts
                // fails.
                Tool(app, AppResources.Edit);
                (_, UnitEventEditModel model) = WaitForEdit(app);
                // The editor still opens, with empty lists and a FetchError alert.
                Assert.Empty(model.DisplayVisibleNeeds);
                Assert.Empty(model.DisplayVisibleShifts);
                Assert.Contains(app.Alerts, a => a.Title == AppResources.FetchError);
            }
            finally
            {
                JalsaLor.Common.Common.Settings.InitSettings(_server.Url);
            }
        }

        [Fact]
        public async Task ABlankTitleIsRefusedAndNothingSaved()
        {
            (AppDriver app, _) = await StartAliceOnCalendar();
            Tool(app, AppResources.Add);
            (_, UnitEventEditModel model) = WaitForEdit(app);
            // The event count before the attempt, used to show that Save stores nothing.
            int events = _server.Store.All<ServerEvent>().Count;

            app.Do(() =>
            {
                // A title of only spaces counts as blank.
                app.View<Entry>("EventTitle").Text = "   ";
                app.View<DatePicker>("WhenDate").Date = DateTime.Today.AddDays(20);
                model.NewEventNeeds = "Rope";
                // The command runs directly, so the need is in the model but must not reach the
                // server.
                model.AddNewNeedsCommand.Execute(null);
            });
            Tool(app, AppResources.Save);

            app.WaitFor(() => app.Alerts.Any(a => a.Message == AppResources.TitleCannotBeBlank));
            // The editor stays open, and neither the event nor the need Rope is stored.
            Assert.IsType<EventEdit>(app.Page);
            Assert.Equal(events, _server.Store.All<ServerEvent>().Count);
            Assert.DoesNotContain(_server.Store.All<ServerNeed>(), n => n.UenTitle == "Rope");
        }
    }
}
