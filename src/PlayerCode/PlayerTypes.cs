/*
 * Resource kinds a player holds and tool kinds, with None as the tool default of 0.
 */
namespace PlayerCode
{
    public enum ResourceType
    {
        Coin,
        Wood
    }

    public enum ToolType
    {
        None,
        Axe,
        Pick,
        Knife,
        Spear
    }
}
