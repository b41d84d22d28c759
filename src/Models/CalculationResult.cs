/*
 * Outputs of FuelCalculator.Calculate; each decimal is rounded to two places from unrounded
 * intermediate values.
 */
namespace AracYakit.Models;

public sealed class CalculationResult
{
    public int TotalShifts { get; init; }
    public decimal TotalHours { get; init; }
    public decimal TotalKilometers { get; init; }
    public decimal RequiredLiters { get; init; }
    public decimal BaseCost { get; init; }
    public decimal ContingencyAmount { get; init; }
    public decimal GrandTotal { get; init; }
}
