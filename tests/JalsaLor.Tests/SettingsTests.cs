/*
 * Drives the Settings and Import pages as member 2, who lands on the Chats page after starting
 * with stored secrets. The tests check that a theme choice is saved in Preferences and applied at
 * the next start, that a password is saved only when both entries match, and that adult and youth
 * CSV files are imported once while a file in the wrong form is refused. Each test starts a fresh
 * AppDriver and reaches its page through a Shell route. The server's Store is read directly to
 * confirm what was saved.
 */
extern alias server;

using CommunityToolkit.Maui.Views;
using JalsaLor.Maui.Model;
using JalsaLor.Maui.Resources.Translations;
using JalsaLor.Maui.View;
using JalsaLor.Maui.ViewModel;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Storage;
using Xunit;
using ServerMember = server::JalsaLor.Models.Member;
using ServerYouthParent = server::JalsaLor.Models.YouthParent;

namespace JalsaLor.Tests
{
    [Collection("Server")]
    public class SettingsTests
    {
        private readonly ServerFixture _server;

        public SettingsTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// A later start as Alice (a chat master), on the page that the route leads to
        /// </summary>
        private async Task<(AppDriver App, TPage Page)> StartAliceOn<TPage>(string route) where TPage : Page
        {
            // Stored secrets make this a later start, with no sign-in steps.
            await Info.SetAppSecrets(Info.AppSecrets.AppStatusNormal, 2, new DateTime(2030, 1, 1), "token-alice");
            var app = new AppDriver(_server.Url);
            // Member 2 lands on Chats, so navigation starts only once that page is up.
            app.WaitForPage<ChatsPage>();
            // An absolute route such as //SettingsPage switches to that page, while a bare name
            // such as ImportPage is pushed on top of the current one.
            app.Do(() => _ = Shell.Current.GoToAsync(route));
            return (app, app.WaitForPage<TPage>());
        }

        private static void WaitForAlert(AppDriver app, string message)
        {
            app.WaitFor(() => app.Alerts.Any(a => a.Message == message));
        }

        [Fact]
        public async Task AThemeChoiceIsKeptAndAppliedAtTheNextStart()
        {
            (AppDriver app, SettingsPage _) = await StartAliceOn<SettingsPage>("//SettingsPage");
            // Checking the radio button is enough to save and apply the theme; there is no save
            // step.
            app.Do(() => app.View<RadioButton>("Dark").IsChecked = true);
            // The preference holds the translated theme text, not an AppTheme value.
            Assert.Equal(AppResources.Dark, Preferences.Default.Get("JalsaLorTheme", string.Empty));
            Assert.Equal(AppTheme.Dark, AppHost.Invoke(() => Application.Current.UserAppTheme));

            (app, _) = await StartAliceOn<SettingsPage>("//SettingsPage");
            Assert.Equal(AppTheme.Dark, AppHost.Invoke(() => Application.Current.UserAppTheme));
            Assert.True(app.View<RadioButton>("Dark").IsChecked);
            Assert.False(app.View<RadioButton>("Default").IsChecked);

            // Switching back to Default leaves the preference in its Default state for the tests
            // that follow.
            app.Do(() => app.View<RadioButton>("Default").IsChecked = true);
            Assert.Equal(AppResources.Default, Preferences.Default.Get("JalsaLorTheme", string.Empty));
        }

        [Fact]
        public async Task APasswordIsSavedAndAMismatchRefused()
        {
            (AppDriver app, SettingsPage page) = await StartAliceOn<SettingsPage>("//SettingsPage");
            var viewModel = (SettingsViewModel)page.BindingContext;
            string before = AlicePassword();

            app.Do(() =>
            {
                viewModel.Password = "Campfire-27";
                viewModel.ReEnter = "Campfire-72";
                viewModel.SavePasswordCommand.Execute(null);
            });
            // On a mismatch only the alert appears; the server's password stays as it was.
            WaitForAlert(app, AppResources.PasswordsDoNotMatch);
            Assert.Equal(before, AlicePassword());

            app.Do(() =>
            {
                viewModel.ReEnter = "Campfire-27";
                viewModel.SavePasswordCommand.Execute(null);
            });
            WaitForAlert(app, AppResources.SettingsSaved);
            Assert.Equal("Campfire-27", AlicePassword());
            // After a successful save the entry is cleared.
            Assert.Equal(string.Empty, viewModel.Password);
        }

        private string AlicePassword()
        {
            return _server.Store.All<ServerMember>().Single(m => m.MemId == 2).MemPassword;
        }

