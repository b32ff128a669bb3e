namespace JalsaLor.Maui.ViewModel;

/// <summary>
/// A shift of the event as EventEdit lists it: new ones (UesId -1) and removed ones (IsVisible false) are
/// written to the server by UnitEventEditModel.SaveEventEdit
/// </summary>
public class DisplayShift
{
    /// <summary>
    /// The shift (UnitEventShift.UesTitle)
    /// </summary>
    public string Title { get; set; }

    /// <summary>
    /// A member has signed up to cover it
    /// </summary>
    public bool SignedUpFor { get; set; }

    /// <summary>
    /// The shift's UesId; -1 for a shift not yet on the server
    /// </summary>
    public int UesId { get; set; }

    /// <summary>
    /// The member who covers it (UnitEventShift.UesMemId), 0 for nobody
    /// </summary>
    public int MemId { get; set; }

    /// <summary>
    /// Title and UesId together: tells the shift apart from others of the same title
    /// </summary>
    public string UesName { get; set; }

    /// <summary>
    /// False once removed on the page
    /// </summary>
    public bool IsVisible { get; set; }
}
