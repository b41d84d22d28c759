/*
 * Divides a TL amount by the rate, rounded to two places; a rate of zero or below gives 0.
 */
namespace AracYakit.Services;

public static class CurrencyConverter
{
    public static decimal TlToForeign(decimal tlAmount, decimal ratePerUnit) =>
        ratePerUnit <= 0 ? 0 : decimal.Round(tlAmount / ratePerUnit, 2);
}
