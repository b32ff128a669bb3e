/*
 * Builds the group editing page in code: it registers the named controls in the page's name scope
 * and binds the title, toolbar and rows to view-model paths. Everything sits in a ten-row,
 * two-column grid inside a vertical scroll view. The youth and adult lists share row 7, the only
 * star-sized row, and each is shown through its own bound flag.
 */
#pragma warning disable CS1591, CS0169, CS8618, CA2008

using Microsoft.Maui;
using Microsoft.Maui.Controls;
using JalsaLor.Maui.Resources.Translations;

namespace JalsaLor.Maui.View
{
	public partial class GroupPage : ContentPage
	{
		/// <summary>
		/// These are created in InitializeComponent, which must run before anything reads them.
		/// </summary>
		private ToolbarItem ToolBarSaveItem;
		private ToolbarItem ToolBarDeleteItem;
		private ToolbarItem ToolBarAuditItem;
		private Grid Grid;
		private Entry GroupNameEntry;
		private Label GroupNameLabel;
		/// <summary>
		/// All three share the radio group "Select", so checking one clears the others; Both starts
		/// checked.
		/// </summary>
		private RadioButton Adults;
		private RadioButton Youth;
		private RadioButton Both;
		private ImageButton AddYouthButton;
		private Image PencilOffYouth;
		private ListView YouthList;
		private ImageButton AddAdultButton;
		private Image PencilOffAdults;
		private ListView AdultsList;
		private VerticalStackLayout LastUpdated;

