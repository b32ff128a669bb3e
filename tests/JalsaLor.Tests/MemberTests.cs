/*
 * Drives the app end to end against the shared in-process server to check the member screens:
 * adding a youth with a parent link, editing an adult, changing a phone number, deleting,
 * filtering the list, and who may edit whom. Each test seeds data through the app's own data layer
 * or uses the server's seeded members. It then writes stored secrets so the app starts already
 * signed in, follows Shell routes to the Members list and opens a MemberPage. Fields are found by
 * their caption labels and toolbar items by their text. Results are checked both in the view
 * models and directly in the server's Store, and each action through app.Do is followed by an
 * app.WaitFor on its effect, because the view models load while busy.
 */
extern alias server;

using CommunityToolkit.Maui.Views;
using JalsaLor.Maui.Helpers;
using JalsaLor.Maui.Model;
using JalsaLor.Maui.Resources.Translations;
using JalsaLor.Maui.View;
using JalsaLor.Maui.ViewModel;
using JalsaLor.Models;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;
using Xunit;
using ServerMember = server::JalsaLor.Models.Member;
using ServerYouthParent = server::JalsaLor.Models.YouthParent;

namespace JalsaLor.Tests
{
    /// <summary>
    /// xUnit runs the classes of one collection one after another. That matters here, because every
    /// test rewrites the app's stored secrets and they all share one server Store.
    /// </summary>
    [Collection("Server")]
    public class MemberTests
    {
        /// <summary>
        /// The single fixture of the collection, shared by every test class in it, so data one test
        /// stores stays visible to the others.
        /// </summary>
        private readonly ServerFixture _server;

        /// <summary>
        /// xUnit passes in the collection's fixture instance.
        /// </summary>
        public MemberTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// An adult of Alice's unit, stored through the app's data layer; with a phone number, as the app keeps it
        /// </summary>
        private async Task<int> StoreAdult(string first, string last, string phone = null)
        {
            // Inserting needs a signed-in Info, so member 2 is signed in first, and the new member
            // is built from that Info.
            Info alice = await _server.SignedIn(2, "token-alice");
            Member member = await Info.NewMember(alice);
            // Unit 1 is the unit the youth test expects member 2's new members to get, so adults
            // stored here show up in member 2's list.
            member.MemUniId = 1;
            member.MemAdult = true;
            member.MemFirst = first;
            member.MemLast = last;
            member.MemPhoneEncrypted = phone;
            // Only ASCII digits are hashed, so punctuation and spaces don't change the index; the
            // phone test expects the app to give a changed number the same hash of its digits.
            // With no phone, the index stays null.
            member.MemPhoneIndex = phone == null ? null : Shared.ComputePhoneHash(new string(phone.Where(char.IsAsciiDigit).ToArray()));
            // Insert reports failure as false; its ErrorMessage becomes the assertion message.
            Assert.True(await member.Insert(), member.ErrorMessage);
            // Callers use the returned id to find the member in the server Store and in the app's
            // list.
            return member.MemId;
        }

        /// <summary>
        /// A later start as the member, then More and its Members entry: the unit's members listed
        /// </summary>
        private async Task<(AppDriver App, MembersViewModel Members)> StartOnMembers(int memId, string token)
        {
            // Writes normal-status secrets so the app skips the phone and one-time-password steps.
            await Info.SetAppSecrets(Info.AppSecrets.AppStatusNormal, memId, new DateTime(2030, 1, 1), token);
            var app = new AppDriver(_server.Url);
            // The first page is either Chats or Settings; the sign-in tests show a member being
            // sent to Settings when something is still missing.
            AppHost.WaitUntil(() => AppHost.CurrentPage is ChatsPage or SettingsPage, TimeSpan.FromSeconds(10));
            // The navigation task is discarded; WaitForPage is what waits for its result.
            app.Do(() => _ = Shell.Current.GoToAsync("//MorePage"));
            var more = (MoreViewModel)app.WaitForPage<MorePage>().BindingContext;
            app.Do(() => more.GoToMembersCommand.Execute(null));
            var members = (MembersViewModel)app.WaitForPage<MembersPage>().BindingContext;
            // Tests start from a loaded, idle list, so a filter change or tap isn't lost to a load
            // that is still running.
            app.WaitFor(() => members.Members.Count > 0 && members.IsNotBusy);
            return (app, members);
        }

