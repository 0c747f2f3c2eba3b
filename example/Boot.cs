using UnityEngine;

/// <summary>
/// What the engine does at launch: the project's assets and scenes are known, then the first scene loads.
/// </summary>
public static class Boot
{
    public static void Start()
    {
        Prefabs.Build();
        EngineHost.RegisterScene("Menu", MenuScene.Build);
        EngineHost.RegisterScene("Arena", () => ArenaScene.Build(false));
        EngineHost.RegisterScene("Tutorial", () => ArenaScene.Build(true));
        EngineHost.RegisterScene("Empty", () => { });
        Application.LoadLevel("Menu");
        Program.Frames(1f);
    }
}
