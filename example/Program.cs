// The start: does BepInEx's part and no more. It loads the plugin from RhythmAnimalCafeAccess.dll as BepInEx's
// chainloader does (the plugin component added to the manager GameObject, so Main.Awake runs), runs a frame,
// then destroys the manager so Main.OnDestroy runs. The output shows the plugin's log and what the screen reader is told.
using System;
using System.IO;
using BepInEx.Bootstrap;

Chainloader.LoadPlugins(Path.Combine(AppContext.BaseDirectory, "RhythmAnimalCafeAccess.dll"));
UnityEngine.Frame.Run();
UnityEngine.Object.Destroy(Chainloader.ManagerObject);
