/*
 * Drives the mobile app against a shared test server to check the event calendar and the event
 * page. It covers the listing and its past-events filter, RSVPs for oneself and for a child,
 * picking a need to bring, a need taken elsewhere, the cutoff lock, deletion, and opening an event
 * from a notification. Most tests store an event through the app's data layer as member 2, then
 * start the app afresh as a signed-in member, go to EventsPage and tap that event. Assertions read
 * the server's store directly, so each one first waits until the app's change has reached it.
 * Pickers are found by their position on EventPage, so every test depends on their order.
 */
extern alias server;

using JalsaLor.Maui.Model;
using JalsaLor.Maui.Resources.Translations;
using JalsaLor.Maui.View;
using JalsaLor.Maui.ViewModel;
using JalsaLor.Models;
using Microsoft.Maui.Controls;
using OneSignalSDK.DotNet;
using OneSignalSDK.DotNet.Core.Notifications;
using Xunit;
using ServerEvent = server::JalsaLor.Models.UnitEvent;
using ServerNeed = server::JalsaLor.Models.UnitEventNeed;
using ServerParticipant = server::JalsaLor.Models.UnitEventParticipant;

namespace JalsaLor.Tests
{
    /// <summary>
    /// The "Server" collection shares one ServerFixture, so xUnit runs these tests one after
    /// another against the same store. Apart from the one deleted on purpose, the events they store
    /// stay there.
    /// </summary>
    [Collection("Server")]
    public class EventTests
    {
        /// <summary>
        /// Supplies the server URL, the server's store for direct reads, and signed-in Info
        /// sessions for building data.
        /// </summary>
        private readonly ServerFixture _server;

        public EventTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// An event of the unit a month ahead with the needs given, stored by Alice through the app's data layer
        /// </summary>
        private async Task<int> StoreEvent(string title, DateTime? cutoffUtc, params string[] needs)
        {
            // This session only builds and inserts the rows; the app under test is started
            // separately in StartOnCalendar.
            Info alice = await _server.SignedIn(2, "token-alice");
            UnitEvent unitEvent = await Info.NewUnitEvent(alice);
            unitEvent.EveUniId = 1;
            unitEvent.EveTitle = title;
            unitEvent.EveWhere = "Park";
            unitEvent.EveMeetAt = "Church";
            unitEvent.EveDescription = string.Empty;
            // The event runs from 09:00 to 17:00 local time, thirty days from today. Its end is
            // therefore after DateTime.Now on any run, which the calendar test uses as the test
            // for "upcoming".
            unitEvent.EveWhenDateTime = DateTime.Today.AddDays(30).AddHours(9);
            unitEvent.EveEndDateTime = DateTime.Today.AddDays(30).AddHours(17);
            // Null leaves the event without a cutoff; a past UTC time locks it, as
            // ALockedEventPastItsCutoffRefusesTheChange shows.
            unitEvent.EveCutoffDateTime = cutoffUtc;
            // EveId is read after a successful Insert, both for the need rows and as the return
            // value. On failure the assert reports ErrorMessage.
            Assert.True(await unitEvent.Insert(), unitEvent.ErrorMessage);
            foreach (string need in needs)
            {
                // A need is stored without a bringer, so Bringer reads 0 for it until someone
                // picks it.
                UnitEventNeed unitEventNeed = await Info.NewUnitEventNeed(alice);
                unitEventNeed.UenEveId = unitEvent.EveId;
                unitEventNeed.UenTitle = need;
                Assert.True(await unitEventNeed.Insert(), unitEventNeed.ErrorMessage);
            }
            return unitEvent.EveId;
        }

        /// <summary>
        /// A later start as the member, on the calendar with its events loaded
        /// </summary>
        private async Task<(AppDriver App, UnitEventsViewModel Calendar)> StartOnCalendar(int memId, string token)
        {
            // The secrets are written before AppDriver is constructed, so the app starts as a
            // later launch for this member and token. That start lands on ChatsPage first.
            await Info.SetAppSecrets(Info.AppSecrets.AppStatusNormal, memId, new DateTime(2030, 1, 1), token);
            var app = new AppDriver(_server.Url);
            app.WaitForPage<ChatsPage>();
            // The GoToAsync task is discarded inside Do; WaitForPage then polls until EventsPage
            // is on screen.
            app.Do(() => _ = Shell.Current.GoToAsync("//EventsPage"));
            var calendar = (UnitEventsViewModel)app.WaitForPage<EventsPage>().BindingContext;
            // The wait needs both a non-empty list and an idle model, so tests never read
            // UnitEvents mid-load. It relies on at least one event being listed.
            app.WaitFor(() => calendar.UnitEvents.Count > 0 && calendar.IsNotBusy);
            return (app, calendar);
        }

