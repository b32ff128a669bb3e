using CommunityToolkit.Maui.Behaviors;
using JalsaLor.Maui.ViewModel;

namespace JalsaLor.Maui.View;

public partial class EventEdit : ContentPage
{
	public EventEdit()
	{	
		InitializeComponent();
	}

	private void InitializeComponent()
	{
		this.SetBinding(TitleProperty, "UnitEvent.EveTitle");

		var appearingBehavior = new EventToCommandBehavior { EventName = nameof(Appearing) };
		appearingBehavior.SetBinding(EventToCommandBehavior.CommandProperty, nameof(UnitEventEditModel.AppearingCommand));
		Behaviors.Add(appearingBehavior);

		var titleEntry = new Entry();
		titleEntry.SetBinding(Entry.TextProperty, "UnitEvent.EveTitle");

		var whereEntry = new Entry();
		whereEntry.SetBinding(Entry.TextProperty, "UnitEvent.EveWhere");

		var meetAtEntry = new Entry();
		meetAtEntry.SetBinding(Entry.TextProperty, "UnitEvent.EveMeetAt");

		var descriptionEditor = new Editor();
		descriptionEditor.SetBinding(Editor.TextProperty, "UnitEvent.EveDescription");

		var whenDatePicker = new DatePicker();
		whenDatePicker.SetBinding(DatePicker.DateProperty, nameof(UnitEventEditModel.ModelWhenDate));
		var whenTimePicker = new TimePicker();
		whenTimePicker.SetBinding(TimePicker.TimeProperty, nameof(UnitEventEditModel.ModelWhenTime));

		var endDatePicker = new DatePicker();
		endDatePicker.SetBinding(DatePicker.DateProperty, nameof(UnitEventEditModel.ModelEndDate));
		var endTimePicker = new TimePicker();
		endTimePicker.SetBinding(TimePicker.TimeProperty, nameof(UnitEventEditModel.ModelEndTime));

		var costEntry = new Entry { Keyboard = Keyboard.Numeric };
		costEntry.SetBinding(Entry.TextProperty, "UnitEvent.EveCost");

		var createGroupCheckBox = new CheckBox();
		createGroupCheckBox.SetBinding(CheckBox.IsCheckedProperty, nameof(UnitEventEditModel.CreateGroup));

		var cutoffDatePicker = new DatePicker();
		cutoffDatePicker.SetBinding(DatePicker.DateProperty, nameof(UnitEventEditModel.ModelCutoffDate));
		var cutoffTimePicker = new TimePicker();
		cutoffTimePicker.SetBinding(TimePicker.TimeProperty, nameof(UnitEventEditModel.ModelCutoffTime));

		var reminder1DatePicker = new DatePicker();
		reminder1DatePicker.SetBinding(DatePicker.DateProperty, nameof(UnitEventEditModel.ModelReminder1Date));
		var reminder1TimePicker = new TimePicker();
		reminder1TimePicker.SetBinding(TimePicker.TimeProperty, nameof(UnitEventEditModel.ModelReminder1Time));

		var reminder2DatePicker = new DatePicker();
		reminder2DatePicker.SetBinding(DatePicker.DateProperty, nameof(UnitEventEditModel.ModelReminder2Date));
		var reminder2TimePicker = new TimePicker();
		reminder2TimePicker.SetBinding(TimePicker.TimeProperty, nameof(UnitEventEditModel.ModelReminder2Time));

		var reminder3DatePicker = new DatePicker();
		reminder3DatePicker.SetBinding(DatePicker.DateProperty, nameof(UnitEventEditModel.ModelReminder3Date));
		var reminder3TimePicker = new TimePicker();
		reminder3TimePicker.SetBinding(TimePicker.TimeProperty, nameof(UnitEventEditModel.ModelReminder3Time));

		var newShiftsEntry = new Entry();
		newShiftsEntry.SetBinding(Entry.TextProperty, nameof(UnitEventEditModel.NewEventShifts));
		var addShiftsButton = new Button { Text = "+" };
		addShiftsButton.SetBinding(Button.CommandProperty, nameof(UnitEventEditModel.AddNewShiftsCommand));
		var shiftsView = new CollectionView();
		shiftsView.SetBinding(ItemsView.ItemsSourceProperty, nameof(UnitEventEditModel.DisplayVisibleShifts));

		var newNeedsEntry = new Entry();
		newNeedsEntry.SetBinding(Entry.TextProperty, nameof(UnitEventEditModel.NewEventNeeds));
		var addNeedsButton = new Button { Text = "+" };
		addNeedsButton.SetBinding(Button.CommandProperty, nameof(UnitEventEditModel.AddNewNeedsCommand));
		var needsView = new CollectionView();
		needsView.SetBinding(ItemsView.ItemsSourceProperty, nameof(UnitEventEditModel.DisplayVisibleNeeds));

		Content = new ScrollView
		{
			Content = new VerticalStackLayout
			{
				Children =
				{
					titleEntry,
					whereEntry,
					meetAtEntry,
					descriptionEditor,
					new HorizontalStackLayout { Children = { whenDatePicker, whenTimePicker } },
					new HorizontalStackLayout { Children = { endDatePicker, endTimePicker } },
					costEntry,
					createGroupCheckBox,
					new HorizontalStackLayout { Children = { cutoffDatePicker, cutoffTimePicker } },
					new HorizontalStackLayout { Children = { reminder1DatePicker, reminder1TimePicker } },
					new HorizontalStackLayout { Children = { reminder2DatePicker, reminder2TimePicker } },
					new HorizontalStackLayout { Children = { reminder3DatePicker, reminder3TimePicker } },
					new HorizontalStackLayout { Children = { newShiftsEntry, addShiftsButton } },
					shiftsView,
					new HorizontalStackLayout { Children = { newNeedsEntry, addNeedsButton } },
					needsView
				}
			}
		};
	}
}
