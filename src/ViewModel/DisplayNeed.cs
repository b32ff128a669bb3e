namespace JalsaLor.Maui.ViewModel;

/// <summary>
/// A need of the event as EventEdit lists it: new ones (UenId -1) and removed ones (IsVisible false) are
/// written to the server by UnitEventEditModel.SaveEventEdit
/// </summary>
public class DisplayNeed
{
    /// <summary>
    /// What is needed (UnitEventNeed.UenTitle)
    /// </summary>
    public string Title { get; set; }

    /// <summary>
    /// A member has signed up to bring it
    /// </summary>
    public bool SignedUpFor { get; set; }

    /// <summary>
    /// The need's UenId; -1 for a need not yet on the server
    /// </summary>
    public int UenId { get; set; }

    /// <summary>
    /// The member who brings it (UnitEventNeed.UenMemId), 0 for nobody
    /// </summary>
    public int MemId { get; set; }

    /// <summary>
    /// Title and UenId together: tells the need apart from others of the same title
    /// </summary>
    public string UenName { get; set; }

    /// <summary>
    /// False once removed on the page
    /// </summary>
    public bool IsVisible { get; set; }
}
