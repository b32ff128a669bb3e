/*
 * A page that lists a unit's calendar events through UnitEventsViewModel. It loads them when
 * constructed and reloads them on appearing while the shared Info's EditedEvent value is nonzero.
 * The toolbar's add item is kept only for chat masters. A filter toggle swaps a FilterOn item for
 * a FilterOff item and back: each handler first awaits the view model, then replaces its own item
 * with the opposite one.
 */
using JalsaLor.Maui.Helpers;
using JalsaLor.Maui.Model;
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Colors = Microsoft.Maui.Graphics.Colors;

namespace JalsaLor.Maui.View;

public partial class EventsPage : ContentPage
{
    Info _info;
    JalsaLor.Maui.ViewModel.UnitEventsViewModel _viewModel;
    public EventsPage(JalsaLor.Maui.ViewModel.UnitEventsViewModel viewModel, Info info)
    {
        InitializeComponent();
        BindingContext = viewModel;

        _info = info;
        _viewModel = viewModel;

        // only chat masters can add calendar events
        viewModel.IsEsCM = Helpers.Shared.IsChatMaster(info);
        // IsEsCM must be set on the line above before this check runs; the add item is dropped if
        // XAML disabled it or the user is not a chat master.
        if (!ToolBarAddItem.IsEnabled || !viewModel.IsEsCM)
            ToolbarItems.Remove(ToolBarAddItem);

        // detect user changing the view
        foreach (var item in this.ToolbarItems)
            if (item.Text == JalsaLor.Maui.Resources.Translations.AppResources.FilterOff)
                item.Clicked += FilterOff_Clicked;

        // The load is not awaited, so the page is built and returned while the events are still
        // loading.
        viewModel.GetUnitEventsAsync();
    }
    private async void FilterOn_Clicked(object sender, EventArgs e)
    {
        await _viewModel.FilterOn();

        ToolbarItem filterOnTool = null;
        // Items are matched by their localized text rather than by reference, so the last item
        // whose text matches is the one removed.
        foreach (ToolbarItem tool in this.ToolbarItems)
        {
            if (tool.Text == JalsaLor.Maui.Resources.Translations.AppResources.FilterOn)
            {
                filterOnTool = tool;
            }
        }

        this.ToolbarItems.Remove(filterOnTool);

        // The new item's handler points to FilterOff_Clicked, so each click flips the toggle
        // state.
        ToolbarItem filterOffTool =
            new ToolbarItem
            {
                Text = JalsaLor.Maui.Resources.Translations.AppResources.FilterOff,
                IconImageSource = ImageSource.FromFile("filteroffoutlinewhite.png")
            };
        filterOffTool.Clicked += FilterOff_Clicked;
        this.ToolbarItems.Add(filterOffTool);
    }
    /// <summary>
    /// Mirrors FilterOn_Clicked with the roles of the two items reversed.
    /// </summary>
    private async void FilterOff_Clicked(object sender, EventArgs e)
    {
        await _viewModel.FilterOff();

        ToolbarItem filterOffTool = null;
        foreach (ToolbarItem tool in this.ToolbarItems)
        {
            if (tool.Text == JalsaLor.Maui.Resources.Translations.AppResources.FilterOff)
            {
                filterOffTool = tool;
            }
        }
        this.ToolbarItems.Remove(filterOffTool);

        ToolbarItem filterOnTool =
            new ToolbarItem
            {
                Text = JalsaLor.Maui.Resources.Translations.AppResources.FilterOn,
                IconImageSource = ImageSource.FromFile("filteroutlinewhite.png")
            };
        filterOnTool.Clicked += FilterOn_Clicked;
        this.ToolbarItems.Add(filterOnTool);
    }
    protected override void OnAppearing()
    {
        try
        {
            // if an event was updated, let's see it.
            if (_info.MyMemberData.EditedEvent != 0)
            {
                // A value of -1 is reset to 0, so it triggers one reload only; other nonzero
                // values stay set and cause a reload on every appearing.
                if (_info.MyMemberData.EditedEvent == -1)
                    _info.MyMemberData.EditedEvent = 0;
                _viewModel.GetUnitEventsAsync();
            }

        }
        catch (Exception ex)
        {
            // The alert is not awaited and shows the full exception text.
            Shell.Current.DisplayAlert(JalsaLor.Maui.Resources.Translations.AppResources.ApplicationError, ex.ToString(),
                JalsaLor.Maui.Resources.Translations.AppResources.OK);
        }
    }

    /// <summary>
    /// The reference check comes first, so the same array or two nulls give true. A single null or
    /// a length mismatch gives false; otherwise elements are compared in order, e.g. {1,2} against
    /// {1,3} returns false at index 1.
    /// </summary>
    public bool ByteArraysEqual(byte[] b1, byte[] b2)
    {
        if (b1 == b2)
            return true;
        if (b1 == null || b2 == null)
            return false;
        if (b1.Length != b2.Length)
            return false;
        for (int i = 0; i < b1.Length; i++)
        {
            if (b1[i] != b2[i])
                return false;
        }

        return true;
    }
}
