/*
 * Shared base for the xUnit tests. Its constructor gives each test a unique temp data folder
 * through GAME_DATA_DIR, restarts the engine, the server and four singletons, resets every public
 * static GameGlobal property, turns video ads on and registers the scenes. Dispose deletes the
 * folder. Tests run one at a time because all of this state is static. The helpers send command
 * lines to Program.Run and reach fields by name through reflection.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from a fresh engine, fresh singletons and an empty data folder of its own.
public abstract class GameTest : IDisposable
{
    private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
    private readonly string dataDir = Path.Combine(Path.GetTempPath(), "domino-test-" + Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", dataDir);
        Restart();
        foreach (PropertyInfo p in typeof(GameGlobal).GetProperties(BindingFlags.Static | BindingFlags.Public))
        {
            // Value types get their default (0, false, the zero enum value), others null.
            p.SetValue(null, p.PropertyType.IsValueType ? Activator.CreateInstance(p.PropertyType) : null);
        }
        AdNetwork.HasVideo = true;
        Scenes.Register();
    }

    // As a new run of the program on the same data folder: the engine and the singletons start again.
    protected static void Restart()
    {
        Engine.Reset();
        GameServer.Reset();
        foreach (Type t in new[] { typeof(CoinManager), typeof(AccountController), typeof(StoreController), typeof(FacebookManager) })
        {
            t.GetField("_instance", Any).SetValue(null, null);
        }
    }

    protected static void Start(string scene)
    {
        Engine.LoadScene(scene);
        Engine.Frame();
    }

    protected static void Run(params string[] lines)
    {
        foreach (string line in lines)
        {
            Program.Run(line);
        }
    }

    protected static void Frames(int n)
    {
        Program.Run("frames " + n);
    }

    protected static GameObject Find(string name)
    {
        return GameObject.Find(name);
    }

    protected static T Get<T>(object o, string field)
    {
        // GetField gives null for an unknown name, so a misspelt field throws
        // NullReferenceException.
        return (T)o.GetType().GetField(field, Any).GetValue(o);
    }

    protected static void Set(object o, string field, object value)
    {
        o.GetType().GetField(field, Any).SetValue(o, value);
    }

    public void Dispose()
    {
        Directory.Delete(dataDir, true);
    }
}
