public enum Team
{
    Red,
    Blue
}
