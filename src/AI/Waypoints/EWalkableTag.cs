namespace ELLEDEX.AI.Waypoints
{
    /// <summary>
    /// Pathfinding tags an agent may walk on, as bit shift values for AgentPath's Add/Remove/
    /// SetWalkableTag. Tag 0 is the basic tag every agent gets at start; Ground is the tag that
    /// aggroed agents and companions add (CompanionKeyword adds the same tag 1).
    /// </summary>
    public enum EWalkableTag
    {
        Ground = 1,
    }
}
