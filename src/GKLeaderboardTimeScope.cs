/// <summary>
/// GameKit 成绩时间范围
/// </summary>
public enum GKLeaderboardTimeScope{
    /// <summary>
    /// Values are 0, 1, 2 by position, so reordering changes passed integers.
    /// </summary>
    Today,
    Week,
    AllTime
}