		/// <summary>
		/// These attributes tell nullable analysis that every listed field is set when the method
		/// returns. StaticStyle looks a key up in the page's resources first, then in the
		/// application's.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(ToolBarSaveItem))]
		[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(ToolBarDeleteItem))]
		[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(ToolBarAuditItem))]
		[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(Grid))]
		[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(GroupNameEntry))]
		[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(GroupNameLabel))]
		[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(Adults))]
		[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(Youth))]
		[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(Both))]
		[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(AddYouthButton))]
		[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(PencilOffYouth))]
		[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(YouthList))]
		[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(AddAdultButton))]
		[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(PencilOffAdults))]
		[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(AdultsList))]
		[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(LastUpdated))]
		private void InitializeComponent()
		{
			Style StaticStyle(string key) =>
				(Style)(Resources.TryGetValue(key, out var value) ? value : Application.Current.Resources[key]);

			ToolBarSaveItem = new ToolbarItem();
			ToolBarDeleteItem = new ToolbarItem();
			ToolBarAuditItem = new ToolbarItem();
			Grid = new Grid();
			GroupNameEntry = new Entry();
			GroupNameLabel = new Label();
			Adults = new RadioButton();
			Youth = new RadioButton();
			Both = new RadioButton();
			AddYouthButton = new ImageButton();
			PencilOffYouth = new Image();
			YouthList = new ListView();
			AddAdultButton = new ImageButton();
			PencilOffAdults = new Image();
			AdultsList = new ListView();
			LastUpdated = new VerticalStackLayout();

			var nameScope = global::Microsoft.Maui.Controls.Internals.NameScope.GetNameScope(this) ?? new global::Microsoft.Maui.Controls.Internals.NameScope();
			global::Microsoft.Maui.Controls.Internals.NameScope.SetNameScope(this, nameScope);
			foreach ((string name, Element element) in new (string, Element)[]
			{
				("ToolBarSaveItem", ToolBarSaveItem),
				("ToolBarDeleteItem", ToolBarDeleteItem),
				("ToolBarAuditItem", ToolBarAuditItem),
				("Grid", Grid),
				("GroupNameEntry", GroupNameEntry),
				("GroupNameLabel", GroupNameLabel),
				("Adults", Adults),
				("Youth", Youth),
				("Both", Both),
				("AddYouthButton", AddYouthButton),
				("PencilOffYouth", PencilOffYouth),
				("YouthList", YouthList),
				("AddAdultButton", AddAdultButton),
				("PencilOffAdults", PencilOffAdults),
				("AdultsList", AdultsList),
				("LastUpdated", LastUpdated),
			})
			{
				nameScope.RegisterName(name, element);
				if (element.StyleId == null) element.StyleId = name;
			}

			// Page
			SetBinding(TitleProperty, "CurrentGroup.GroName");
			SetValue(global::Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);

			// Toolbar
			var cancelItem = new ToolbarItem { Text = AppResources.Cancel };
			cancelItem.SetBinding(MenuItem.CommandProperty, "CancelGroupEditCommand");
			cancelItem.IconImageSource = ImageSource.FromFile("cancelwhite.png");
			ToolbarItems.Add(cancelItem);

			ToolBarSaveItem.Text = AppResources.Save;
			ToolBarSaveItem.SetBinding(MenuItem.CommandProperty, "SaveGroupEditCommand");
			ToolBarSaveItem.IconImageSource = ImageSource.FromFile("contentsavewhite.png");
			ToolbarItems.Add(ToolBarSaveItem);

			ToolBarDeleteItem.Text = AppResources.Delete;
			ToolBarDeleteItem.SetBinding(MenuItem.IsEnabledProperty, "IsCM");
			ToolBarDeleteItem.SetBinding(MenuItem.CommandProperty, "DeleteGroupCommand");
			ToolBarDeleteItem.IconImageSource = ImageSource.FromFile("deletewhite.png");
			ToolbarItems.Add(ToolBarDeleteItem);

			ToolBarAuditItem.Text = AppResources.Audit;
			ToolBarAuditItem.SetBinding(MenuItem.IsEnabledProperty, "IsCM");
			ToolBarAuditItem.SetBinding(MenuItem.CommandProperty, "AuditCommand");
			ToolBarAuditItem.IconImageSource = ImageSource.FromFile("clipboardcheckoutlinewhite.png");
			ToolbarItems.Add(ToolBarAuditItem);

			// Scroll view with swipe gesture
			var scrollView = new ScrollView
			{
				Margin = new Thickness(5, 15, 5, 10),
				Orientation = ScrollOrientation.Vertical,
			};
			var swipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
			swipe.Swiped += OnSwiped;
			scrollView.GestureRecognizers.Add(swipe);

			// Grid layout
			Grid.RowSpacing = 5;
			Grid.ColumnSpacing = 10;
			foreach (GridLength height in new[]
			{
				GridLength.Auto, GridLength.Auto, GridLength.Auto, GridLength.Auto, GridLength.Auto,
				GridLength.Auto, GridLength.Auto, GridLength.Star, GridLength.Auto, GridLength.Auto,
			})
			{
				Grid.RowDefinitions.Add(new RowDefinition(height));
			}
			Grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
			Grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));

			// Row 0: group name
			var groupNameRow = new HorizontalStackLayout();
			Grid.SetRow(groupNameRow, 0);
			Grid.SetColumn(groupNameRow, 0);
			Grid.SetColumnSpan(groupNameRow, 2);

			var groupNameCaption = new Label
			{
				Style = StaticStyle("SmallLabelBold"),
				Text = AppResources.GroupName,
				VerticalOptions = LayoutOptions.Center,
			};
			groupNameRow.Children.Add(groupNameCaption);

			GroupNameEntry.Style = StaticStyle("MediumLabel");
			GroupNameEntry.SetBinding(Entry.TextProperty, "CurrentGroup.GroName");
			GroupNameEntry.MaxLength = 30;
			GroupNameEntry.IsSpellCheckEnabled = true;
			groupNameRow.Children.Add(GroupNameEntry);

			GroupNameLabel.Style = StaticStyle("MediumLabel");
			GroupNameLabel.SetBinding(Label.TextProperty, "CurrentGroup.GroName");
			GroupNameLabel.Margin = new Thickness(10, 0, 0, 0);
			groupNameRow.Children.Add(GroupNameLabel);
			Grid.Children.Add(groupNameRow);

			// Row 2: event
			var eventRow = new HorizontalStackLayout();
			Grid.SetRow(eventRow, 2);
			Grid.SetColumn(eventRow, 0);
			Grid.SetColumnSpan(eventRow, 2);
			eventRow.SetBinding(VisualElement.IsVisibleProperty, "HasEvent");

			var eventCaption = new Label
			{
				Style = StaticStyle("SmallLabelBold"),
				Text = AppResources.EventName,
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness(5, 0, 10, 0),
			};
			eventRow.Children.Add(eventCaption);

			var eventTitleLabel = new Label { Style = StaticStyle("MediumLabel") };
			eventTitleLabel.SetBinding(Label.TextProperty, "EventTitle");
			eventTitleLabel.VerticalOptions = LayoutOptions.Center;
			eventRow.Children.Add(eventTitleLabel);
			Grid.Children.Add(eventRow);

			// Row 3: separator
			var topLine = new BoxView();
			Grid.SetRow(topLine, 3);
			Grid.SetColumn(topLine, 0);
			topLine.Style = StaticStyle("ThinHorizontalLine");
			topLine.VerticalOptions = LayoutOptions.End;
			Grid.SetColumnSpan(topLine, 2);
			topLine.Margin = new Thickness(0, 20, 0, 0);
			Grid.Children.Add(topLine);

			// Row 4: member filter
			var filterBorder = new Border { Margin = new Thickness(5) };
			Grid.SetRow(filterBorder, 4);
			Grid.SetColumnSpan(filterBorder, 2);

			var filterRow = new HorizontalStackLayout();
			var showCaption = new Label
			{
				Style = StaticStyle("MediumLabelBold"),
				Text = AppResources.Show,
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness(5, 0, 15, 5),
			};
			filterRow.Children.Add(showCaption);

			Adults.GroupName = "Select";
			Adults.Content = AppResources.Adults;
			Adults.CheckedChanged += RadioButtonAdults_CheckedChanged;
			Adults.Style = StaticStyle("MediumLabel");
			filterRow.Children.Add(Adults);

			Youth.GroupName = "Select";
			Youth.Content = AppResources.Youth;
			Youth.CheckedChanged += RadioButtonYouth_CheckedChanged;
			Youth.Style = StaticStyle("MediumLabel");
			filterRow.Children.Add(Youth);

			Both.GroupName = "Select";
			Both.Content = AppResources.Both;
			Both.CheckedChanged += RadioButtonBoth_CheckedChanged;
			Both.Style = StaticStyle("MediumLabel");
			Both.IsChecked = true;
			filterRow.Children.Add(Both);

			filterBorder.Content = filterRow;
			Grid.Children.Add(filterBorder);

			// Row 5, column 0: youth header
			var youthHeader = new HorizontalStackLayout
			{
				VerticalOptions = LayoutOptions.Start,
				Margin = new Thickness(0, 7, 0, 0),
			};
			Grid.SetRow(youthHeader, 5);
			Grid.SetColumn(youthHeader, 0);
			youthHeader.SetBinding(VisualElement.IsVisibleProperty, "ShowYouth");

			var youthCaption = new Label
			{
				Style = StaticStyle("SmallLabelBold"),
				Text = AppResources.Youth,
				VerticalOptions = LayoutOptions.Center,
			};
			youthHeader.Children.Add(youthCaption);

			AddYouthButton.Style = StaticStyle("LittleButton");
			AddYouthButton.Margin = new Thickness(5, 0, 0, 0);
			AddYouthButton.SetBinding(ImageButton.CommandProperty, "AddYouthToGroupCommand");
			AddYouthButton.Source = ImageSource.FromFile("linkvariantplusblue.png");
			AddYouthButton.Background = Brush.Transparent;
			AddYouthButton.VerticalOptions = LayoutOptions.Start;
			AddYouthButton.HorizontalOptions = LayoutOptions.Start;
			AddYouthButton.SetValue(ToolTipProperties.TextProperty, AppResources.AddMember);
			youthHeader.Children.Add(AddYouthButton);
			Grid.Children.Add(youthHeader);

			// Row 6, column 0: youth tools
			var youthTools = new HorizontalStackLayout
			{
				VerticalOptions = LayoutOptions.Start,
				Margin = new Thickness(0, 7, 0, 0),
			};
			Grid.SetRow(youthTools, 6);
			Grid.SetColumn(youthTools, 0);
			youthTools.SetBinding(VisualElement.IsVisibleProperty, "ShowYouth");

			var youthSpacerButton = new ImageButton
			{
				Style = StaticStyle("SpacerButton"),
				Margin = new Thickness(5, 0, 0, 0),
			};
			youthSpacerButton.Clicked += DeleteAdult;
			youthSpacerButton.Source = ImageSource.FromFile("deleteblue.png");
			youthSpacerButton.Background = Brush.Transparent;
			youthSpacerButton.VerticalOptions = LayoutOptions.Center;
			youthTools.Children.Add(youthSpacerButton);

			PencilOffYouth.Scale = 0.8;
			PencilOffYouth.SetAppTheme(Image.SourceProperty, ImageSource.FromFile("penciloffoutline.png"), ImageSource.FromFile("penciloffoutlinewhite.png"));
			PencilOffYouth.Margin = new Thickness(5, 0, 0, 0);
			PencilOffYouth.Background = Brush.Transparent;
			PencilOffYouth.VerticalOptions = LayoutOptions.Start;
			PencilOffYouth.HorizontalOptions = LayoutOptions.Start;
			PencilOffYouth.SetValue(ToolTipProperties.TextProperty, AppResources.ReadOnly);
			youthTools.Children.Add(PencilOffYouth);
			Grid.Children.Add(youthTools);

			// Row 7, column 0: youth list
			Grid.SetRow(YouthList, 7);
			Grid.SetColumn(YouthList, 0);
			YouthList.SetBinding(ListView.ItemsSourceProperty, "YouthMembers");
			YouthList.SelectionMode = ListViewSelectionMode.None;
			YouthList.VerticalScrollBarVisibility = ScrollBarVisibility.Never;
			YouthList.SetBinding(VisualElement.IsVisibleProperty, "ShowYouth");
			YouthList.Style = StaticStyle("LvGroup");

			var youthTemplate = new DataTemplate();
			var youthTemplateLoader = new YouthListTemplate
			{
				parentValues = new object[] { youthTemplate, YouthList, Grid, scrollView, this },
				root = this,
			};
			youthTemplate.LoadTemplate = youthTemplateLoader.LoadDataTemplate;
			YouthList.ItemTemplate = youthTemplate;
			Grid.Children.Add(YouthList);

			// Row 5, column 1: adults header
			var adultsHeader = new HorizontalStackLayout
			{
				VerticalOptions = LayoutOptions.Start,
				Margin = new Thickness(0, 7, 0, 0),
			};
			Grid.SetRow(adultsHeader, 5);
			Grid.SetColumn(adultsHeader, 1);
			adultsHeader.SetBinding(VisualElement.IsVisibleProperty, "ShowAdults");

			var adultsCaption = new Label
			{
				Style = StaticStyle("SmallLabelBold"),
				Text = AppResources.Adults,
				VerticalOptions = LayoutOptions.Center,
			};
			adultsHeader.Children.Add(adultsCaption);

			AddAdultButton.Style = StaticStyle("LittleButton");
			AddAdultButton.Margin = new Thickness(5, 0, 0, 0);
			AddAdultButton.SetBinding(ImageButton.CommandProperty, "AddAdultToGroupCommand");
			AddAdultButton.Source = ImageSource.FromFile("linkvariantplusblue.png");
			AddAdultButton.Background = Brush.Transparent;
			AddAdultButton.VerticalOptions = LayoutOptions.Start;
			AddAdultButton.HorizontalOptions = LayoutOptions.Start;
			AddAdultButton.SetValue(ToolTipProperties.TextProperty, AppResources.AddMember);
			adultsHeader.Children.Add(AddAdultButton);
			Grid.Children.Add(adultsHeader);

			// Row 6, column 1: adults tools
			var adultsTools = new HorizontalStackLayout
			{
				VerticalOptions = LayoutOptions.Start,
				Margin = new Thickness(0, 7, 0, 0),
			};
			Grid.SetRow(adultsTools, 6);
			Grid.SetColumn(adultsTools, 1);
			adultsTools.SetBinding(VisualElement.IsVisibleProperty, "ShowAdults");

			var adultsSpacerButton = new ImageButton
			{
				Style = StaticStyle("SpacerButton"),
				Margin = new Thickness(5, 0, 0, 0),
			};
			adultsSpacerButton.Clicked += DeleteAdult;
			adultsSpacerButton.Source = ImageSource.FromFile("deleteblue.png");
			adultsSpacerButton.Background = Brush.Transparent;
			adultsSpacerButton.VerticalOptions = LayoutOptions.Center;
			adultsTools.Children.Add(adultsSpacerButton);

			PencilOffAdults.Scale = 0.8;
			PencilOffAdults.SetAppTheme(Image.SourceProperty, ImageSource.FromFile("penciloffoutline.png"), ImageSource.FromFile("penciloffoutlinewhite.png"));
			PencilOffAdults.Margin = new Thickness(5, 0, 0, 0);
			PencilOffAdults.Background = Brush.Transparent;
			PencilOffAdults.VerticalOptions = LayoutOptions.Start;
			PencilOffAdults.HorizontalOptions = LayoutOptions.Start;
			PencilOffAdults.SetValue(ToolTipProperties.TextProperty, AppResources.ReadOnly);
			adultsTools.Children.Add(PencilOffAdults);
			Grid.Children.Add(adultsTools);

			// Row 7, column 1: adults list
			Grid.SetRow(AdultsList, 7);
			Grid.SetColumn(AdultsList, 1);
			AdultsList.SetBinding(ListView.ItemsSourceProperty, "AdultMembers");
			AdultsList.SelectionMode = ListViewSelectionMode.None;
			AdultsList.VerticalScrollBarVisibility = ScrollBarVisibility.Never;
			AdultsList.SetBinding(VisualElement.IsVisibleProperty, "ShowAdults");
			AdultsList.Style = StaticStyle("LvGroup");

			var adultsTemplate = new DataTemplate();
			var adultsTemplateLoader = new AdultsListTemplate
			{
				parentValues = new object[] { adultsTemplate, AdultsList, Grid, scrollView, this },
				root = this,
			};
			adultsTemplate.LoadTemplate = adultsTemplateLoader.LoadDataTemplate;
			AdultsList.ItemTemplate = adultsTemplate;
			Grid.Children.Add(AdultsList);

			// Row 8: separator
			var bottomLine = new BoxView();
			Grid.SetRow(bottomLine, 8);
			Grid.SetColumn(bottomLine, 0);
			Grid.SetColumnSpan(bottomLine, 2);
			bottomLine.Style = StaticStyle("ThinHorizontalLine");
			bottomLine.VerticalOptions = LayoutOptions.End;
			bottomLine.Margin = new Thickness(0, 0, 0, -5);
			Grid.Children.Add(bottomLine);

			// Row 9: last update
			Grid.SetRow(LastUpdated, 9);
			Grid.SetColumn(LastUpdated, 0);
			Grid.SetColumnSpan(LastUpdated, 2);

			var lastUpdatedCaption = new Label
			{
				Style = StaticStyle("SmallLabelBold"),
				Text = AppResources.LastUpdated,
			};
			LastUpdated.Children.Add(lastUpdatedCaption);

			var lastUpdateRow = new HorizontalStackLayout();
			var lastUpdateTimeLabel = new Label { Style = StaticStyle("MediumLabel") };
			lastUpdateTimeLabel.SetBinding(Label.TextProperty, new Binding("LastUpdateTime", stringFormat: "{0:MMM dd, yyyy  h\\:mm tt}"));
			lastUpdateRow.Children.Add(lastUpdateTimeLabel);

			var lastUpdateUserButton = new ImageButton
			{
				Margin = new Thickness(10, 0, 0, 0),
				Style = StaticStyle("LittleButton"),
			};
			lastUpdateUserButton.SetBinding(ImageButton.CommandProperty, "ShowLastUpdateUserCommand");
			lastUpdateUserButton.SetBinding(VisualElement.IsEnabledProperty, "IsNotBusy");
			lastUpdateUserButton.SetBinding(ImageButton.CommandParameterProperty, "CurrentGroup.GroLastUpdateUser");
			lastUpdateUserButton.Padding = new Thickness(0);
			lastUpdateUserButton.Source = ImageSource.FromFile("accountquestionoutlineblue.png");
			lastUpdateUserButton.Background = Brush.Transparent;
			lastUpdateRow.Children.Add(lastUpdateUserButton);

			LastUpdated.Children.Add(lastUpdateRow);
			Grid.Children.Add(LastUpdated);

			scrollView.Content = Grid;
			Content = scrollView;
		}
	}

}
#pragma warning restore CS1591, CS0169, CS8618, CA2008
