using JalsaLor.Maui.ViewModel;
using JalsaLor.Models;
using System.Text;

namespace JalsaLor.Maui.View;

public partial class GroupPage : ContentPage
{
	ConvViewModel _model; // from ConvPage, from IdeasPage or GroupListPage
	Conv Conv => _model.Conv;

	MemberSearchViewModel _search;
	MemberViewModel _member;

	public GroupPage(ConvViewModel model)
	{
		InitializeComponent();
		Members.ItemTemplate = new DataTemplate(() =>
		{
			ImageButton deleteButton = new()
			{
				Style = FindStyle("LittleButton"),
				Margin = new(5, 0, 0, 0),
				Source = "linkvariantoffblue.png",
				Background = Brush.Transparent,
				VerticalOptions = LayoutOptions.Center
			};
			deleteButton.Clicked += DeleteAdult;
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
				Style = FindStyle("MediumLabel"),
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
		});
		GrpName.Text = "";
		GrpMembers.Text = "";

		BindingContext = _model = model;
		_search = new MemberSearchViewModel();
		SrchView.BindingContext = _search;
		_member = new MemberViewModel();
		AdultView.BindingContext = _member;
	}

	Style FindStyle(string key)
	{
		if (Resources.TryGetValue(key, out object value) || Application.Current.Resources.TryGetValue(key, out value))
			return (Style)value;
		return null;
	}

	async protected override void OnAppearing()
	{
		Members.BindingContext = Conv;
		DoDisplay();

		var _ = JalsaLor.Maui.Resources.Translations.TranslateExtension.Instance; // Translations to non-English in object initializers

		var commandManager = JalsaLorService.Instance.CommandManager;      // singleton service
		if (commandManager.Command != CommandManager.Commands.None)        // does it need updating?
			switch (commandManager.Command)
			{
				case CommandManager.Commands.AddedMember:
					try
					{
						await JalsaLorService.Instance.RequestMembersList(Conv.GrpId);
					}
					catch (Exception ex)
					{
						System.Diagnostics.Debug.WriteLine(ex.Message);
					}
					break;
				default:
					throw new Exception("Command must be set");
			}
		DoDisplay();
	}

	async void DeleteAdult(object sender, EventArgs args) // sender equals the delete button of the member
	{
		await JalsaLorService.Instance.SendDeleteMemberFromGroup(_model.MemGuidEmail, Conv.GrpId, Int32.Parse(((ImageButton)sender).ClassId));
	}

	void DoDisplay()
	{
		GrpName.Text = Conv.GrpName;
		GrpMembers.Text = $"{"AppResources.Association".Translations()} '{Conv.GrpAssociation}', {Conv.Members.Count} " + "AppResources.Persons".Translations() + $", {AgeString(Conv.GrpAge)}, {Conv.GrpSex}";
		GrpDescription.Text = Conv.GrpComment;
		GrpLocation.Text = $"{"AppResources.ActivityLocationLabel".Translations()}: {Conv.GrpCity} {Conv.GrpLocation}";

		StringBuilder invation = new("");

		invation.Append("AppResources.Location".Translations());
		invation.Append(": ");
		invation.Append(Conv.GrpCity);
		switch (Conv.GrpLocation.TrimEnd())
		{
			case "Speldag":
				invation.Append("AppResources.BeforeTheActivity".Translations());
				break;
			default:
				invation.Append(Conv.GrpLocation);
				break;
		}
		invation.Append(Conv.GrpInfo);
		invation.Append("AppResources.NoOfMembers".Translations());
		invation.Append(": ");
		invation.Append(Conv.Members.Count);

		GrpInvitation.Text = "AppResources.InvitationTo".Translations() + "- "+invation.ToString();

		Picture.IsVisible = Conv.GrpPhotoName != "";
	}

	void OnNameSearchClicked(System.Object sender, System.EventArgs e)
	{
		if (_search.NameSearched) return; // already solved on keyboard button

		_search._model = this._model;
		_search.SearchForName();
	}

	void OnPostcodeSearchClicked(System.Object sender, System.EventArgs e)
	{
		if (_search.NameSearched) return; // already solved on keyboard button

		_search._model = this._model;
		_search.SearchForPostcode();
	}

	private static string AgeString(int age)
	{
		return (age >= 10 && age != 20) ? "10 " + "AppResources.Plus".Translations() : age.ToString() + "AppResources.PlusTag".Translations();
	}
}
