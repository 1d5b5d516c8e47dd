public enum CrowdNoiseType
{
    Normal
}
