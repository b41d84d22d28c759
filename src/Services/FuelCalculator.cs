/*
 * Turns a request into totals: it validates the inputs, multiplies days by shifts, and derives
 * hours, kilometers, liters and cost from that shift count before adding a percentage contingency.
 * Intermediate values stay unrounded, and only the stored results are rounded.
 */
using AracYakit.Models;

namespace AracYakit.Services;

public static class FuelCalculator
{
    public static CalculationResult Calculate(CalculationRequest request)
    {
        Validate(request);

        // checked makes int overflow throw OverflowException instead of wrapping.
        var totalShifts = checked(request.SelectedDayCount * request.ShiftsPerDay);
        var totalHours = totalShifts * request.HoursPerShift;
        var totalKilometers = totalShifts * request.KilometersPerShift;
        // Example: 20 days × 2 shifts = 40 shifts; at 150 km each that is 6000 km, and at 8 L/100
        // km, 480 liters.
        var requiredLiters = totalKilometers * request.ConsumptionPer100Km / 100m;
        var baseCost = requiredLiters * request.FuelPricePerLiter;
        // At 40 per liter the base is 19200; 10% contingency adds 1920, for a total of 21120.
        var contingency = baseCost * request.ContingencyPercent / 100m;

        return new CalculationResult
        {
            TotalShifts = totalShifts,
            TotalHours = decimal.Round(totalHours, 2),
            TotalKilometers = decimal.Round(totalKilometers, 2),
            RequiredLiters = decimal.Round(requiredLiters, 2),
            BaseCost = decimal.Round(baseCost, 2),
            ContingencyAmount = decimal.Round(contingency, 2),
            GrandTotal = decimal.Round(baseCost + contingency, 2)
        };
    }

    /// <summary>
    /// Throws ArgumentException on the first failing check.
    /// </summary>
    private static void Validate(CalculationRequest request)
    {
        if (request.SelectedDayCount <= 0) throw new ArgumentException("En az bir çalışma günü seçilmelidir.");
        if (request.ShiftsPerDay <= 0) throw new ArgumentException("Günlük vardiya sayısı sıfırdan büyük olmalıdır.");
        if (request.HoursPerShift <= 0) throw new ArgumentException("Vardiya süresi sıfırdan büyük olmalıdır.");
        if (request.KilometersPerShift <= 0) throw new ArgumentException("Vardiya başına kilometre sıfırdan büyük olmalıdır.");
        if (request.ConsumptionPer100Km <= 0) throw new ArgumentException("Ortalama tüketim sıfırdan büyük olmalıdır.");
        if (request.FuelPricePerLiter <= 0) throw new ArgumentException("Litre fiyatı sıfırdan büyük olmalıdır.");
        if (request.ContingencyPercent is < 0 or > 100) throw new ArgumentException("Güvenlik payı 0 ile 100 arasında olmalıdır.");
    }
}
