/*
 * Writes calculation records to a semicolon-separated CSV file with a Turkish header row and one
 * line per record, formatting dates and numbers in tr-TR culture.
 */
using System.IO;
using System.Text;
using AracYakit.Models;

namespace AracYakit.Services;

public static class CsvExporter
{
    public static void Export(string path, IEnumerable<CalculationRecord> records)
    {
        var culture = System.Globalization.CultureInfo.GetCultureInfo("tr-TR");
        var builder = new StringBuilder();
        builder.AppendLine("Hesap Tarihi;Plaka;Şase No;Marka Model;Yakıt;Dönem;Gün;Vardiya;Toplam Saat;Toplam Km;Gerekli Litre;Litre Fiyatı;Temel Tutar;Güvenlik Payı;Genel Toplam");
        foreach (var record in records)
        {
            // Under tr-TR, N2 turns 1234.5 into 1.234,50, so decimal commas do not collide with
            // the semicolon separator.
            var values = new[]
            {
                record.CreatedAt.ToString("dd.MM.yyyy HH:mm", culture), record.Plate, record.ChassisNumber, record.BrandModel, record.FuelType, record.Period,
                record.SelectedDates.Count.ToString(culture), record.Result.TotalShifts.ToString(culture), record.Result.TotalHours.ToString("N2", culture),
                record.Result.TotalKilometers.ToString("N2", culture), record.Result.RequiredLiters.ToString("N2", culture), record.FuelPricePerLiter.ToString("N2", culture),
                record.Result.BaseCost.ToString("N2", culture), record.Result.ContingencyAmount.ToString("N2", culture), record.Result.GrandTotal.ToString("N2", culture)
            };
            builder.AppendLine(string.Join(';', values.Select(Escape)));
        }
        // A UTF-8 byte order mark is written first, and any existing file at path is replaced.
        File.WriteAllText(path, builder.ToString(), new UTF8Encoding(true));
    }

    /// <summary>
    /// Fields containing a semicolon, quote or newline are quoted with inner quotes doubled, e.g.
    /// a"b becomes "a""b".
    /// </summary>
    private static string Escape(string value) => value.Contains(';') || value.Contains('"') || value.Contains('\n')
        ? $"\"{value.Replace("\"", "\"\"")}\""
        : value;
}
