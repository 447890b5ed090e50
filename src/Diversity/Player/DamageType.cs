namespace Diversity.Player
{
    /// <summary>
    /// What hit the player: each may leave its condition
    /// </summary>
    public enum DamageType
    {
        Mauled,
        Burned,
        Bitten,
        Concussed
    }
}
