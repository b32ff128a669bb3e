/*
 * Code-behind for a page that edits one event through a bound view model. The constructor binds
 * the model, sets its chat-master flag, removes the save toolbar item when saving is not allowed,
 * and listens for changes to the start date picker. On the first appearance only, the event's
 * start, end, optional cutoff and up to three reminder times are split into separate date and time
 * fields on the view model. The radio buttons are set to match the stored values, and a lowest
 * selectable date is applied to every date picker. Handlers then keep the view in step with edits
 * and pass bring and cover button clicks to the view model, using each button's ClassId.
 */
using JalsaLor.Maui.Model;
using JalsaLor.Maui.Helpers;

namespace JalsaLor.Maui.View
{
    public partial class EventEdit : ContentPage
    {
        ViewModel.UnitEventEditModel _viewModel;
        /// <summary>
        /// Lets OnAppearing load values only once, so later appearances do not overwrite what the
        /// user has edited.
        /// </summary>
        private bool _needInitial = true;

        public EventEdit(ViewModel.UnitEventEditModel viewModel, Info info)
        {
            InitializeComponent();
            BindingContext = _viewModel = viewModel;
            // IsCM must be set here because the toolbar check below reads it.
            _viewModel.IsCM = Shared.IsChatMaster(info);

            // The save item is removed, not hidden, when it is disabled or the user is not chat
            // master, and nothing here adds it back.
            if (!ToolBarSaveItem.IsEnabled || !viewModel.IsCM)
                ToolbarItems.Remove(ToolBarSaveItem);

            // Fires for every property change of the start date picker, not only its Date.
            WhenDate.PropertyChanged += WhenDateChange;
        }