        /// <summary>
        /// MemberPage on screen, once its OnAppearing has set it up
        /// </summary>
        private static (MemberPage Page, MemberViewModel Model) WaitForMember(AppDriver app)
        {
            MemberPage page = app.WaitForPage<MemberPage>();
            var model = (MemberViewModel)page.BindingContext;
            // An existing member has a LastUpdateTime once loaded. A new member keeps the default
            // time, but gets placeholder text in OriginalPhoneNumber, so either condition marks
            // the setup as finished.
            app.WaitFor(() => model.IsNotBusy && (model.LastUpdateTime != default || model.OriginalPhoneNumber != null));
            return (page, model);
        }

        private static (MemberPage Page, MemberViewModel Model) Open(AppDriver app, MembersViewModel members, string first)
        {
            // The list may still be reloading after a filter change or a return from a save, so
            // this waits until the named member is present.
            app.WaitFor(() => members.IsNotBusy && members.Members.Any(m => m.MemFirst == first));
            app.Do(() => members.GoToDetailsCommand.Execute(members.Members.First(m => m.MemFirst == first)));
            return WaitForMember(app);
        }

        /// <summary>
        /// The view that follows its caption on the member page
        /// </summary>
        private static T Field<T>(AppDriver app, string caption) where T : Microsoft.Maui.Controls.View
        {
            return AppHost.Invoke(() =>
            {
                // The first label whose text equals the caption; First throws when no label
                // matches.
                Label label = app.Page.Descendants().OfType<Label>().First(l => l.Text == caption);
                var layout = (Layout)label.Parent;
                // The field is the view right after its label in the same layout; the cast throws
                // if that view is not a T.
                return (T)layout.Children[layout.Children.IndexOf(label) + 1];
            });
        }

        private static void Tool(AppDriver app, string text)
        {
            // Activate stands in for tapping the item; First throws when the page has no item with
            // that text.
            app.Do(() => app.Page.ToolbarItems.First(t => t.Text == text).Activate());
        }

        private ServerMember Stored(string first, string last)
        {
            // Returns null when no such member is stored, which the delete test relies on; throws
            // if two stored members share the name.
            return _server.Store.All<ServerMember>().SingleOrDefault(m => m.MemFirst == first && m.MemLast == last);
        }

        [Fact]
        public async Task ANewYouthIsSavedWithAParentLinked()
        {
            // The parent is an adult in unit 1, so it is offered when linking a family member.
            int parentId = await StoreAdult("Una", "Linkwell");
            (AppDriver app, MembersViewModel members) = await StartOnMembers(2, "token-alice");

            // The answer is queued before Add, so the question Add raises is answered with Youth.
            app.Answer(AppResources.Youth);
            Tool(app, AppResources.Add);
            (MemberPage _, MemberViewModel model) = WaitForMember(app);
            // A new youth shows the parents-must-provide text in place of a phone number, and that
            // text is also what ends WaitForMember.
            Assert.Equal(AppResources.ParentsMustProvidePhoneNums, model.OriginalPhoneNumber);
            Assert.False(model.CurrentMember.MemAdult);
            app.Do(() =>
            {
                Field<Entry>(app, AppResources.FirstName).Text = "Tess";
                Field<Entry>(app, AppResources.LastName).Text = "Linkwell";
                Field<Picker>(app, AppResources.Grade).SelectedItem = "6";
                // Opens the member-selection popup that the next step waits for.
                app.Page.Descendants().OfType<Button>().Single(b => b.Text == AppResources.AddFamilyLink).SendClicked();
            });
            app.WaitFor(() => Popup.Open.LastOrDefault() is PopupSelectMember);
            app.Do(() =>
            {
                Popup popup = Popup.Open.Last();
                Picker picker = popup.Descendants().OfType<Picker>().Single();
                Assert.DoesNotContain("Penny Parker", picker.ItemsSource.Cast<string>());
                picker.SelectedItem = "Una Linkwell";
                // The popup's first image button confirms the chosen member.
                popup.Descendants().OfType<ImageButton>().First().SendClicked();
            });
            // The link must be listed before saving, or the save would store no YouthParent row.
            app.WaitFor(() => model.FamilyMembers.Count == 1);
            Tool(app, AppResources.Save);

            // A successful save returns to the Members list; a refused save stays on MemberPage.
            app.WaitForPage<MembersPage>();
            ServerMember youth = Stored("Tess", "Linkwell");
            Assert.NotNull(youth);
            Assert.False(youth.MemAdult);
            Assert.Equal(1, youth.MemUniId);
            Assert.Equal(6, youth.MemGrade);
            // The link is one YouthParent row with the youth as YouMemId and the parent as
            // YouParentMemId.
            Assert.Contains(_server.Store.All<ServerYouthParent>(), y => y.YouMemId == youth.MemId && y.YouParentMemId == parentId);
            // The list reloads after the save and includes the new youth.
            app.WaitFor(() => members.IsNotBusy && members.Members.Any(m => m.MemId == youth.MemId));
        }

