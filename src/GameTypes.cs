/// <summary>
/// State of a hex on the map. Hidden hexes wait for their activator; Available hexes can be bought.
/// </summary>
public enum HexState
{
    Unavailable,
    Hidden,
    Available,
    Open
}

public enum HexType
{
    Castle,
    Tower,
    Portal,
    Fabric,
    Market
}

public enum GameMode
{
    Normal,
    Tutorial
}

public enum TutorialType
{
    OpenHex,
    CollectResource,
    SaleOfResources,
    Upgrade
}

public enum TechnologyType
{
}

public enum HexGizmoStatus
{
}

public enum ParticleType
{
    EnemyHit,
    ProjectileHit
}

public enum UIPanelType
{
    Intro,
    Main,
    LevelResult
}

/// <summary>
/// Object tags as set in the scene.
/// </summary>
public static class Tags
{
    public const string Player = "Player";
    public const string Enemy = "Enemy";
}
