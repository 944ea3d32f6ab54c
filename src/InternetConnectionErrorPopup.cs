/// <summary>
/// Shown in the menu while no queue message has come for a while.
/// </summary>
public class InternetConnectionErrorPopup : PopupComponent
{
}