        [Fact]
        public async Task AnEditIsSavedAndReadBackWithThePhoneKeptAsOnFile()
        {
            await StoreAdult("Vera", "Editwell", "555-555-0150");
            // The hash is read before the edit so the test can show that saving leaves it
            // unchanged.
            string phoneIndex = Stored("Vera", "Editwell").MemPhoneIndex;
            (AppDriver app, MembersViewModel members) = await StartOnMembers(2, "token-alice");
            // The list for member 2 has to be switched to adults to show the stored adult.
            app.Do(() => app.View<RadioButton>("Adults").IsChecked = true);
            Open(app, members, "Vera");

            // A stored phone is shown as the OnFile text, never as the number itself.
            Assert.Equal(AppResources.OnFile, Field<Entry>(app, AppResources.CellPhone).Text);
            app.Do(() =>
            {
                Field<Entry>(app, AppResources.Position).Text = "Treasurer";
                Field<Entry>(app, AppResources.City).Text = "Shelbyville";
                Field<Picker>(app, AppResources.Gender).SelectedItem = AppResources.Female;
            });
            Tool(app, AppResources.Save);
            app.WaitForPage<MembersPage>();

            ServerMember stored = Stored("Vera", "Editwell");
            Assert.Equal("Treasurer", stored.MemPosition);
            Assert.Equal("555-555-0150", stored.MemPhoneEncrypted);
            // Saving with the OnFile text untouched keeps both the stored phone and its hash.
            Assert.Equal(phoneIndex, stored.MemPhoneIndex);
            // The save records the editing member, 2, as the last updater.
            Assert.Equal(2, stored.MemLastUpdateUser);

            // Reopening reads the member back from the server, so these checks cover the round
            // trip.
            Open(app, members, "Vera");
            Assert.Equal("Treasurer", Field<Entry>(app, AppResources.Position).Text);
            Assert.Equal("Shelbyville", Field<Entry>(app, AppResources.City).Text);
            Assert.Equal(AppResources.Female, Field<Picker>(app, AppResources.Gender).SelectedItem);
            Assert.Equal(AppResources.OnFile, Field<Entry>(app, AppResources.CellPhone).Text);
        }

        [Fact]
        public async Task AChangedPhoneIsKeptByItsHashAndAShortOneRefused()
        {
            await StoreAdult("Otto", "Phoneman");
            (AppDriver app, MembersViewModel members) = await StartOnMembers(2, "token-alice");
            app.Do(() => app.View<RadioButton>("Adults").IsChecked = true);
            Open(app, members, "Otto");

            // Seven digits, which the app refuses as too short.
            app.Do(() => Field<Entry>(app, AppResources.CellPhone).Text = "555-0177");
            Tool(app, AppResources.Save);
            app.WaitFor(() => app.Alerts.Any(a => a.Message == AppResources.PhoneNumberTooShort));
            // A refused save leaves the page open and stores nothing.
            Assert.IsType<MemberPage>(app.Page);
            Assert.Null(Stored("Otto", "Phoneman").MemPhoneIndex);

            app.Do(() => Field<Entry>(app, AppResources.CellPhone).Text = "(555) 555-0177");
            Tool(app, AppResources.Save);
            app.WaitForPage<MembersPage>();
            // The formatted number is reduced to its ten digits before hashing, so the index
            // equals the hash of the bare digits.
            Assert.Equal(Shared.ComputePhoneHash("5555550177"), Stored("Otto", "Phoneman").MemPhoneIndex);
        }

