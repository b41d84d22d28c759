using AracYakit.Models;
using AracYakit.Services;

namespace AracYakit.Tests;

public sealed class FuelCalculatorTests
{
    [Fact]
    public void Calculate_WorksOutTheBudgetAndTakesTheMarginFromTheUnroundedBaseCost()
    {
        var result = FuelCalculator.Calculate(new CalculationRequest
        {
            SelectedDayCount = 3,
            ShiftsPerDay = 2,
            HoursPerShift = 7.5m,
            KilometersPerShift = 48m,
            ConsumptionPer100Km = 7.9m,
            FuelPricePerLiter = 45.67m,
            ContingencyPercent = 18m
        });

        // 6 shifts, 45 h, 288 km; 288 * 7.9 / 100 = 22.752 L; 22.752 * 45.67 = 1039.08384 TL.
        // 18% of that is 187.0350912; the rounded base would give 187.0344, and rounded litres
        // would give a base of 1039.0025.
        Assert.Equal(6, result.TotalShifts);
        Assert.Equal(45m, result.TotalHours);
        Assert.Equal(288m, result.TotalKilometers);
        Assert.Equal(22.75m, result.RequiredLiters);
        Assert.Equal(1039.08m, result.BaseCost);
        Assert.Equal(187.04m, result.ContingencyAmount);
        Assert.Equal(1226.12m, result.GrandTotal);
    }
}
