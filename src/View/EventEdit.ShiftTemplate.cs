/*
 * Builds the row template for shift items on the event edit page. Each row shows the shift title,
 * a question-mark button that appears only when SignedUpFor is true, and a delete button. The
 * buttons carry the item's MemId or UesName in ClassId, so the shared click handlers can tell
 * which row was tapped.
 */
namespace JalsaLor.Maui.View;
using JalsaLor.Maui.ViewModel;
using CommunityToolkit.Maui.Markup;


public partial class EventEdit : ContentPage
{
	/// <summary>
	/// The factory runs for each generated row, so every row gets its own controls and its own
	/// handler subscriptions.
	/// </summary>
	private DataTemplate CreateShiftTemplate() => new DataTemplate(() =>
		new HorizontalStackLayout
		{
			Children =
			{
				new Label { Style = GetStyle("MediumLabel") }
					.Bind(Label.TextProperty, nameof(DisplayShift.Title)),
				new ImageButton
				{
					Style = GetStyle("LittleButton"),
					Margin = new Thickness(5, 0, 0, 0),
					Padding = new Thickness(0),
					Source = "accountquestionoutlineblue.png",
					Background = Brush.Transparent,
					VerticalOptions = LayoutOptions.Center
				}
					.Bind(VisualElement.IsVisibleProperty, nameof(DisplayShift.SignedUpFor))
					.Bind(Element.ClassIdProperty, nameof(DisplayShift.MemId))
					.Invoke(btn => btn.Clicked += ShowCoverClick),
				new ImageButton
				{
					Style = GetStyle("LittleButton"),
					Margin = new Thickness(5, 0, 0, 0),
					Padding = new Thickness(0),
					Source = "deleteblue.png",
					Background = Brush.Transparent,
					VerticalOptions = LayoutOptions.Center
				}
					.Bind(Element.ClassIdProperty, nameof(DisplayShift.UesName))
					.Invoke(btn => btn.Clicked += DeleteCoverClick)
			}
		}.Bind(VisualElement.IsVisibleProperty, nameof(DisplayShift.IsVisible)));

	/// <summary>
	/// Page resources take priority over application resources with the same key. A missing key
	/// returns null, which leaves the control's default style. A key that holds something other
	/// than a Style throws on the cast.
	/// </summary>
	private Style? GetStyle(string key)
	{
		if (Resources.TryGetValue(key, out var local))
			return (Style)local;
		if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var shared))
			return (Style)shared;
		return null;
	}
}
