/*
 * Sound kinds that select a clip in SoundManager, with None as the default of 0.
 */
namespace SoundManagerCode
{
    public enum SoundType
    {
        None,
        OpenHex,
        Coin,
        Axe,
        Pick,
        PlayerAttack,
        EnemyAttack,
        TurretShot,
        ButtonClick,
        Defeat
    }
}
