/*
 * Snapshot of one fuel cost calculation: the vehicle's identifying fields, the inputs, the chosen
 * dates and the computed result, with display strings built from them.
 */
namespace AracYakit.Models;

public sealed class CalculationRecord
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public DateTime CreatedAt { get; set; } = DateTime.Now;
    public Guid VehicleId { get; set; }
    public string ChassisNumber { get; set; } = string.Empty;
    public string Plate { get; set; } = string.Empty;
    public string BrandModel { get; set; } = string.Empty;
    public string FuelType { get; set; } = string.Empty;
    public decimal ConsumptionPer100Km { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public int ShiftsPerDay { get; set; }
    public decimal HoursPerShift { get; set; }
    public decimal KilometersPerShift { get; set; }
    public decimal FuelPricePerLiter { get; set; }
    public decimal ContingencyPercent { get; set; }
    public List<DateTime> SelectedDates { get; set; } = [];
    public CalculationResult Result { get; set; } = new();

    public string Period => $"{StartDate:dd.MM.yyyy} - {EndDate:dd.MM.yyyy}";
    /// <summary>
    /// Trim removes the separator when one side is empty, e.g. Plate "34ABC" with empty BrandModel
    /// gives "34ABC - ", then "34ABC".
    /// </summary>
    public string VehicleDisplay => $"{Plate} - {BrandModel}".Trim(' ', '-');
    /// <summary>
    /// N2 follows the current culture, so separators depend on the machine.
    /// </summary>
    public string GrandTotalDisplay => $"{Result.GrandTotal:N2} TL";
}
