/*
 * Registers a Shell route for each of fourteen page types when the shell is built, so navigation
 * can open those pages by route string and not only through items declared in the XAML.
 */
using JalsaLor.Maui.Resources.Translations;
using JalsaLor.Maui.View;
using CommunityToolkit.Maui.Behaviors;

namespace JalsaLor.Maui;

/// <summary>
/// Interaction logic for AppShell.xaml
/// </summary>
public partial class AppShell : Shell
{
	public AppShell()
	{
		InitializeComponent();

        //Register all the routes for the AppShell

        Routing.RegisterRoute(nameof(PopupPage), typeof(PopupPage));
        // Each route string is the class name taken from nameof, so renaming a page class also
        // renames its route and breaks any navigation that spells the old name as a literal.
        Routing.RegisterRoute(nameof(PopupSelect), typeof(PopupSelect));
        Routing.RegisterRoute(nameof(PopupSelectMember), typeof(PopupSelectMember));
        Routing.RegisterRoute(nameof(PopupGroupMembers), typeof(PopupGroupMembers));
        Routing.RegisterRoute(nameof(EventPage), typeof(EventPage));
        Routing.RegisterRoute(nameof(EventEdit), typeof(EventEdit));
        Routing.RegisterRoute(nameof(ImportPage), typeof(ImportPage));
        Routing.RegisterRoute(nameof(AboutPage), typeof(AboutPage));
        Routing.RegisterRoute(nameof(FamilyInfoPage), typeof(FamilyInfoPage));
        Routing.RegisterRoute(nameof(MemberPage), typeof(MemberPage));
        Routing.RegisterRoute(nameof(MembersPage), typeof(MembersPage));
        Routing.RegisterRoute(nameof(ChatPage), typeof(ChatPage));
        Routing.RegisterRoute(nameof(GroupPage), typeof(GroupPage));
        Routing.RegisterRoute(nameof(GroupsPage), typeof(GroupsPage));
    }
}