        /// <summary>
        /// The event tapped on the calendar, its pickers set to what is on file
        /// </summary>
        private static (EventPage Page, UnitEventViewModel Model) Open(AppDriver app, UnitEventsViewModel calendar, int eveId)
        {
            // Single throws unless the event is among those already loaded. Callers therefore
            // store it before StartOnCalendar.
            app.Do(() => calendar.GoToDetailsCommand.Execute(calendar.UnitEvents.Single(e => e.EveId == eveId)));
            return Shown(app);
        }

        /// <summary>
        /// Accepts an EventPage however it was reached, so the notification test can share it with
        /// Open.
        /// </summary>
        private static (EventPage Page, UnitEventViewModel Model) Shown(AppDriver app)
        {
            EventPage page = app.WaitForPage<EventPage>();
            var model = (UnitEventViewModel)page.BindingContext;
            // The first picker's items being set, with no RSVP change in progress, marks the
            // pickers as filled and set from the stored answers. Only then is SelectedIndex
            // meaningful.
            app.WaitFor(() => Picker(page, 0).ItemsSource != null && !model.InRsvpChange && model.IsNotBusy);
            return (page, model);
        }

        /// <summary>
        /// The page's pickers in their order: going, bringing, covering, RSVP for
        /// </summary>
        private static Picker Picker(EventPage page, int index)
        {
            // Indexes run 0 going, 1 bringing, 2 covering, 3 RSVP for. Another picker earlier in
            // the visual tree would shift every index the tests use.
            return page.Descendants().OfType<Picker>().ElementAt(index);
        }

        private void Pick(AppDriver app, EventPage page, int index, object item, UnitEventViewModel model)
        {
            // as a user picks: by its place in the list
            app.Do(() => Picker(page, index).SelectedIndex = Picker(page, index).ItemsSource.IndexOf(item));
            // The pick's handlers start the save. This wait only lets the next step start from a
            // settled model; callers wait separately for the server row.
            app.WaitFor(() => !model.InRsvpChange && model.IsNotBusy);
        }

        private ServerParticipant Rsvp(int eveId, int memId)
        {
            // Returns null when the member has no RSVP row for the event.
            return _server.Store.All<ServerParticipant>().SingleOrDefault(p => p.UepEveId == eveId && p.UepMemId == memId);
        }

        private int Bringer(int eveId, string need)
        {
            // Returns 0 for a need nobody brings. Single requires need titles to be unique within
            // the event.
            return _server.Store.All<ServerNeed>().Single(n => n.UenEveId == eveId && n.UenTitle == need).UenMemId;
        }

        [Fact]
        public async Task TheCalendarShowsUpcomingEventsAndWithTheFilterOffThePastOnesAfter()
        {
            (AppDriver app, UnitEventsViewModel calendar) = await StartOnCalendar(3, "token-bob");
            // Member 3 gets no Add tool. With the filter on, which is how the calendar starts,
            // "Service Day" is hidden while "Spring Campout" is listed.
            Assert.DoesNotContain(app.Page.ToolbarItems, t => t.Text == AppResources.Add);
            Assert.DoesNotContain(calendar.UnitEvents, e => e.EveTitle == "Service Day");
            Assert.Contains(calendar.UnitEvents, e => e.EveTitle == "Spring Campout");

            app.Do(() => app.Page.ToolbarItems.Single(t => t.Text == AppResources.FilterOff).Activate());
            app.WaitFor(() => calendar.UnitEvents.Any(e => e.EveTitle == "Service Day"));
            // Each event maps to whether it ends now or later. The list must be unchanged by a
            // stable descending sort, so all upcoming events come before any past one. For
            // example, [true, true, false] passes but [true, false, true] fails.
            List<bool> upcoming = calendar.UnitEvents.Select(e => e.EveEndDateTime >= DateTime.Now).ToList();
            Assert.Equal(upcoming.OrderByDescending(u => u), upcoming);

            // Turning the filter back on hides the past event again.
            app.Do(() => app.Page.ToolbarItems.Single(t => t.Text == AppResources.FilterOn).Activate());
            app.WaitFor(() => calendar.UnitEvents.All(e => e.EveTitle != "Service Day"));
        }

