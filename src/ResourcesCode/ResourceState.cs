namespace ResourcesCode
{
    /// <summary>
    /// Available can be taken by a workman, Busy is taken, Unavailable is used up until it respawns.
    /// </summary>
    public enum ResourceState
    {
        Available,
        Busy,
        Unavailable
    }
}
