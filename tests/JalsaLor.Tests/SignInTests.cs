/*
 * Tests the app's two ways to sign in. A first start with no stored secrets asks for a phone
 * number, then for a one-time password plus agreement to the terms; the password is read from the
 * server's Store. A later start signs in from the stored secrets. The helpers clear the secrets
 * and step through the LoadingPage views in that order; each step waits until the next view
 * becomes visible.
 */
using JalsaLor.Maui.Model;
using JalsaLor.Maui.Resources.Translations;
using JalsaLor.Maui.View;
using JalsaLor.Maui.ViewModel;
using Microsoft.Maui.Controls;
using Xunit;

namespace JalsaLor.Tests
{
    [Collection("Server")]
    public class SignInTests
    {
        private readonly ServerFixture _server;

        public SignInTests(ServerFixture server)
        {
            _server = server;
        }

        private AppDriver FirstStartWithPhone(string phone)
        {
            // With no stored secrets the app begins the first-start sign-in.
            Info.ClearAppSecrets();
            var app = new AppDriver(_server.Url);
            app.WaitForPage<LoadingPage>();
            // The phone lookup becomes visible only once the loading page has finished its own
            // checks.
            app.WaitFor(() => app.View<VisualElement>("EnterPhoneNumber").IsVisible);
            app.Do(() => app.View<Entry>("PhoneNumber").Text = phone);
            app.Do(() => app.View<Button>("LookupPhoneButton").SendClicked());
            // The code entry appears only after the server has found the number.
            app.WaitFor(() => app.View<VisualElement>("Enter2FA").IsVisible);
            return app;
        }

        private static void SubmitPassword(AppDriver app, string password)
        {
            app.Do(() =>
            {
                app.View<Entry>("OneTimePassword").Text = password;
                // The terms have to be accepted, or the code is refused before it is checked.
                app.View<CheckBox>("Accepted").IsChecked = true;
                app.View<Button>("CheckTwoFactorButton").SendClicked();
            });
        }

        [Fact]
        public async Task FirstStartSignsInWithPhoneNumberAndOneTimePassword()
        {
            AppDriver app = FirstStartWithPhone("(555) 555-0104");
            Assert.False(app.View<VisualElement>("EnterPhoneNumber").IsVisible);

            // The server's current one-time password for member 8, whose number was entered above.
            SubmitPassword(app, _server.Store.OneTimePassword(8));

            ChatsPage chats = app.WaitForPage<ChatsPage>();
            var viewModel = (ChatsViewModel)chats.BindingContext;
            app.WaitFor(() => viewModel.Chats.Count == 1);
            Assert.Equal("Troop 42", viewModel.Chats[0].ChaName);
            Info.AppSecrets secrets = await Info.GetAppSecrets();
            // A successful sign-in stores the secrets for that member.
            Assert.Equal(8, secrets.MemId);
        }

        [Fact]
        public async Task AWrongPasswordOrUntickedTermsAreRefused()
        {
            AppDriver app = FirstStartWithPhone("555-555-0112");
            string password = _server.Store.OneTimePassword(5);

            app.Do(() => app.View<Entry>("OneTimePassword").Text = password);
            app.Do(() => app.View<Button>("CheckTwoFactorButton").SendClicked());
            // Terms left unticked are refused before the code is checked.
            app.WaitFor(() => app.Alerts.Any(a => a.Message == AppResources.PleaseReviewAndAgree));

            // Picks a six-digit code that surely differs from the real one.
            SubmitPassword(app, password == "000000" ? "111111" : "000000");
            app.WaitFor(() => app.Alerts.Any(a => a.Message == AppResources.PleaseEnterTheOne));
            Assert.IsType<LoadingPage>(app.Page);
            // A refused code leaves the app on LoadingPage with no secrets stored.
            Assert.Null(await Info.GetAppSecrets());
        }

        [Fact]
        public async Task ALaterStartSignsInFromTheStoredSecrets()
        {
            await Info.SetAppSecrets(Info.AppSecrets.AppStatusNormal, 6, new DateTime(2030, 1, 1), "token-carol");
            var app = new AppDriver(_server.Url);

            // Carol's son has no phone number yet: she is sent to Settings to enter it
            app.WaitForPage<SettingsPage>();
            // With a youth lacking a phone, the start ends on Settings with an alert asking for
            // it.
            Assert.Contains(app.Alerts, a => a.Message == AppResources.PleaseEnterYouthPhone);
        }
    }
}
