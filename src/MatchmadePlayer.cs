/// <summary>
/// A player as the matchmaker hands them over.
/// </summary>
public class MatchmadePlayer
{
    public string Name { get; set; }
}