        [Fact]
        public async Task AMemberIsDeletedAfterAsking()
        {
            int memId = await StoreAdult("Walt", "Goner");
            (AppDriver app, MembersViewModel members) = await StartOnMembers(2, "token-alice");
            app.Do(() => app.View<RadioButton>("Adults").IsChecked = true);
            Open(app, members, "Walt");

            // With No queued, Delete asks but keeps the member.
            app.Answer(AppResources.No);
            Tool(app, AppResources.Delete);
            app.WaitFor(() => app.Alerts.Any(a => a.Message == AppResources.DeleteMemberQuestion));
            Assert.IsType<MemberPage>(app.Page);
            Assert.NotNull(Stored("Walt", "Goner"));

            // With Yes queued, the second Delete removes the member and goes back to the list.
            app.Answer(AppResources.Yes);
            Tool(app, AppResources.Delete);
            app.WaitForPage<MembersPage>();
            Assert.Null(Stored("Walt", "Goner"));
            app.WaitFor(() => members.IsNotBusy && members.Members.Count > 0);
            // The reloaded list no longer holds the deleted id.
            Assert.DoesNotContain(members.Members, m => m.MemId == memId);
        }

        [Fact]
        public async Task MembersListAdultsYouthOrBothAndMarkThoseWithoutAPhone()
        {
            (AppDriver app, MembersViewModel members) = await StartOnMembers(3, "token-bob");
            // Member 3's list starts out showing youth only.
            Assert.All(members.Members, m => Assert.False(m.MemAdult));
            // Member 7 is the youth the family test shows with no phone on file; the flag is set
            // for it and not for member 4.
            Assert.True(members.Members.Single(m => m.MemId == 7).ShowDeleteOnMemberPage);
            Assert.False(members.Members.Single(m => m.MemId == 4).ShowDeleteOnMemberPage);
            // No toolbar items, so member 3 can neither add nor save from the list.
            Assert.Empty(app.Page.ToolbarItems);

            // Both shows adult 2 and youth 7 together.
            app.Do(() => app.View<RadioButton>("Both").IsChecked = true);
            app.WaitFor(() => members.IsNotBusy && members.Members.Any(m => m.MemId == 2) && members.Members.Any(m => m.MemId == 7));

            app.Do(() => app.View<RadioButton>("Adults").IsChecked = true);
            // Switching to Adults drops youth 7 and leaves only adults.
            app.WaitFor(() => members.IsNotBusy && !members.Members.Any(m => m.MemId == 7));
            Assert.All(members.Members, m => Assert.True(m.MemAdult));
        }

        [Fact]
        public async Task AParentEditsTheirYouthFromFamilyInformationButOthersAreLocked()
        {
            (AppDriver app, MembersViewModel members) = await StartOnMembers(6, "token-carol");
            (MemberPage _, MemberViewModel penny) = Open(app, members, "Penny");
            // Opened from the Members list, a member of the same unit is read-only for member 6:
            // no toolbar, no link button, and a disabled phone entry.
            Assert.False(penny.CanEdit);
            Assert.Empty(app.Page.ToolbarItems);
            Assert.False(app.Page.Descendants().OfType<Button>().Single(b => b.Text == AppResources.AddFamilyLink).IsVisible);
            Assert.False(Field<Entry>(app, AppResources.CellPhone).IsEnabled);

            app.Do(() => _ = Shell.Current.GoToAsync("//SettingsPage"));
            var settings = (SettingsViewModel)app.WaitForPage<SettingsPage>().BindingContext;
            app.Do(() => settings.GoToFamilyInformationCommand.Execute(null));
            var family = (FamilyInfoViewModel)app.WaitForPage<FamilyInfoPage>().BindingContext;
            app.WaitFor(() => family.IsNotBusy && family.Members.Any(m => m.MemId == 7));
            // In Family Information, a youth without a phone shows the no-phone text, while the
            // parent's own number shows as stored.
            Assert.Equal(AppResources.NoCellPhoneNumber, family.Members.Single(m => m.MemId == 7).MemPhoneEncrypted);
            Assert.Equal("555-555-0103", family.Members.Single(m => m.MemId == 6).MemPhoneEncrypted);

            app.Do(() => family.GoToDetailsCommand.Execute(family.Members.Single(m => m.MemId == 7)));
            (MemberPage _, MemberViewModel danny) = WaitForMember(app);
            // The parent's own youth, opened from Family Information, can be edited and saved.
            Assert.True(danny.CanEdit);
            Assert.Contains(app.Page.ToolbarItems, t => t.Text == AppResources.Save);
            Assert.True(Field<Entry>(app, AppResources.CellPhone).IsEnabled);
        }
    }
}
