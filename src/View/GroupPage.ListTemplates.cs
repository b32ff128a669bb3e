/*
 * Builds, in code, the view for each row of the youth and adults lists: a remove button, a
 * read-only check box and the first name side by side, wrapped in a ViewCell. Each row's controls
 * bind by property name to that row's Member. Both templates need root set before LoadDataTemplate
 * runs, since the styles and the click handlers come from the page. FindStyle resolves the style
 * keys, looking in the page's resources before the application's.
 */
using JalsaLor.Maui.Resources.Translations;
using JalsaLor.Maui.ViewModel;
using JalsaLor.Models;

namespace JalsaLor.Maui.View;

public partial class GroupPage : ContentPage
{	
	/// <summary>
	/// A row of the youth list (YouthList's DataTemplate loads it): remove button, read-only check box, name
	/// </summary>
	private sealed class YouthListTemplate
	{
		public object[] parentValues;
		/// <summary>
		/// The owning page, which LoadDataTemplate uses for FindStyle and DeleteYouth, so it must
		/// be set before that method is called.
		/// </summary>
		public GroupPage root;

		public object LoadDataTemplate()
		{
			var deleteButton = new ImageButton
			{
				Style = root.FindStyle("LittleButton"),
				Margin = new Thickness(5, 0, 0, 0)
			};
			deleteButton.Clicked += root.DeleteYouth;
			// Puts the row member's MemId on the button's ClassId, so the clicked button, passed
			// to DeleteYouth as sender, carries the id of its row.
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
			// The flag that shows the remove button also enables the check box, so in rows without
			// it the read-only state is shown but cannot be changed.
			readOnlyCheckBox.SetBinding(VisualElement.IsEnabledProperty, nameof(Member.ShowDeleteOnMemberPage));

			var nameLabel = new Label
			{
				Style = root.FindStyle("MediumLabel")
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
		}
	}

	/// <summary>
	/// A row of the adults list (AdultsList's DataTemplate loads it): remove button, read-only check box, name
	/// </summary>
	private sealed class AdultsListTemplate
	{
		public object[] parentValues;
		public GroupPage root;

		public object LoadDataTemplate()
		{
			ImageButton deleteButton = new()
			{
				Style = root.FindStyle("LittleButton"),
				Margin = new(5, 0, 0, 0),
				Source = "linkvariantoffblue.png",
				Background = Brush.Transparent,
				VerticalOptions = LayoutOptions.Center
			};
			// Adults rows use DeleteAdult and a different icon; the bindings and layout otherwise
			// match the youth row.
			deleteButton.Clicked += root.DeleteAdult;
			deleteButton.SetBinding(Element.ClassIdProperty, "MemId");
			deleteButton.SetBinding(VisualElement.IsVisibleProperty, "ShowDeleteOnMemberPage");
			ToolTipProperties.SetText(deleteButton, JalsaLor.Maui.Resources.Translations.AppResources.RemoveMember);

			CheckBox readOnlyBox = new()
			{
				VerticalOptions = LayoutOptions.End,
				Margin = new Thickness(0, 0, 0, 0)
			};
			readOnlyBox.SetBinding(CheckBox.IsCheckedProperty, "MemReadOnly");
			readOnlyBox.SetBinding(VisualElement.IsEnabledProperty, "ShowDeleteOnMemberPage");
			ToolTipProperties.SetText(readOnlyBox, JalsaLor.Maui.Resources.Translations.AppResources.ReadOnly);

			Label nameLabel = new()
			{
				Style = root.FindStyle("MediumLabel"),
				VerticalOptions = LayoutOptions.Center,
				LineBreakMode = LineBreakMode.TailTruncation
			};
			nameLabel.SetBinding(Label.TextProperty, "MemFirst");

			HorizontalStackLayout horizontalStackLayout = new()
			{
				VerticalOptions = LayoutOptions.Center,
				Margin = 0,
				Padding = 0,
				Children =
				{
					deleteButton,
					readOnlyBox,
					nameLabel
				}
			};

			ViewCell viewCell = new()
			{
				View = horizontalStackLayout
			};

			return viewCell;
		}
	}

	/// <summary>
	/// Page resources win: a key defined on both the page and the application returns the page's
	/// style.
	/// </summary>
	private Style FindStyle(string key)
	{
		if (Resources.TryGetValue(key, out var value))
			return (Style)value;
		// Throws when the key is in neither dictionary, and the cast throws if the value found is
		// not a Style.
		return (Style)Application.Current.Resources[key];
	}
}
