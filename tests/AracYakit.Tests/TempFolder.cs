namespace AracYakit.Tests;

/// <summary>
/// An empty folder under the system temp path, deleted with its files on dispose.
/// </summary>
public sealed class TempFolder : IDisposable
{
    public string Path { get; } = Directory.CreateTempSubdirectory("AracYakit").FullName;

    public void Dispose() => Directory.Delete(Path, recursive: true);
}
