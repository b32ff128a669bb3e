using JalsaLor.Maui.Resources.Translations;
using JalsaLor.Maui.ViewModel;
using JalsaLor.Models;

namespace JalsaLor.Maui.View;

public partial class GroupPage : ContentPage
{	
	public GroupPage(GroupViewModel viewModel)
	{
		InitializeComponent();
		BindingContext=viewModel;
	}

	private async void DeleteYouth(object sender, EventArgs e)
	{
		var button = (ImageButton)sender;
		var viewModel = (GroupViewModel)BindingContext;
		await viewModel.DeleteMemberFromGroup(button.ClassId);
	}

	private DataTemplate MemberTemplate => new DataTemplate(() =>
	{
		var deleteButton = new ImageButton
		{
			Style = FindStyle("LittleButton"),
			Margin = new Thickness(5, 0, 0, 0)
		};
		deleteButton.Clicked += DeleteYouth;
		deleteButton.SetBinding(Element.ClassIdProperty, nameof(Member.MemId));
		deleteButton.Source = ImageSource.FromFile("linkvariantminusblue.png");
		deleteButton.Background = Brush.Transparent;
		deleteButton.VerticalOptions = LayoutOptions.Center;
		ToolTipProperties.SetText(deleteButton, AppResources.RemoveMember);
		deleteButton.SetBinding(VisualElement.IsVisibleProperty, nameof(Member.ShowDeleteOnMemberPage));

		var readOnlyCheckBox = new CheckBox();
		readOnlyCheckBox.SetBinding(CheckBox.IsCheckedProperty, nameof(Member.MemReadOnly));
		readOnlyCheckBox.VerticalOptions = LayoutOptions.End;
		readOnlyCheckBox.Margin = new Thickness(0, 0, 0, 0);
		ToolTipProperties.SetText(readOnlyCheckBox, AppResources.ReadOnly);
		readOnlyCheckBox.SetBinding(VisualElement.IsEnabledProperty, nameof(Member.ShowDeleteOnMemberPage));

		var nameLabel = new Label
		{
			Style = FindStyle("MediumLabel")
		};
		nameLabel.SetBinding(Label.TextProperty, nameof(Member.MemFirst));
		nameLabel.VerticalOptions = LayoutOptions.Center;
		nameLabel.LineBreakMode = LineBreakMode.TailTruncation;

		var row = new HorizontalStackLayout
		{
			VerticalOptions = LayoutOptions.Center,
			Margin = new Thickness(0),
			Padding = new Thickness(0)
		};
		row.Children.Add(deleteButton);
		row.Children.Add(readOnlyCheckBox);
		row.Children.Add(nameLabel);

		return new ViewCell { View = row };
	});

	private Style FindStyle(string key)
	{
		if (Resources.TryGetValue(key, out var value))
			return (Style)value;
		return (Style)Application.Current.Resources[key];
	}
}
