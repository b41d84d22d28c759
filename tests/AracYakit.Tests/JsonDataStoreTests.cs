/*
 * Checks JsonDataStore over a temporary folder. An empty folder gives defaults, a malformed file
 * gives an error that names it, and vehicles and records round-trip through a fresh store on the
 * same folder.
 */
using AracYakit.Models;
using AracYakit.Services;

namespace AracYakit.Tests;

public sealed class JsonDataStoreTests
{
    [Fact]
    public void Start_OverAnEmptyFolderGivesEmptyListsAndDefaultSettings()
    {
        using var folder = new TempFolder();
        var store = new JsonDataStore(folder.Path);

        // Missing files give empty lists, not exceptions.
        Assert.Empty(store.LoadVehicles());
        Assert.Empty(store.LoadRecords());
        // The default settings pick EUR and leave both rates unset.
        Assert.Equivalent(new AppSettings { SelectedCurrency = "EUR", EurRate = null, UsdRate = null }, store.LoadSettings());
    }

    [Fact]
    public void Start_WithAMalformedFileThrowsNamingTheFile()
    {
        using var folder = new TempFolder();
        // Writes truncated JSON under the records file name.
        File.WriteAllText(Path.Combine(folder.Path, "hesaplamalar.json"), "[{ bozuk");

        // The constructor and LoadRecords both run inside the lambda. The test only requires an
        // InvalidOperationException whose message contains the file name.
        var error = Assert.Throws<InvalidOperationException>(() => new JsonDataStore(folder.Path).LoadRecords());
        Assert.Contains("hesaplamalar.json", error.Message);
    }

    [Fact]
    public void SaveVehicles_IsReadBackWithItsIdAndFieldsByANewStore()
    {
        using var folder = new TempFolder();
        // Id is left to its property initializer, so the equivalence check below also shows that
        // the generated Id is saved and reloaded.
        var vehicle = new Vehicle
        {
            ChassisNumber = "WF0XXXTTGX1234567",
            Plate = "34 ABC 123",
            Brand = "Ford",
            Model = "Transit",
            FuelType = "Dizel",
            ConsumptionPer100Km = 8.75m,
            Notes = "Şantiye aracı"
        };

        new JsonDataStore(folder.Path).SaveVehicles([vehicle]);

        Assert.Equivalent(vehicle, Assert.Single(new JsonDataStore(folder.Path).LoadVehicles()));
    }

    [Fact]
    public void SaveRecords_KeepsTheSelectedDatesAndTheResult()
    {
        using var folder = new TempFolder();
        var record = new CalculationRecord
        {
            ChassisNumber = "WF0XXXTTGX1234567",
            StartDate = new DateTime(2026, 3, 2),
            EndDate = new DateTime(2026, 3, 31),
            SelectedDates = [new DateTime(2026, 3, 2), new DateTime(2026, 3, 4)],
            Result = new CalculationResult { TotalShifts = 4, TotalHours = 30m, TotalKilometers = 192m, RequiredLiters = 15.17m, BaseCost = 692.72m, ContingencyAmount = 69.27m, GrandTotal = 761.99m }
        };

        new JsonDataStore(folder.Path).SaveRecords([record]);

        var loaded = Assert.Single(new JsonDataStore(folder.Path).LoadRecords());
        // The record's Id also comes from its initializer and must survive the round trip
        // unchanged.
        Assert.Equal(record.Id, loaded.Id);
        // The selected dates must come back with the same values in the same order.
        Assert.Equal(record.SelectedDates, loaded.SelectedDates);
        Assert.Equivalent(record.Result, loaded.Result);
    }
}