        protected override void OnAppearing()
        {
            if (_needInitial)
                _needInitial = false;
            else
                return;

            try
            {
                // Each optional time is converted to local time or stays null; these nulls later
                // choose the radio buttons and the lowest picker date.
                DateTime? cod = _viewModel.UnitEvent.EveCutoffDateTime == null ? null : _viewModel.UnitEvent.EveCutoffDateTime.Value.ToLocalTime();
                DateTime? rd1 = _viewModel.UnitEvent.EveReminderDateTime1 == null ? null : _viewModel.UnitEvent.EveReminderDateTime1.Value.ToLocalTime();
                DateTime? rd2 = _viewModel.UnitEvent.EveReminderDateTime2 == null ? null : _viewModel.UnitEvent.EveReminderDateTime2.Value.ToLocalTime();
                DateTime? rd3 = _viewModel.UnitEvent.EveReminderDateTime3 == null ? null : _viewModel.UnitEvent.EveReminderDateTime3.Value.ToLocalTime();

                _viewModel.ModelWhenDate = _viewModel.UnitEvent.EveWhenDateTime;
                _viewModel.ModelEndDate = _viewModel.UnitEvent.EveEndDateTime;
                // A missing cutoff or reminder gives DateTime.MinValue as its date and midnight as
                // its time.
                _viewModel.ModelCutoffDate = cod == null ? DateTime.MinValue : cod.Value;
                _viewModel.ModelReminder1Date = rd1 == null ? DateTime.MinValue : rd1.Value;
                _viewModel.ModelReminder2Date = rd2 == null ? DateTime.MinValue : rd2.Value;
                _viewModel.ModelReminder3Date = rd3 == null ? DateTime.MinValue : rd3.Value;

                _viewModel.ModelWhenTime = _viewModel.UnitEvent.EveWhenDateTime.TimeOfDay;
                _viewModel.ModelEndTime = _viewModel.UnitEvent.EveEndDateTime.TimeOfDay;
                _viewModel.ModelCutoffTime = cod == null ? new TimeSpan(0, 0, 0) : cod.Value.TimeOfDay;
                _viewModel.ModelReminder1Time = rd1 == null ? new TimeSpan(0, 0, 0) : rd1.Value.TimeOfDay;
                _viewModel.ModelReminder2Time = rd2 == null ? new TimeSpan(0, 0, 0) : rd2.Value.TimeOfDay;
                _viewModel.ModelReminder3Time = rd3 == null ? new TimeSpan(0, 0, 0) : rd3.Value.TimeOfDay;

                // The reminder count is set by the first null, so reminders 1 and 2 set with 3
                // null gives "2", while a null reminder 1 gives "None" whatever follows.
                if (rd1 == null)
                {
                    Radio0.IsChecked = true;
                    _viewModel.Reminders = "None";
                }
                else if (rd2 == null)
                {
                    Radio1.IsChecked = true;
                    _viewModel.Reminders = "1";
                }
                else if (rd3 == null)
                {
                    Radio2.IsChecked = true;
                    _viewModel.Reminders = "2";
                }
                else
                {
                    Radio3.IsChecked = true;
                    _viewModel.Reminders = "3";
                }

                if (cod == null)
                {
                    Cutoff.IsVisible = false;
                    RadioNo.IsChecked = true;
                    _viewModel.Cutoff = "No";
                }
                else
                {
                    RadioYes.IsChecked = true;
                    _viewModel.Cutoff = "Yes";
                }

                // Starts from the next whole hour, so 14:37 today gives today at 15:00, and any
                // time in the 23:00 hour rolls over to tomorrow at 00:00.
                DateTime MoveDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, DateTime.Now.Hour, 0, 0).AddHours(1);
                // For a saved event, the start and any cutoff or reminder earlier than the next
                // hour lower the floor, so the pickers can still show those older dates.
                if (_viewModel.UnitEvent.EveId > 0)
                {
                    if (_viewModel.UnitEvent.EveWhenDateTime < MoveDate)
                        MoveDate = _viewModel.UnitEvent.EveWhenDateTime;

                    if (cod != null && cod < MoveDate)
                        MoveDate = cod.Value;

                    if (rd1 != null && rd1 < MoveDate)
                        MoveDate = rd1.Value;

                    if (rd2 != null && rd2 < MoveDate)
                        MoveDate = rd2.Value;

                    if (rd3 != null && rd3 < MoveDate)
                        MoveDate = rd3.Value;

                    // Moves the earliest value to the start of its day, then back seven days: a
                    // start three days ago at 18:30 becomes midnight ten days ago. A new event
                    // keeps the next whole hour as its floor.
                    MoveDate = MoveDate.AddMinutes(0 - MoveDate.Minute);
                    MoveDate = MoveDate.AddHours(0 - MoveDate.Hour);
                    MoveDate = MoveDate.AddDays(-7);

                    // The create-group option is hidden for an event that is already saved.
                    CreateGroupCheckBox.IsVisible = false;
                }
                WhenDate.MinimumDate = MoveDate;
                EndDate.MinimumDate = MoveDate;
                CutoffDate.MinimumDate = MoveDate;
                Reminder1Date.MinimumDate = MoveDate;
                Reminder2Date.MinimumDate = MoveDate;
                Reminder3Date.MinimumDate = MoveDate;

                if (_viewModel.UnitEvent.EveId > 0)
                {
                    // Times are set again after the minimum dates are applied.
                    _viewModel.ModelWhenTime = _viewModel.UnitEvent.EveWhenDateTime.TimeOfDay;
                    _viewModel.ModelEndTime = _viewModel.UnitEvent.EveEndDateTime.TimeOfDay;
                }
                else
                {
                    // A new event defaults to tomorrow at the next whole hour for both start and
                    // end, so 14:37 gives tomorrow at 15:00. Setting WhenDate.Date also raises the
                    // handler that keeps the end date from falling before the start date.
                    _viewModel.ModelWhenTime = MoveDate.TimeOfDay;
                    _viewModel.ModelEndTime = MoveDate.TimeOfDay;
                    WhenDate.Date = MoveDate.AddDays(1);
                    EndDate.Date = MoveDate.AddDays(1);
                }

                // Stored cutoff and reminder times are applied again, and absent ones keep the
                // midnight value set above.
                if (cod != null)
                    _viewModel.ModelCutoffTime = cod.Value.TimeOfDay;
                if (rd1 != null)
                    _viewModel.ModelReminder1Time = rd1.Value.TimeOfDay;
                if (rd2 != null)
                    _viewModel.ModelReminder2Time = rd2.Value.TimeOfDay;
                if (rd3 != null)
                    _viewModel.ModelReminder3Time = rd3.Value.TimeOfDay;

                EventTitle.Focus();
            }
            catch (Exception ex)
            {
                // Any failure while loading shows the full exception text. The alert is not
                // awaited, so OnAppearing returns before the user closes it.
                Shell.Current.DisplayAlert(JalsaLor.Maui.Resources.Translations.AppResources.ApplicationError, ex.ToString(), JalsaLor.Maui.Resources.Translations.AppResources.OK);
            }
        }

