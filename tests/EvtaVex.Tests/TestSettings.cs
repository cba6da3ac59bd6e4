using System.Text.Json;

namespace EvtaVex.Tests;

/// <summary>The MariaDB connection the tests use; .ci/run creates that database and user.</summary>
public static class TestSettings
{
    public static string MySql { get; } = JsonDocument
        .Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "testsettings.json")))
        .RootElement.GetProperty("MySql").GetString()!;
}
