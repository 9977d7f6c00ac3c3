// The engine player's part: the scenes' objects, built in code with just what the scripts look up, blank
// sprites and silent clips named for what they stand for, and the inspector values that make the game run.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class SceneList
{
    /// <summary>
    /// This order is the shared index for pictures, startVoices, gm.sounds, the sprite arrays and
    /// the start slots, so Vegeta, at index 3, takes slot x 0.
    /// </summary>
    static readonly string[] fighters = { "Goku", "Picollo", "MrSatan", "Vegeta" };

    public static Dictionary<string, Action> All()
    {
        var all = new Dictionary<string, Action> { ["Logo"] = Logo, ["Main"] = Menu };
        // All six levels are built by the same Level method, so Level1 to Level6 differ only in
        // name.
        for (int i = 1; i <= 6; i++) all["Level" + i] = Level;
        return all;
    }

    static void Logo()
    {
        GameObject camera = Camera();
        camera.AddComponent<CameraAspect_LogoScene>();
        GameObject logo = Obj("Logo");
        // Alpha 0 starts the logo sprite invisible, and the text below starts transparent too.
        Sprite(Obj("Sprite", logo), "Logo", 0);
        Obj("Text", logo).AddComponent<TextMesh>().color = new Color(1, 1, 1, 0);

        GameObject bolt = Obj("Bolt", null, -10, 0);
        Obj("Lightning", bolt);
        Logo script = bolt.AddComponent<Logo>();
        script.goToScene = "Main";
        script.speed = 30;
        script.div = 4;
        script.loopCount = 2;
        script.timeScale = 0.25f;
        script.slowMotionDist = 2;
        script.borders = new Vector2(8, -8);
        script.logoShowSpeedFactor = 1;
        script.showEffAfterAlpha = 0.5f;
        script.whoosh = Clip("Whoosh", 0.5f);
        script.explosion = Clip("Explosion", 1);
        // The ball is taken out of the scene before its sprite is added, so it exists only as the
        // template that lightningBall points to.
        GameObject ball = Engine.Prefab(Obj("LightningBall"));
        Sprite(ball, "LightningBall");
        script.lightningBall = ball.transform;
        // Both effects start inactive at the origin, so they get no Start or Update until
        // something activates them.
        script.finalEffects = new[] { Obj("Sparks", null, 0, 0, false), Obj("Glow", null, 0, 0, false) };
    }

    static void Menu()
    {
        Camera().AddComponent<CameraAspect>().printOrgAspect = true;
        Obj("Scenes").AddComponent<Scenes>();
        Obj("AdmobAds").AddComponent<AdmobAds>();
        Obj("Line", Obj("Loading", null, 0, -4));
        // With a null parent these buttons become scene roots, found by their bare names.
        foreach (string name in new[] { "Race", "Tournament", "ShowTutorial" }) Button(name, null);
        // Several buttons share the name Back, so a click or Show must name the panel as well, as
        // in Note/Back.
        Button("Back", Panel("Note"));
        Button("Back", Panel("Tutorial"));
        GameObject selection = Panel("CharacterSelection");
        // Button first gives the fighter's own sprite name, and this replaces it with the dim
        // picture, e.g. GokuDim.
        foreach (string fighter in fighters) Button(fighter, selection).GetComponent<SpriteRenderer>().sprite = new Sprite(fighter + "Dim");
        Button("Back", selection);
        GameObject selectLevel = Panel("SelectLevel");
        GameObject window = Obj("Window", selectLevel);
        for (int i = 1; i <= 6; i++)
        {
            GameObject level = Button("Level" + i, window);
            Sprite(Obj("Locked", level), "Locked");
            // The ball picture is half transparent, while Locked is drawn at full alpha.
            Sprite(Obj("Ball", level), "Ball" + i, 0.5f);
        }
        Button("Back", selectLevel);
    }

    static void Level()
    {
        GameManager gm = Obj("GameManager").AddComponent<GameManager>();
        gm.smoothCameraSens = 5;
        gm.camFollowOffset = 3;
        gm.levelBG_Sens = 1;
        gm.timeScale = 1;
        // These arrays, like gm.characters and gm.playersNames, follow the fighters order, so
        // index 0 is always Goku's.
        gm.powerBGs = Sprites("PowerBG_", fighters);
        gm.positionImgs = Sprites("Position", new[] { "1", "2", "3", "4" });
        gm.characters = Sprites("Char_", fighters);
        gm.playersNames = Sprites("Name_", fighters);
        gm.itemsIcons = Sprites("Icon_", new[] { "Cloud", "Protector", "SpeedUp", "Spike", "SuperJump" });
        GameObject spike = Engine.Prefab(Obj("Spike"));
        Sprite(spike, "Spike");
        Box(spike, 0.5f, 0.5f, false, 0.25f);
        gm.spike = spike.transform;
        // Each fighter gets one Sound, and its lose, lose_others and preShoot arrays hold a single
        // clip each.
        gm.sounds = fighters.Select(f => new GameManager.Sound
        {
            gotHit = Clip(f + "GotHit", 0.5f),
            lose = new[] { Clip(f + "Lose", 1.5f) },
            lose_others = new[] { Clip(f + "LoseOthers", 1.5f) },
            preShoot = new[] { Clip(f + "PreShoot", 0.5f) },
            shoot = Clip(f + "Shoot", 0.5f),
            win = Clip(f + "Win", 1.5f),
            speedup = Clip(f + "Speedup", 0.5f),
        }).ToArray();
        gm.sndCloud = Clip("Cloud", 0.5f);
        gm.sndProtector = Clip("Protector", 0.5f);
        gm.sndSuperJump = Clip("SuperJump", 0.5f);
        gm.sndSpike = Clip("Spike", 0.5f);
        gm.sndItemHit = Clip("ItemHit", 0.5f);
        gm.sndCounter321 = Clip("Counter321", 0.5f);
        gm.sndCounterGo = Clip("CounterGo", 0.5f);

        GameObject camera = Camera();
        camera.AddComponent<CameraAspect>();
        Panel("Finish", camera);
        // The GameOver panel sits 10 units above the camera, and its Window child holds the
        // fighter pictures and the two buttons.
        GameObject over = Obj("Window", Panel("GameOver", camera, 10));
        foreach (string fighter in fighters) Sprite(Obj("Char_" + fighter, over, 0, 0, false), "Char_" + fighter);
        Button("Retry", over);
        Button("Main", over);
        GameObject result = Obj("Window", Panel("Result", camera));
        GameObject board = Obj("Window", Panel("LeaderBoard", camera));
        for (int i = 1; i <= 4; i++)
        {
            // Slots are named 1 to 4, with i + "" turning the number into a name.
            GameObject slot = Obj(i + "", result);
            // A null name leaves the sprite empty, so Show prints sprite= with nothing after it.
            Sprite(Obj("txt", slot), null);
            Obj("Score", slot).AddComponent<TextMesh>();
            Sprite(Obj(i + "", board), null);
        }

        GameObject canvas = Obj("Canvas");
        GameObject power = Obj("Power", canvas);
        // A width of 200 is what RectTransform.rect reports, since rect takes its width from
        // sizeDelta.x.
        Obj("Level", power).AddComponent<RectTransform>().sizeDelta = new Vector2(200, 20);
        Obj("BG", power).AddComponent<Image>();
        Obj("Max", power, 0, 0, false);
        Obj("Position", canvas).AddComponent<Image>();
        GameObject controls = Obj("Controls", canvas);
        foreach (string name in new[] { "Jump", "Shoot", "UseItem" })
            Obj(name, controls, 0, 0, name != "UseItem").AddComponent<EventTrigger>().triggers.Add(new EventTrigger.Entry());
        Image item = Obj("Item", canvas).AddComponent<Image>();
        // The chained assignment gives the item Image and its BG child the same ItemBG sprite
        // object.
        item.sprite = Obj("BG", item.gameObject).AddComponent<Image>().sprite = new Sprite("ItemBG");
        GameObject dead = Obj("PlayerIsDead", canvas);
        for (int i = 0; i < 4; i++) Obj(i + "", dead).AddComponent<Animator>();
        GameObject counter = Obj("Counter", canvas);
        foreach (string name in new[] { "3", "2", "1", "Go" }) Obj(name, counter, 0, 0, false);
        GameObject balls = Obj("Balls", canvas);
        // All seven ball images start disabled, so Show reports image=off for each.
        for (int i = 1; i <= 7; i++) Obj("Ball" + i, balls).AddComponent<Image>().enabled = false;
        GameObject pause = Obj("Pause", canvas, 0, 0, false);
        Obj("Resume", pause).AddComponent<Button>();
        Obj("GoToMain", pause).AddComponent<Button>();
        Sprite(Obj("LevelBG"), "LevelBG");

        // The ground tops at y -2 with a gap from x 16 to 20; rivals jump it from JumpTrig, the player
        // only by jumping. The item stone hangs above the track, out of reach without a jump.
        GameObject level = Obj("Level");
        // Centred at -7 with width 46, Tiles1 spans x -30 to 16, and its top is -2.5 + 0.5 = -2.
        Box(Obj("Tiles1", level, -7, -2.5f), 46, 1);
        // Tiles2 is centred at 70 with width 100, so it spans x 20 to 120.
        Box(Obj("Tiles2", level, 70, -2.5f), 100, 1);
        // The trigger spans x 12.5 to 13.5, a few units before the gap starts at 16.
        Box(Obj("JumpTrig", level, 13, -1.5f), 1, 1, true);
        // The death trigger spans x 10 to 40 and y -8 to -6, below the gap.
        Box(Obj("DeathZone", level, 25, -7), 30, 2, true);
        Box(Obj("ItemStoneAreaTrig", level, 31, -1.5f), 1, 1, true);
        GameObject stone = Obj("ItemStone", level, 35, 0.7f);
        Sprite(stone, "ItemStone");
        // The trigger is 3 high around the stone's y 0.7, so it covers world y -0.8 to 2.2.
        Box(Obj("ItemStoneTrig", stone), 1, 3, true);
        Sprite(Obj("ItemStone_Used", stone, 0, 0, false), "ItemStone_Used");
        // This trigger is 20 high, so a racer at any height crosses it at x 90.
        Box(Obj("Finish", level, 90, 0), 1, 20, true);

        // Vegeta holds the player's start slot, in front.
        float[] slots = { -1.5f, -3, -4.5f, 0 };
        for (int i = 0; i < 4; i++)
        {
            // Racers stand at y -2, and the box offset of 0.5 with height 1 puts the bottom of the
            // box on the ground top.
            GameObject racer = Obj(fighters[i], null, slots[i], -2);
            racer.layer = LayerMask.NameToLayer("Players");
            racer.AddComponent<Rigidbody2D>();
            Box(racer, 1, 1, false, 0.5f);
            Sprite(racer, fighters[i]);
            racer.AddComponent<Animator>();
            racer.AddComponent<AudioSource>();
            AI_Control ai = racer.AddComponent<AI_Control>();
            ai.moveSpeed = 300;
            ai.jumpSpeed = 400;
            ai.fillPowerFactor = 2;
            ai.stayDownTime = 1;
            // The offset x is set after Box, which set offset (0, 0.5), so the 6-wide trigger
            // spans x 0.5 to 6.5 in front of the racer.
            Box(Obj("Power", racer, 0, 0, false), 6, 1, true, 0.5f).offset.x = 3.5f;
            Sprite(Obj("Cloud", racer, 0, 0, false), "Cloud");
            Sprite(Obj("Protector", racer, 0, 0, false), "Protector");
            // Spike_SP sits 1.5 units behind the racer.
            Obj("Spike_SP", racer, -1.5f, 0);
            GameObject itemTrig = Obj("ItemTrig", racer);
            Box(itemTrig, 1, 1, true, 0.5f);
            itemTrig.AddComponent<CollisionInChild>();
        }
    }

    /// <summary>
    /// The parent is set before localPosition, so x and y count from the parent, and SetActive
    /// comes last.
    /// </summary>
    static GameObject Obj(string name, GameObject parent = null, float x = 0, float y = 0, bool active = true)
    {
        GameObject g = new GameObject(name);
        if (parent != null) g.transform.parent = parent.transform;
        g.transform.localPosition = new Vector3(x, y, 0);
        // An inactive object and its children are skipped when messages such as Start and Update
        // are sent.
        g.SetActive(active);
        return g;
    }

    static GameObject Camera()
    {
        GameObject camera = Obj("Main Camera");
        // The tag is what Camera.main looks up.
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(0, 0, -10);
        camera.AddComponent<Camera>();
        camera.AddComponent<AudioSource>();
        return camera;
    }

    static GameObject Panel(string name, GameObject parent = null, float y = 0)
    {
        GameObject panel = Obj(name, parent, 0, y);
        // Each panel gets an Animator, so Show reports its anim state.
        panel.AddComponent<Animator>();
        return panel;
    }

    /// <summary>
    /// Built once and shared by every button, each entry holds the Lit picture then the Dim one, in
    /// fighters order.
    /// </summary>
    static readonly Sprite[][] pictures = fighters.Select(f => new[] { new Sprite(f + "Lit"), new Sprite(f + "Dim") }).ToArray();
    /// <summary>
    /// Each start voice lasts 1 second, so an AudioSource stays playing for that long after it
    /// starts.
    /// </summary>
    static readonly AudioClip[][] startVoices = fighters.Select(f => new[] { Clip(f + "Start1", 1), Clip(f + "Start2", 1) }).ToArray();
    static readonly AudioClip click = Clip("Click", 0.1f);

    // A sprite button: what MainButtons.OnMouseDown needs, every fighter's pictures and voices included.
    static GameObject Button(string name, GameObject parent)
    {
        GameObject g = Obj(name, parent);
        Sprite(g, name);
        // A 1x1 trigger collider is what lets Engine.Click send OnMouseDown when the object has no
        // Button or EventTrigger.
        Box(g, 1, 1, true);
        MainButtons b = g.AddComponent<MainButtons>();
        (b.goku, b.picollo, b.mrSatan, b.vegeta) = (pictures[0], pictures[1], pictures[2], pictures[3]);
        (b.startGoku, b.startPicollo, b.startMrSatan, b.startVegeta) = (startVoices[0], startVoices[1], startVoices[2], startVoices[3]);
        b.click = click;
        return g;
    }

    static void Sprite(GameObject g, string sprite, float alpha = 1)
    {
        SpriteRenderer r = g.AddComponent<SpriteRenderer>();
        // A null name gives a renderer with no sprite.
        r.sprite = sprite == null ? null : new Sprite(sprite);
        r.color = new Color(1, 1, 1, alpha);
    }

    static Sprite[] Sprites(string prefix, string[] names) => names.Select(n => new Sprite(prefix + n)).ToArray();

    /// <summary>
    /// The length, in seconds, decides how long AudioSource.isPlaying stays true.
    /// </summary>
    static AudioClip Clip(string name, float length) => new AudioClip(name, length);

    static BoxCollider2D Box(GameObject g, float width, float height, bool trigger = false, float offsetY = 0)
    {
        BoxCollider2D box = g.AddComponent<BoxCollider2D>();
        box.size = new Vector2(width, height);
        box.isTrigger = trigger;
        // Only the vertical offset is set here; callers change offset.x themselves.
        box.offset = new Vector2(0, offsetY);
        return box;
    }

    // One line of an object's state; the root must be active, the rest of the path may be inactive.
    public static string Show(string path)
    {
        int slash = path.IndexOf('/');
        // For Level/ItemStone/ItemStone_Used, the root Level is found by name, then
        // ItemStone/ItemStone_Used is looked up under it.
        GameObject g = GameObject.Find(slash < 0 ? path : path.Substring(0, slash));
        if (g && slash >= 0) g = g.transform.Find(path.Substring(slash + 1))?.gameObject;
        // Both a missing root and a missing child, which gives null through ?., end here.
        if (!g) return path + ": not found";
        string line = $"{path}: active={g.activeInHierarchy} pos={g.transform.position}";
        if (g.tag != "Untagged") line += " tag=" + g.tag;
        // Scale is added only when its x differs from 1, as when a sprite is flipped.
        if (g.transform.localScale.x != 1) line += " scale=" + g.transform.localScale;
        if (g.GetComponent<SpriteRenderer>() is SpriteRenderer r) line += $" sprite={r.sprite?.name} color={r.color}";
        // Alpha is printed with at most two decimals, so 0.5 prints as 0.5 and 1 as 1.
        if (g.GetComponent<TextMesh>() is TextMesh t) line += $" text={t.text} alpha={t.color.a:0.##}";
        if (g.GetComponent<Animator>() is Animator a) line += " anim=" + a.state;
        if (g.GetComponent<Collider2D>() is Collider2D c) line += " collider=" + (c.enabled ? "on" : "off");
        if (g.GetComponent<Image>() is Image i) line += $" image={(i.enabled ? "on" : "off")} sprite={i.sprite?.name}";
        if (g.GetComponent<RectTransform>() is RectTransform rt) line += " size=" + rt.sizeDelta;
        // Four decimals turn 16/9 into 1.7778.
        if (g.GetComponent<Camera>() is Camera cam) line += $" aspect={cam.aspect:0.####}";
        if (g.GetComponent<AudioSource>() is AudioSource s) line += $" pitch={s.pitch} mute={s.mute}";
        return line;
    }
}
