/*
 * Checks that a lira amount converts to a foreign currency, and that the chosen currency and its
 * rates survive a save and reload.
 */
using AracYakit.Models;
using AracYakit.Services;

namespace AracYakit.Tests;

public sealed class ForeignTotalTests
{
    [Theory]
    [InlineData(1000, 35, 28.57)]
    [InlineData(1000, 0, 0)]
    public void TlToForeign_DividesByTheRateAndGivesZeroWithoutOne(double tl, double rate, double expected)
    {
        // 1000 / 35 = 28.571… is expected as 28.57, so the result is rounded to two places. A zero
        // rate gives 0 instead of a division error.
        Assert.Equal((decimal)expected, CurrencyConverter.TlToForeign((decimal)tl, (decimal)rate));
    }

    [Fact]
    public void SaveSettings_KeepsTheChosenCurrencyAndItsRate()
    {
        using var folder = new TempFolder();
        var settings = new AppSettings { SelectedCurrency = "USD", EurRate = 37.2m, UsdRate = 34.85m };

        new JsonDataStore(folder.Path).SaveSettings(settings);

        // A second store on the same folder must read the values back from disk.
        Assert.Equivalent(settings, new JsonDataStore(folder.Path).LoadSettings());
    }
}
