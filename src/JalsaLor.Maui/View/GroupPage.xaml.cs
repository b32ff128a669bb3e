using JalsaLor.Maui.Services;
using JalsaLor.Maui.View.Images;
using JalsaLor.Maui.ViewModel;
using JalsaLor.Models;
namespace JalsaLor.Maui.View;

public partial class GroupPage : ContentPage
{
	public GroupPage()
	{
		InitializeComponent();
	}

	private void InitializeComponent()
	{
		this.SetBinding(TitleProperty, "CurrentGroup.GroName");

		var groupNameLabel = new Label { FontSize = 24, FontAttributes = FontAttributes.Bold };
		groupNameLabel.SetBinding(Label.TextProperty, "CurrentGroup.GroName");

		var eventGroupLabel = new Label { FontSize = 12 };
		eventGroupLabel.SetBinding(Label.TextProperty, "CurrentGroup.GroName");

		var eventTitleLabel = new Label { FontAttributes = FontAttributes.Bold };
		eventTitleLabel.SetBinding(Label.TextProperty, "EventTitle");

		var eventBorder = new Border
		{
			Padding = 10,
			Content = new VerticalStackLayout
			{
				Spacing = 4,
				Children = { eventGroupLabel, eventTitleLabel }
			}
		};
		eventBorder.SetBinding(IsVisibleProperty, "HasEvent");

		var showYouthSwitch = new Switch();
		showYouthSwitch.SetBinding(Switch.IsToggledProperty, "ShowYouth");

		var youthHeader = new HorizontalStackLayout
		{
			Spacing = 8,
			Children = { new Label { Text = "Youth", VerticalOptions = LayoutOptions.Center }, showYouthSwitch }
		};

		var addYouthButton = new Button { Text = "Add youth" };
		addYouthButton.SetBinding(Button.CommandProperty, "AddYouthToGroupCommand");
		addYouthButton.SetBinding(IsVisibleProperty, "ShowYouth");

		var youthList = new CollectionView();
		youthList.SetBinding(ItemsView.ItemsSourceProperty, "YouthMembers");
		youthList.SetBinding(IsVisibleProperty, "ShowYouth");

		var showAdultsSwitch = new Switch();
		showAdultsSwitch.SetBinding(Switch.IsToggledProperty, "ShowAdults");

		var adultsHeader = new HorizontalStackLayout
		{
			Spacing = 8,
			Children = { new Label { Text = "Adults", VerticalOptions = LayoutOptions.Center }, showAdultsSwitch }
		};

		var addAdultButton = new Button { Text = "Add adult" };
		addAdultButton.SetBinding(Button.CommandProperty, "AddAdultToGroupCommand");
		addAdultButton.SetBinding(IsVisibleProperty, "ShowAdults");

		var adultList = new CollectionView();
		adultList.SetBinding(ItemsView.ItemsSourceProperty, "AdultMembers");
		adultList.SetBinding(IsVisibleProperty, "ShowAdults");

		var lastUpdateButton = new Button();
		lastUpdateButton.SetBinding(Button.TextProperty, new Binding("LastUpdateTime", stringFormat: "Last updated {0:g}"));
		lastUpdateButton.SetBinding(Button.CommandProperty, "ShowLastUpdateUserCommand");
		lastUpdateButton.SetBinding(IsEnabledProperty, "IsNotBusy");
		lastUpdateButton.SetBinding(Button.CommandParameterProperty, "CurrentGroup.GroLastUpdateUser");

		Content = new ScrollView
		{
			Content = new VerticalStackLayout
			{
				Padding = 10,
				Spacing = 10,
				Children =
				{
					groupNameLabel,
					eventBorder,
					youthHeader,
					addYouthButton,
					youthList,
					adultsHeader,
					addAdultButton,
					adultList,
					lastUpdateButton
				}
			}
		};
	}
}
