namespace AracYakit.Models;

/// <summary>
/// A registered vehicle; its chassis number is unique and is what history records match on.
/// </summary>
public sealed class Vehicle
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string ChassisNumber { get; set; } = string.Empty;
    public string Plate { get; set; } = string.Empty;
    public string Brand { get; set; } = string.Empty;
    public string Model { get; set; } = string.Empty;
    public string FuelType { get; set; } = string.Empty;
    public decimal ConsumptionPer100Km { get; set; }
    public string Notes { get; set; } = string.Empty;

    /// <summary>
    /// Same shape as CalculationRecord.VehicleDisplay; Trim removes the dash and spaces when plate
    /// or brand and model are empty.
    /// </summary>
    public string DisplayName => $"{Plate} - {$"{Brand} {Model}".Trim()}".Trim(' ', '-');
}