        [Fact]
        public async Task AnRsvpIsSavedForOneselfAndForAChild()
        {
            int eveId = await StoreEvent("Picnic", null);
            (AppDriver app, UnitEventsViewModel calendar) = await StartOnCalendar(3, "token-bob");
            (EventPage page, UnitEventViewModel model) = Open(app, calendar, eveId);

            // Bob's family lists his wife before him: the page still starts on himself
            Assert.Equal(AppResources.Myself, model.RsvpMemName.MemDisplayName);
            // Answering Yes writes a row for member 3 only.
            Pick(app, page, 0, AppResources.Yes, model);
            app.WaitFor(() => Rsvp(eveId, 3)?.UepRsvpStatus == (int)UnitEventParticipant.RsvpStatus.Yes);
            // Member 2, listed first in the family, gets no row, which shows the answer went to
            // member 3.
            Assert.Null(Rsvp(eveId, 2));

            // Switching "RSVP for" to member 5 clears the going picker to -1, since member 5 has
            // no answer on file.
            Pick(app, page, 3, model.MemName.Single(m => m.MemId == 5), model);
            Assert.Equal(-1, Picker(page, 0).SelectedIndex);
            Pick(app, page, 0, AppResources.Maybe, model);
            app.WaitFor(() => Rsvp(eveId, 5)?.UepRsvpStatus == (int)UnitEventParticipant.RsvpStatus.Maybe);
            // The child's Maybe leaves member 3's Yes as it was.
            Assert.Equal((int)UnitEventParticipant.RsvpStatus.Yes, Rsvp(eveId, 3).UepRsvpStatus);
        }

        [Fact]
        public async Task BringingANeedFreesTheOneChosenBefore()
        {
            // Both needs start unassigned, so moving from one to the other can be seen.
            int eveId = await StoreEvent("Cookout", null, "Cooler", "Grill");
            (AppDriver app, UnitEventsViewModel calendar) = await StartOnCalendar(3, "token-bob");
            (EventPage page, UnitEventViewModel model) = Open(app, calendar, eveId);

            Pick(app, page, 1, "Cooler", model);
            app.WaitFor(() => Bringer(eveId, "Cooler") == 3);
            // Choosing Grill after Cooler gives Grill to member 3 and sets Cooler back to 0.
            Pick(app, page, 1, "Grill", model);
            app.WaitFor(() => Bringer(eveId, "Grill") == 3);
            Assert.Equal(0, Bringer(eveId, "Cooler"));
        }

        [Fact]
        public async Task ANeedSomeoneElseTookSinceThePageOpenedIsNotTakenOver()
        {
            int eveId = await StoreEvent("Canoe Trip", null, "Canoe");
            // A second session, as member 6, changes the need behind the open page's back.
            Info carol = await _server.SignedIn(6, "token-carol");
            (AppDriver app, UnitEventsViewModel calendar) = await StartOnCalendar(3, "token-bob");
            (EventPage page, UnitEventViewModel model) = Open(app, calendar, eveId);

            // Fetch loads the stored row first, so the Update changes only UenMemId. The open page
            // still shows the canoe as free.
            UnitEventNeed canoe = await Info.NewUnitEventNeed(carol);
            canoe.UenId = _server.Store.All<ServerNeed>().Single(n => n.UenEveId == eveId).UenId;
            Assert.True(await canoe.Fetch(), canoe.ErrorMessage);
            canoe.UenMemId = 6;
            Assert.True(await canoe.Update(), canoe.ErrorMessage);

            Pick(app, page, 1, "Canoe", model);
            // The app refuses the take-over with the SomeoneElseSignedUp alert, and the server
            // still lists member 6.
            app.WaitFor(() => app.Alerts.Any(a => a.Message == AppResources.SomeoneElseSignedUp));
            Assert.Equal(6, Bringer(eveId, "Canoe"));
        }

