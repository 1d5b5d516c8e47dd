using System.Globalization;

public static class CoinHelper
{
    /// <summary>
    /// Amounts above a thousand are shortened for labels, with one decimal cut off, not rounded:
    /// 999, 1.2K, 3.4M.
    /// </summary>
    public static string FormatString(long amount)
    {
        if (amount >= 1_000_000)
            return Shorten(amount, 1_000_000) + "M";
        if (amount >= 1_000)
            return Shorten(amount, 1_000) + "K";
        return amount.ToString(CultureInfo.InvariantCulture);
    }

    private static string Shorten(long amount, long unit)
    {
        return (amount / (unit / 10) / 10f).ToString("0.#", CultureInfo.InvariantCulture);
    }
}