        /// <summary>
        /// Keeps at most two digits after the first point: "12.345" has 3 digits after the point at
        /// index 2, so the text is cut to "12.34". Setting Text raises this handler again with the
        /// shorter value, which then passes.
        /// </summary>
        private void Cost_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue.Contains('.'))
            {
                Entry entry = sender as Entry;
                if (e.NewTextValue.Length - 1 - e.NewTextValue.IndexOf(".") > 2)
                {
                    var newText = e.NewTextValue.Substring(0, e.NewTextValue.IndexOf(".") + 2 + 1);
                    entry.Text = newText;
                    entry.SelectionLength = newText.Length;
                }
            }

            //shows or hides the cost block
            if (_viewModel != null)
            {
                // the text typed: the binding may write it to EveCost only after this event
                if (decimal.TryParse(e.NewTextValue, out decimal cost) && cost > 0)
                {
                    _viewModel.CreateGroup = false; //must change theModel.CreateGroup because the getter gets called
                                                  //right after this call, setting this.CreateGroupCheckBox.IsChecked = false
                                                  //after it was set = true by the getter
                    this.CreateGroupCheckBox.IsEnabled = true;
                }
                else
                    this.CreateGroupCheckBox.IsEnabled = false;
            }
        }

        /// <summary>
        /// Compares the view model values, not the pickers, and moves the end date up to the start
        /// date when the end would come first.
        /// </summary>
        public void WhenDateChange(object sender, EventArgs e)
        {
            if (_viewModel.ModelEndDate < _viewModel.ModelWhenDate)
                _viewModel.ModelEndDate = _viewModel.ModelWhenDate;
        }

        /// <summary>
        /// The button's ClassId must parse as an int, and a non-numeric ClassId is ignored.
        /// </summary>
        private async void ShowBringClick(object sender, EventArgs e)
        {
            if (_viewModel == null)
                return;
            var button = sender as ImageButton;
            if (int.TryParse(button.ClassId, out int result))
                await _viewModel.ShowBring(result);
        }

        private async void ShowCoverClick(object sender, EventArgs e)
        {
            if (_viewModel == null)
                return;
            var button = sender as ImageButton;
            if (int.TryParse(button.ClassId, out int result))
                await _viewModel.ShowCover(result);
        }

        /// <summary>
        /// Unlike the show handlers, the delete handlers pass ClassId as a string without parsing
        /// it.
        /// </summary>
        private async void DeleteCoverClick(object sender, EventArgs e)
        {
            if (_viewModel == null)
                return;
            var button = sender as ImageButton;
            await _viewModel.DeleteCover(button.ClassId);
        }

        private async void DeleteBringClick(object sender, EventArgs e)
        {
            if (_viewModel == null)
                return;
            var button = sender as ImageButton;
            await _viewModel.DeleteBring(button.ClassId);
        }

        private void OnCutoffChanged(object sender, CheckedChangedEventArgs e)
        {
            if (_viewModel == null || !e.Value)     // the radio button unchecked by the other's check
                return;
            var radioButton = sender as RadioButton;
            // The switch below must use the same "No" and "Yes" labels that OnAppearing writes to
            // Cutoff.
            _viewModel.Cutoff = radioButton.ContentAsString();

            switch (radioButton.Content as string)
            {
                // Choosing "No" hides the section and clears the stored cutoff, but "Yes" only
                // shows it and does not bring back a cleared value.
                case "No":
                    Cutoff.IsVisible = false;
                    _viewModel.UnitEvent.EveCutoffDateTime = null;
                    break;
                case "Yes":
                    Cutoff.IsVisible = true;
                    break;
                default:
                    return;
            }
        }

        private void OnRadioButtonChanged(object sender, CheckedChangedEventArgs e)
        {
            if (_viewModel == null || !e.Value)     // the radio button unchecked by the other's check
                return;
            var radioButton = sender as RadioButton;
            // Reminders is updated even for content not listed below; such content leaves
            // visibility unchanged.
            _viewModel.Reminders = radioButton.ContentAsString();

            // Shows the first N reminder sections and hides the rest: "2" shows reminders 1 and 2
            // and hides 3.
            switch (radioButton.Content as string)
            {
                case "None":
                    Reminder1.IsVisible = false;
                    Reminder2.IsVisible = false;
                    Reminder3.IsVisible = false;
                    break;
                case "1":
                    Reminder1.IsVisible = true;
                    Reminder2.IsVisible = false;
                    Reminder3.IsVisible = false;
                    break;
                case "2":
                    Reminder1.IsVisible = true;
                    Reminder2.IsVisible = true;
                    Reminder3.IsVisible = false;
                    break;
                case "3":
                    Reminder1.IsVisible = true;
                    Reminder2.IsVisible = true;
                    Reminder3.IsVisible = true;
                    break;
                default:
                    return;
            }
        }
    }
}
