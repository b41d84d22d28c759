/*
 * Checks that exporting one calculation record writes a UTF-8 byte order mark, then a
 * semicolon-separated Turkish header and one data row. The row uses Turkish date and number
 * formats, and it quotes fields that hold a semicolon or a double quote.
 */
using AracYakit.Models;
using AracYakit.Services;

namespace AracYakit.Tests;

public sealed class CsvExporterTests
{
    [Fact]
    public void Export_WritesBomHeaderAndATurkishRowQuotingSeparatorsAndQuotes()
    {
        using var folder = new TempFolder();
        var path = Path.Combine(folder.Path, "rapor.csv");
        // The brand-model value holds the separator and the fuel type holds double quotes, so both
        // fields are quoted in the row.
        var record = new CalculationRecord
        {
            CreatedAt = new DateTime(2026, 3, 5, 14, 7, 0),
            ChassisNumber = "WF0XXXTTGX1234567",
            Plate = "34 ABC 123",
            BrandModel = "Ford; Transit",
            FuelType = "Dizel \"Euro 6\"",
            StartDate = new DateTime(2026, 3, 2),
            EndDate = new DateTime(2026, 3, 31),
            SelectedDates = [new DateTime(2026, 3, 2), new DateTime(2026, 3, 4)],
            FuelPricePerLiter = 45.67m,
            Result = new CalculationResult { TotalShifts = 4, TotalHours = 30m, TotalKilometers = 1234.5m, RequiredLiters = 97.53m, BaseCost = 4454.19m, ContingencyAmount = 0m, GrandTotal = 4454.19m }
        };

        CsvExporter.Export(path, [record]);

        // EF BB BF is the UTF-8 byte order mark. File.ReadAllLines below detects it and strips it,
        // so the mark does not show up in the header line.
        Assert.Equal([0xEF, 0xBB, 0xBF], File.ReadAllBytes(path)[..3]);
        // The day count is 2 because two dates are selected, while the period shows the start and
        // end dates. Numbers use a comma for decimals and a dot for thousands, with two places, so
        // 1234.5 becomes 1.234,50. Inner quotes are doubled.
        Assert.Equal(
        [
            "Hesap Tarihi;Plaka;Şase No;Marka Model;Yakıt;Dönem;Gün;Vardiya;Toplam Saat;Toplam Km;Gerekli Litre;Litre Fiyatı;Temel Tutar;Güvenlik Payı;Genel Toplam",
            "05.03.2026 14:07;34 ABC 123;WF0XXXTTGX1234567;\"Ford; Transit\";\"Dizel \"\"Euro 6\"\"\";02.03.2026 - 31.03.2026;2;4;30,00;1.234,50;97,53;45,67;4.454,19;0,00;4.454,19"
        ], File.ReadAllLines(path));
    }
}