        [Fact]
        public async Task ALockedEventPastItsCutoffRefusesTheChange()
        {
            // A cutoff one day in the past, in UTC, locks the event.
            int eveId = await StoreEvent("Late", DateTime.UtcNow.AddDays(-1), "Lantern");
            (AppDriver app, UnitEventsViewModel calendar) = await StartOnCalendar(3, "token-bob");
            (EventPage page, UnitEventViewModel model) = Open(app, calendar, eveId);

            // For member 3 the going picker is disabled and the PastDeadline label is shown.
            Assert.False(Picker(page, 0).IsEnabled);
            Assert.Contains(page.Descendants().OfType<Label>(), l => l.Text == AppResources.PastDeadline);
            // RSVPing for his son instead: bringing and covering stay off
            Pick(app, page, 3, model.MemName.Single(m => m.MemId == 5), model);
            Assert.False(Picker(page, 1).IsEnabled);
            Assert.False(Picker(page, 2).IsEnabled);

            // what a picker would send, were it enabled
            app.Do(() => model.GoingPickerSelectedItemChangedCommand.Execute(AppResources.Yes));
            // The command itself checks the cutoff and alerts, rather than relying on the disabled
            // picker.
            app.WaitFor(() => app.Alerts.Any(a => a.Message == AppResources.PastDeadline));
            app.Do(() => model.BringingPickerSelectedItemChangedCommand.Execute("Lantern"));
            // Two PastDeadline alerts are expected, one for each refused command, and the model
            // must be idle before the store is read.
            app.WaitFor(() => app.Alerts.Count(a => a.Message == AppResources.PastDeadline) == 2 && model.IsNotBusy);
            // Nothing reached the server: there is no RSVP row and the lantern is unassigned.
            Assert.Null(Rsvp(eveId, 3));
            Assert.Equal(0, Bringer(eveId, "Lantern"));
        }

        [Fact]
        public async Task AChatMasterDeletesAnEventOnceConfirmed()
        {
            // Member 2 opens the event, and the page offers a Delete tool.
            int eveId = await StoreEvent("Cancelled", null);
            (AppDriver app, UnitEventsViewModel calendar) = await StartOnCalendar(2, "token-alice");
            (EventPage page, _) = Open(app, calendar, eveId);

            // Answer sets the reply to the confirmation that Delete raises. No keeps both the page
            // and the stored event.
            app.Answer(AppResources.No);
            app.Do(() => page.ToolbarItems.Single(t => t.Text == AppResources.Delete).Activate());
            app.WaitFor(() => app.Alerts.Any(a => a.Message == AppResources.DeleteThisEvent));
            Assert.Same(page, app.Page);
            Assert.Contains(_server.Store.All<ServerEvent>(), e => e.EveId == eveId);

            // Yes deletes the event and returns to EventsPage, which reloads without it.
            app.Answer(AppResources.Yes);
            app.Do(() => page.ToolbarItems.Single(t => t.Text == AppResources.Delete).Activate());
            app.WaitForPage<EventsPage>();
            app.WaitFor(() => calendar.IsNotBusy && calendar.UnitEvents.All(e => e.EveId != eveId));
            Assert.DoesNotContain(_server.Store.All<ServerEvent>(), e => e.EveId == eveId);
        }

        [Fact]
        public async Task ANotificationClickOpensItsEvent()
        {
            int eveId = await StoreEvent("Reminder", null);
            // The app starts on ChatsPage, and the event is opened by the notification alone.
            await Info.SetAppSecrets(Info.AppSecrets.AppStatusNormal, 2, new DateTime(2030, 1, 1), "token-alice");
            var app = new AppDriver(_server.Url);
            app.WaitForPage<ChatsPage>();

            var notification = new Notification { Title = "JalsaLor", Body = "Reminder" };
            // The event id travels as a string under the "UnitEvent" key of AdditionalData.
            notification.AdditionalData["UnitEvent"] = eveId.ToString();
            // Receive runs on the UI thread through Do; the app's handling must then show
            // EventPage for that id.
            app.Do(() => OneSignal.Notifications.Receive(notification, true));

            (_, UnitEventViewModel model) = Shown(app);
            // Shown waits for whatever EventPage appears, so this check confirms it is the stored
            // event.
            Assert.Equal(eveId, model.UnitEvent.EveId);
        }
    }
}
