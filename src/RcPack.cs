/// <summary>
/// The RC packs the server sells.
/// </summary>
public static class RcPack
{
    public static bool IsValid(string packId)
    {
        return packId == "usd_5" || packId == "usd_20" || packId == "usd_50";
    }
}
