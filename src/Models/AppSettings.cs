/*
 * Stored user preferences: chosen currency, defaulting to EUR, and optional exchange rates.
 */
namespace AracYakit.Models;

public sealed class AppSettings
{
    public string SelectedCurrency { get; set; } = "EUR";
    public decimal? EurRate { get; set; }
    public decimal? UsdRate { get; set; }
}
