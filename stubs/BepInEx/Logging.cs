// Stand-in for BepInEx's ManualLogSource: each log call writes one BepInEx console line ("[Info   :Source] message") to standard output.
using System;

namespace BepInEx.Logging;

public class ManualLogSource
{
    public ManualLogSource(string sourceName) { SourceName = sourceName; }

    public string SourceName { get; }

    public void LogInfo(object data) => Write("Info", data);
    public void LogWarning(object data) => Write("Warning", data);
    public void LogError(object data) => Write("Error", data);
    public void LogDebug(object data) => Write("Debug", data);

    void Write(string level, object data) => Console.Out.WriteLine($"[{level,-7}:{SourceName}] {data}");
}
