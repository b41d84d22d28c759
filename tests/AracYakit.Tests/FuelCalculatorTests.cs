/*
 * Checks FuelCalculator against a baseline request. It works through the full budget arithmetic,
 * rejects each invalid input, accepts both margin bounds and overflows on an oversized shift
 * count.
 */
using AracYakit.Models;
using AracYakit.Services;

namespace AracYakit.Tests;

public sealed class FuelCalculatorTests
{
    /// <summary>
    /// The defaults form the baseline worked out in the first test, and each theory overrides only
    /// the argument it tests.
    /// </summary>
    private static CalculationRequest Request(int days = 3, int shifts = 2, decimal hours = 7.5m, decimal kilometers = 48m,
        decimal consumption = 7.9m, decimal price = 45.67m, decimal margin = 18m) => new()
    {
        SelectedDayCount = days,
        ShiftsPerDay = shifts,
        HoursPerShift = hours,
        KilometersPerShift = kilometers,
        ConsumptionPer100Km = consumption,
        FuelPricePerLiter = price,
        ContingencyPercent = margin
    };

    [Fact]
    public void Calculate_WorksOutTheBudgetAndTakesTheMarginFromTheUnroundedBaseCost()
    {
        var result = FuelCalculator.Calculate(Request());

        // 6 shifts, 45 h, 288 km; 288 * 7.9 / 100 = 22.752 L; 22.752 * 45.67 = 1039.08384 TL.
        // 18% of that is 187.0350912; the rounded base would give 187.0344, and rounded litres
        // would give a base of 1039.0025.
        Assert.Equal(6, result.TotalShifts);
        Assert.Equal(45m, result.TotalHours);
        Assert.Equal(288m, result.TotalKilometers);
        Assert.Equal(22.75m, result.RequiredLiters);
        Assert.Equal(1039.08m, result.BaseCost);
        // 187.0350912 rounds up to 187.04, but the 187.0344 from the rounded base would give
        // 187.03, so this assertion tells the two paths apart.
        Assert.Equal(187.04m, result.ContingencyAmount);
        // This is 1039.08384 + 187.0350912 = 1226.1189312, rounded to 1226.12.
        Assert.Equal(1226.12m, result.GrandTotal);
    }

    /// <summary>
    /// The first six rows zero one required positive input each. The last two put the margin just
    /// outside the range 0 to 100.
    /// </summary>
    [Theory]
    [InlineData(0, 2, 7.5, 48, 7.9, 45.67, 18)]
    [InlineData(3, 0, 7.5, 48, 7.9, 45.67, 18)]
    [InlineData(3, 2, 0, 48, 7.9, 45.67, 18)]
    [InlineData(3, 2, 7.5, 0, 7.9, 45.67, 18)]
    [InlineData(3, 2, 7.5, 48, 0, 45.67, 18)]
    [InlineData(3, 2, 7.5, 48, 7.9, 0, 18)]
    [InlineData(3, 2, 7.5, 48, 7.9, 45.67, -0.01)]
    [InlineData(3, 2, 7.5, 48, 7.9, 45.67, 100.01)]
    public void Calculate_RejectsEachInvalidInput(int days, int shifts, double hours, double kilometers, double consumption, double price, double margin)
    {
        // xUnit's Assert.Throws matches the exact type, so a derived exception such as
        // ArgumentOutOfRangeException would fail this test.
        Assert.Throws<ArgumentException>(() => FuelCalculator.Calculate(
            Request(days, shifts, (decimal)hours, (decimal)kilometers, (decimal)consumption, (decimal)price, (decimal)margin)));
    }

    /// <summary>
    /// Both 0 and 100 percent are accepted. At 100 the grand total is 2 × 1039.08384 = 2078.16768,
    /// which rounds to 2078.17. Doubling the rounded base would give 2078.16, so the total is built
    /// from unrounded amounts.
    /// </summary>
    [Theory]
    [InlineData(0, 0, 1039.08)]
    [InlineData(100, 1039.08, 2078.17)]
    public void Calculate_AcceptsTheMarginBounds(double margin, double contingency, double grandTotal)
    {
        var result = FuelCalculator.Calculate(Request(margin: (decimal)margin));

        Assert.Equal((decimal)contingency, result.ContingencyAmount);
        Assert.Equal((decimal)grandTotal, result.GrandTotal);
    }

    [Fact]
    public void Calculate_ThrowsOverflowWhenDaysTimesShiftsExceedAnInt()
    {
        // int.MaxValue × 2 does not fit in an int. The call must throw OverflowException instead
        // of wrapping to a negative shift count.
        Assert.Throws<OverflowException>(() => FuelCalculator.Calculate(Request(days: int.MaxValue, shifts: 2)));
    }
}