        [Fact]
        public async Task AdultsAndYouthFilesAreImportedOnceAndAWrongFileIsRefused()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "jalsalor-import-" + Guid.NewGuid().ToString("N"))).FullName;
            string adults = Path.Combine(folder, "adults.csv");
            string youth = Path.Combine(folder, "youth.csv");
            string wrong = Path.Combine(folder, "wrong.csv");
            File.WriteAllText(adults,
                "First Name,Last Name,Email,Phone,Position,Youth Protection\n" +
                "Quentin,Importer,quentin@example.org,555-555-0181,Committee Member,Yes\n" +
                "Rosa,Importer,rosa@example.org,,,\n");
            File.WriteAllText(youth,
                "First Name,Last Name,Patrol,Parent 1,Parent 2\n" +
                "Sam,Importer,Foxes,Quentin Importer,Rosa Importer\n");
            // Semicolon-separated with unknown headers, so it matches neither expected column
            // layout.
            File.WriteAllText(wrong, "Name;Phone\nQuentin;555\n");

            (AppDriver app, ImportPage page) = await StartAliceOn<ImportPage>("ImportPage");
            var viewModel = (ImportViewModel)page.BindingContext;
            // The chat-master option starts on the one that requires a position and Youth
            // Protection.
            Assert.Equal(AppResources.CmAllPositionsYP, viewModel.SelectedCm);

            // a file in the wrong form gives the page's message, and nothing to process
            app.Answer(wrong);
            app.Do(() => viewModel.SelectAdultsFileCommand.Execute(null));
            // The view model keeps only the file name; Preview is allowed as soon as a file is
            // chosen.
            app.WaitFor(() => viewModel.AdultFile == "wrong.csv" && viewModel.AllowPreview);
            app.Do(() => viewModel.PreviewCommand.Execute(null));
            // The message names the refused file, and Process stays disabled.
            WaitForAlert(app, string.Format(AppResources.NotAScoutbookCsvFile, "wrong.csv"));
            Assert.False(viewModel.AllowProcess);

            app.Answer(adults);
            app.Do(() => viewModel.SelectAdultsFileCommand.Execute(null));
            app.Answer(youth);
            app.Do(() => viewModel.SelectYouthFileCommand.Execute(null));
            app.WaitFor(() => viewModel.AdultFile == "adults.csv" && viewModel.YouthFile == "youth.csv");

            // The first import reports its counts with the expected values.
            PreviewAndProcess(app, viewModel, string.Format(AppResources.ImportDone, 3, 0, 2));

            List<ServerMember> imported = _server.Store.All<ServerMember>().Where(m => m.MemLast == "Importer").ToList();
            List<ServerYouthParent> links = _server.Store.All<ServerYouthParent>();
            ServerMember quentin = imported.Single(m => m.MemFirst == "Quentin" && m.MemAdult);
            ServerMember rosa = imported.Single(m => m.MemFirst == "Rosa" && m.MemAdult);
            ServerMember sam = imported.Single(m => m.MemFirst == "Sam" && !m.MemAdult);
            Assert.Equal(1, quentin.MemUniId);
            // Rosa has neither, so she is not made chat master.
            Assert.True(quentin.MemChatmaster);      // a position and Youth Protection
            Assert.False(rosa.MemChatmaster);
            Assert.Equal("Foxes", sam.MemPatrol);
            // Both parents named in the youth row are linked; the ids are sorted so the order of
            // the links doesn't matter.
            Assert.Equal(new[] { quentin.MemId, rosa.MemId },
                links.Where(y => y.YouMemId == sam.MemId).Select(y => y.YouParentMemId).Order());

            // the same files again: the members are found by name, nothing is added twice
            PreviewAndProcess(app, viewModel, string.Format(AppResources.ImportDone, 0, 0, 0));
            // A second import of the same files finds the three members by name and adds none.
            Assert.Equal(3, _server.Store.All<ServerMember>().Count(m => m.MemLast == "Importer"));
            Directory.Delete(folder, true);
        }

        private static void PreviewAndProcess(AppDriver app, ImportViewModel viewModel, string done)
        {
            app.Do(() => viewModel.PreviewCommand.Execute(null));
            // Preview opens a PopupPage, and Process is allowed only after that popup is closed.
            app.WaitFor(() => AppHost.Invoke(() => Popup.Open.OfType<PopupPage>().Any()));
            app.Do(() => Popup.Open.OfType<PopupPage>().Last().Close());
            app.WaitFor(() => viewModel.AllowProcess);
            app.Do(() => viewModel.ProcessCommand.Execute(null));
            WaitForAlert(app, done);
            // Processing disables Process again, so the next call starts from the same state.
            app.WaitFor(() => !viewModel.AllowProcess);
        }
    }
}
