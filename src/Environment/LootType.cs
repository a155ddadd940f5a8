/*
 * Loot kinds, with Coin as value 0 and LootBox as 1, since no values are set.
 */
namespace Environment
{
    public enum LootType
    {
        Coin,
        LootBox
    }
}
