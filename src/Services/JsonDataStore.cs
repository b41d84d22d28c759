/*
 * Persists vehicles, calculation records and settings as three indented JSON files in one
 * directory, by default under local application data. Missing files load as empty lists or default
 * settings, and saves go through a temporary file.
 */
using System.IO;
using System.Text.Json;
using AracYakit.Models;

namespace AracYakit.Services;

public sealed class JsonDataStore
{
    /// <summary>
    /// Case-insensitive matching lets files with differently cased property names still bind.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true, PropertyNameCaseInsensitive = true };
    private readonly string _dataDirectory;
    private readonly string _vehiclesPath;
    private readonly string _recordsPath;
    private readonly string _settingsPath;

    public JsonDataStore(string? dataDirectory = null)
    {
        _dataDirectory = dataDirectory ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AracYakitMaliyet");
        _vehiclesPath = Path.Combine(_dataDirectory, "araclar.json");
        _recordsPath = Path.Combine(_dataDirectory, "hesaplamalar.json");
        _settingsPath = Path.Combine(_dataDirectory, "ayarlar.json");
    }

    public List<Vehicle> LoadVehicles() => Load<List<Vehicle>>(_vehiclesPath) ?? [];
    public List<CalculationRecord> LoadRecords() => Load<List<CalculationRecord>>(_recordsPath) ?? [];
    public void SaveVehicles(IEnumerable<Vehicle> vehicles) => Save(_vehiclesPath, vehicles);
    public void SaveRecords(IEnumerable<CalculationRecord> records) => Save(_recordsPath, records);

    public AppSettings LoadSettings() => Load<AppSettings>(_settingsPath) ?? new AppSettings();
    public void SaveSettings(AppSettings settings) => Save(_settingsPath, settings);

    private static T? Load<T>(string path)
    {
        // A missing file, or one holding JSON null, ends up as an empty list or new settings in
        // the callers.
        if (!File.Exists(path)) return default;
        // Only malformed JSON is wrapped with the file name; I/O errors propagate unchanged.
        try { return JsonSerializer.Deserialize<T>(File.ReadAllText(path), JsonOptions); }
        catch (JsonException ex) { throw new InvalidOperationException($"Veri dosyası okunamadı: {Path.GetFileName(path)}", ex); }
    }

    private void Save<T>(string path, T data)
    {
        // Creates the directory on first save; it is a no-op when the directory exists.
        Directory.CreateDirectory(_dataDirectory);
        var tempPath = path + ".tmp";
        File.WriteAllText(tempPath, JsonSerializer.Serialize(data, JsonOptions));
        // If serialization or writing fails, the previous file is left whole rather than
        // half-written.
        File.Move(tempPath, path, overwrite: true);
    }
}
