/*
 * Inputs to FuelCalculator.Calculate; each must be positive, except ContingencyPercent, which may
 * be 0 to 100.
 */
namespace AracYakit.Models;

public sealed class CalculationRequest
{
    public int SelectedDayCount { get; init; }
    public int ShiftsPerDay { get; init; }
    public decimal HoursPerShift { get; init; }
    public decimal KilometersPerShift { get; init; }
    public decimal ConsumptionPer100Km { get; init; }
    public decimal FuelPricePerLiter { get; init; }
    public decimal ContingencyPercent { get; init; }
}
