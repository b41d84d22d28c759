/*
 * Wraps one calendar day with its time stripped; new instances start selected and display in
 * Turkish long format.
 */
using System.Globalization;

namespace AracYakit;

public sealed class SelectableDate(DateTime date)
{
    private static readonly CultureInfo TurkishCulture = CultureInfo.GetCultureInfo("tr-TR");

    public DateTime Date { get; } = date.Date;
    public bool IsSelected { get; set; } = true;
    public string Display => Date.ToString("dd MMMM yyyy, dddd", TurkishCulture);
}
