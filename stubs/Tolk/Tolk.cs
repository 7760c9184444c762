// Stand-in for Tolk, the screen-reader bridge: while loaded, each Output is written to standard output as one line.
using System;

namespace DavyKager;

public static class Tolk
{
    static bool s_loaded;

    public static void Load() => s_loaded = true;
    public static void Unload() => s_loaded = false;
    public static bool IsLoaded() => s_loaded;
    public static string DetectScreenReader() => s_loaded ? "Console stand-in" : null;
    public static bool HasSpeech() => s_loaded;

    public static bool Output(string str, bool interrupt = false)
    {
        if (!s_loaded) return false;
        Console.Out.WriteLine("[Tolk] " + str.Replace("\r", "\\n").Replace("\n", "\\n"));
        return true;
    }
}
