using System;
using System.IO;
using System.Runtime.CompilerServices;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

// The engine stand-in keeps its scene in statics, so the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of the tests: builds the host's scene in a fresh data folder and starts the game, as the
/// start command does. Run() takes the host's command lines.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected Commands Host;
    protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        // The game reads Assets/ relative to the repository root, as the start command runs there.
        Directory.SetCurrentDirectory(RepositoryRoot());
        Directory.CreateDirectory(DataPath);
        Start();
    }

    /// <summary>
    /// Starts the game (again) on the same data folder, like a second run of the host.
    /// </summary>
    protected void Start(RuntimePlatform _platform = RuntimePlatform.Android)
    {
        PlayerLoop.Reset();
        // SaveGameManager keeps the instance it found in a static, which outlives the scene.
        typeof(TorvaTec.SaveGameManager).GetField("m_instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
        DOTween.KillAll();
        Advertisement.Ready = false;
        Application.persistentDataPath = DataPath;
        Application.platform = _platform;
        PlayerLoop.ThrowExceptions = true;
        SceneBuilder.Build();
        Host = new Commands();
        Host.Start();
    }

    private static string RepositoryRoot([CallerFilePath] string _path = null)
    {
        return Path.GetDirectoryName(Path.GetDirectoryName(_path));
    }

    protected void Run(params string[] _lines)
    {
        foreach (string line in _lines)
            Host.Run(line);
    }

    protected static T Find<T>() where T : UnityEngine.Object
    {
        return UnityEngine.Object.FindObjectOfType<T>();
    }

    public void Dispose()
    {
        PlayerLoop.Reset();
        DOTween.KillAll();
        try { Directory.Delete(DataPath, true); } catch (IOException) { }
    }
}
