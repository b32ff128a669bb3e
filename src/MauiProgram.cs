/*
 * Builds the MAUI app. It registers App as the application, adds the Community Toolkit, and puts
 * each service, view model and page into the dependency container, so that pages and view models
 * get their constructor arguments from it. Each page is registered next to its view model with the
 * same lifetime. The built MauiApp is then returned to the caller.
 */
using CommunityToolkit.Maui;
using JalsaLor.Maui.Model;
using JalsaLor.Maui.Services;
using JalsaLor.Maui.View;
using JalsaLor.Maui.ViewModel;

namespace JalsaLor.Maui;

/// <summary>
/// The start: the app with its services, view models and pages
/// </summary>
public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .UseMauiCommunityToolkit();

        // There is one Info and one JalsaLorService for the whole app. Every view model that takes
        // them in its constructor, such as GroupViewModel, gets the same instances, so what one
        // view model keeps in Info is seen by all the others.
        builder.Services.AddSingleton<Info>();
        builder.Services.AddSingleton<JalsaLorService>();

        // the tabs live as long as the app
        builder.Services.AddSingleton<LoadingViewModel>();
        builder.Services.AddSingleton<LoadingPage>();
        builder.Services.AddSingleton<ChatsViewModel>();
        builder.Services.AddSingleton<ChatsPage>();
        builder.Services.AddSingleton<UnitEventsViewModel>();
        builder.Services.AddSingleton<EventsPage>();
        builder.Services.AddSingleton<MoreViewModel>();
        builder.Services.AddSingleton<MorePage>();
        builder.Services.AddSingleton<SettingsViewModel>();
        builder.Services.AddSingleton<SettingsPage>();

        // pushed pages are new each time
        builder.Services.AddTransient<ChatViewModel>();
        builder.Services.AddTransient<ChatPage>();
        builder.Services.AddTransient<UnitEventViewModel>();
        builder.Services.AddTransient<EventPage>();
        builder.Services.AddTransient<UnitEventEditModel>();
        builder.Services.AddTransient<EventEdit>();
        builder.Services.AddTransient<MembersViewModel>();
        builder.Services.AddTransient<MembersPage>();
        builder.Services.AddTransient<MemberViewModel>();
        builder.Services.AddTransient<MemberPage>();
        builder.Services.AddTransient<FamilyInfoViewModel>();
        builder.Services.AddTransient<FamilyInfoPage>();
        builder.Services.AddTransient<GroupsViewModel>();
        builder.Services.AddTransient<GroupsPage>();
        builder.Services.AddTransient<GroupViewModel>();
        builder.Services.AddTransient<GroupPage>();
        builder.Services.AddTransient<AboutViewModel>();
        builder.Services.AddTransient<AboutPage>();
        builder.Services.AddTransient<ImportViewModel>();
        builder.Services.AddTransient<ImportPage>();

        return builder.Build();
    }
}
