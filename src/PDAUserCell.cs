/// <summary>
/// One friend in a friends list with its selection. The cells outlive the list rows, which are
/// reused while scrolling, so a selection stays with its friend.
/// </summary>
public class PDAUserCell
{
	public DC_User user;
	public bool selected;

	public PDAUserCell(DC_User user, bool selected)
	{
		this.user = user;
		this.selected = selected;
	}
}
