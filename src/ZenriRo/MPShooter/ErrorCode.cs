/*
 * Result of UserInventory.ConsumeItem: OK, or NotEnoughItems when none are owned.
 */
namespace ZenriRo.MPShooter
{
    public enum ErrorCode
    {
        OK,
        NotEnoughItems,
    }
}
