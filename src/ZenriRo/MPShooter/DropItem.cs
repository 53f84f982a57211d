namespace ZenriRo.MPShooter
{
	/// <summary>
	/// Base of the items a player drops: a pickup made with no spawn point (index -1).
	/// </summary>
	public class DropItem : PickUpItem
	{
	}
}
