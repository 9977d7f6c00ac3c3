using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Plays the example's scenes as the engine player does; the engine's state is shared, so tests run one at a time.
public abstract class Play
{
    readonly StringWriter output = new StringWriter();

    protected Play()
    {
        Console.SetOut(output);
        Engine.scenes = SceneList.All();
        Engine.Reset();
    }

    protected string Out => output.ToString();
    protected static string Scene => SceneManager.GetActiveScene().name;
    protected static GameObject Find(string path) => GameObject.Find(path);
    protected static T Get<T>(string path) => GameObject.Find(path).GetComponent<T>();
    protected static string Anim(string path) => Get<Animator>(path).state;

    protected static void RunUntil(Func<bool> done, float seconds = 30)
    {
        for (int i = 0; i < seconds / Engine.FrameTime && !done(); i++) Engine.Frame();
    }

    // Only these saved values, written to the file.
    protected static void Saved(params (string key, int value)[] values)
    {
        File.Delete(Path.Combine(Application.persistentDataPath, "SPlayerPrefs.txt"));
        SPlayerPrefs.Init();
        foreach (var (key, value) in values) SPlayerPrefs.SetInt(key, value);
    }

    // The menu, which keeps Scenes and AdmobAds across loads.
    protected static void Menu()
    {
        Engine.Load("Main");
        Engine.Frame();
    }

    // A stage entered from the menu with the fighter picked, run until the counter's Go; rivals may be set slower.
    protected static Transform Race(string level = "Level1", int fighter = 3, bool tournament = false, int rivalSpeed = 300)
    {
        Menu();
        GameManager.selectedChar = fighter;
        GameManager.isTournament = tournament;
        Engine.Load(level);
        foreach (GameObject rival in GameObject.FindGameObjectsWithTag("Opponent")) rival.GetComponent<AI_Control>().moveSpeed = rivalSpeed;
        Engine.Run(4.3f);
        return GameObject.FindGameObjectWithTag("Player").transform;
    }

    protected static void JumpAt(Transform racer, float x)
    {
        RunUntil(() => racer.position.x >= x);
        Engine.Press(KeyCode.UpArrow);
    }
}
