/*
 * Drives whole scenes through the Engine loop, moving simulated time with Engine.Run, Engine.Frame
 * and RunUntil, and checks the game by its objects and by the text log Out, which records sounds,
 * ads, animations and scene loads as lines such as "sound Goku CounterGo". Most tests start from
 * the Play base class's Menu, Race or Saved helpers, then click, press keys or move racers
 * directly. GameManager.isTournament, selectedChar and scores and Time.timeScale are static, so
 * several tests set the ones they depend on before acting. ItemRace resets the engine with a seed
 * so that the item stone's random choice repeats.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// One test for each thing the game does, through the scenes as the example builds them.
public class Gameplay : Play
{
    /// <summary>
    /// Counts non-overlapping occurrences of a literal line in the log; Regex.Escape keeps
    /// characters such as parentheses or dots in the text from acting as pattern syntax.
    /// </summary>
    int Count(string line) => Regex.Matches(Out, Regex.Escape(line)).Count;

    [Fact]
    public void LogoSweepsSlowsDownShowsTheLogoAndLoadsMain()
    {
        Engine.Load("Logo");
        Transform bolt = Find("Bolt").transform;
        SpriteRenderer logo = Get<SpriteRenderer>("Logo/Sprite");
        RunUntil(() => Find("LightningBall(Clone)"));
        GameObject spark = Find("LightningBall(Clone)");
        // The spawned ball must still exist 1.18 s later and be gone by 1.22 s, which pins its
        // lifetime inside that 0.04 s window.
        Engine.Run(1.18f);
        Assert.True(spark);
        Engine.Run(0.04f);
        Assert.False(spark);
        RunUntil(() => logo.color.a > 0);
        // While the logo fades in, time runs at a quarter: the fixed step is 0.02 × 0.25 = 0.005,
        // and the camera's audio pitch drops to match.
        Assert.Equal(0.25f, Time.timeScale);
        Assert.Equal(0.005f, Time.fixedDeltaTime, 5);
        Assert.Equal(0.25f, Get<AudioSource>("Main Camera").pitch);
        Assert.False(Find("Sparks"));
        RunUntil(() => logo.color.a >= 1);
        Assert.True(Find("Sparks") && Find("Glow"));
        Assert.Equal(1, Count("sound Main Camera Explosion"));
        Assert.Equal(1, Get<TextMesh>("Logo/Text").color.a, 2);
        // Once the logo is fully shown, both values are back to normal, 1 and 0.02.
        Assert.Equal((1f, 0.02f), (Time.timeScale, Time.fixedDeltaTime));
        Assert.Equal(1.5f, Get<Camera>("Main Camera").aspect);
        Assert.InRange(bolt.position.x, 4, 4.7f);
        Engine.Run(3.96f);
        // The load to Main lands between 3.96 s and 4.06 s after the logo became opaque, and by
        // then five whoosh sounds have played.
        Assert.Equal("Logo", Scene);
        Engine.Run(0.1f);
        Assert.Equal("Main", Scene);
        Assert.Equal(5, Count("sound Main Camera Whoosh"));
    }

    [Fact]
    public void MenuUnlocksWonStagesAndShowsAnAdOnLaterVisits()
    {
        // Level1 and Level6 are won and Level3 is stored as 0; the loop below shows that a stage
        // opens only when the one before it was won, so Level2 opens, Level3 stays locked despite
        // having a key, and Level6 stays locked because Level5 was never won.
        Saved(("Level1_gotDB", 1), ("Level3_gotDB", 0), ("Level6_gotDB", 1));
        // Set away from 1 beforehand to prove that the menu puts the time scale back to 1.
        Time.timeScale = 0.5f;
        Menu();
        Assert.Equal("GoUp_Show", Anim("Note"));
        // Init re-reads the saved data, so the check sees what the menu wrote, such as the
        // FirstLaunchEver key.
        SPlayerPrefs.Init();
        Assert.True(SPlayerPrefs.HasKey("FirstLaunchEver"));
        Assert.Equal(1, Time.timeScale);
        // Carriage returns are stripped so the check on the log's first two lines holds with
        // either line ending.
        Assert.StartsWith("scene Main\n1.77", Out.Replace("\r", ""));
        Assert.Equal(1.7066f, Get<Camera>("Main Camera").aspect);
        Transform window = Find("SelectLevel/Window").transform;
        for (int i = 2; i <= 6; i++)
        {
            Assert.Equal(i == 2, window.Find("Level" + i).GetComponent<BoxCollider2D>().enabled);
            Assert.Equal(i != 2, window.Find("Level" + i + "/Locked").gameObject.activeSelf);
        }
        float[] alpha = Enumerable.Range(1, 6).Select(i => window.Find("Level" + i + "/Ball").GetComponent<SpriteRenderer>().color.a).ToArray();
        // Only the won stages, Level1 and Level6, show their ball fully opaque; the rest are at
        // half alpha, so Level6 is opaque even though it is locked.
        Assert.Equal(new[] { 1, 0.5f, 0.5f, 0.5f, 0.5f, 1 }, alpha);

        // A second visit to the menu adds one interstitial, while the Note panel's show animation
        // is logged only on the first visit.
        int ads = Count("ad interstitial shown");
        Menu();
        Assert.Equal(ads + 1, Count("ad interstitial shown"));
        Assert.Equal(1, Count("anim Note GoUp_Show"));
    }

    [Fact]
    public void MenuButtonsShowAndHideTheirPanels()
    {
        // A sprite button acts once its 0.1 s flash is over.
        void Press(string path)
        {
            Engine.Click(path);
            Engine.Run(0.1f);
        }

        // Tournament sets the static flag and its Back clears it; Race leaves the flag false, and
        // backing out of the stage list hides it and shows the fighter panel again.
        Menu();
        Press("Tournament");
        Assert.True(GameManager.isTournament);
        Assert.Equal("GoUp_Show", Anim("CharacterSelection"));
        Press("CharacterSelection/Back");
        Assert.False(GameManager.isTournament);
        Assert.Equal("GoUp_Hide", Anim("CharacterSelection"));
        Press("Race");
        Assert.False(GameManager.isTournament);
        Assert.Equal("GoUp_Show", Anim("CharacterSelection"));
        Press("SelectLevel/Back");
        Assert.Equal("GoUp_Hide", Anim("SelectLevel"));
        Assert.Equal("GoUp_Show", Anim("CharacterSelection"));
        Press("ShowTutorial");
        Assert.Equal("GoUp_Show", Anim("Tutorial"));
        Press("Tutorial/Back");
        Assert.Equal("GoUp_Hide", Anim("Tutorial"));
    }

    [Fact]
    public void SpriteButtonsFlashGrayAndStagesFlashSilently()
    {
        Menu();
        Engine.Click("Race");
        // During the 0.1 s flash the sprite is gray and one Click sound is logged; after the flash
        // the sprite is white again.
        Assert.Equal(Color.gray, Get<SpriteRenderer>("Race").color);
        Assert.Equal(1, Count("sound Main Camera Click"));
        Engine.Run(0.1f);
        Assert.Equal(Color.white, Get<SpriteRenderer>("Race").color);
        // Fighter buttons and the Note's Back do not flash gray, though Back still hides the Note.
        Engine.Click("CharacterSelection/Goku");
        Engine.Click("Note/Back");
        Assert.Equal(Color.white, Get<SpriteRenderer>("CharacterSelection/Goku").color);
        Assert.Equal(Color.white, Get<SpriteRenderer>("Note/Back").color);
        Assert.Equal("GoUp_Hide", Anim("Note"));
        Engine.Click("SelectLevel/Window/Level1");
        Assert.Equal(Color.gray, Get<SpriteRenderer>("SelectLevel/Window/Level1").color);
        // The stage flashes gray, but the Click count stays at 1, so stage buttons flash without
        // the Click sound.
        Assert.Equal(1, Count("sound Main Camera Click"));
    }

    [Fact]
    public void PickingAFighterLightsItAndGoesOnToStagesOrTheTournament()
    {
        Menu();
        GameManager.isTournament = false;
        Engine.Click("CharacterSelection/Picollo");
        // Only the picked fighter shows its Lit sprite; the other three switch to Dim.
        string[] sprites = new[] { "Goku", "Picollo", "MrSatan", "Vegeta" }.Select(f => Get<SpriteRenderer>("CharacterSelection/" + f).sprite.name).ToArray();
        Assert.Equal(new[] { "GokuDim", "PicolloLit", "MrSatanDim", "VegetaDim" }, sprites);
        Assert.Equal(1, GameManager.selectedChar);
        // The start sound is either PicolloStart1 or PicolloStart2, hence the character class.
        Assert.Matches("sound Main Camera PicolloStart[12]", Out);
        Assert.Equal("GoUp_Hide", Anim("CharacterSelection"));
        Assert.Equal("GoUp_Show", Anim("SelectLevel"));

        // In tournament mode, picking a fighter leads straight to a race: the game stays in Main
        // for 0.9 s and is in Level1 by 1.2 s.
        GameManager.isTournament = true;
        Engine.Click("CharacterSelection/Goku");
        Assert.Equal(0, GameManager.selectedChar);
        Engine.Run(0.9f);
        Assert.Equal("Main", Scene);
        Engine.Run(0.3f);
        Assert.Equal("Level1", Scene);
    }

    [Fact]
    public void AnOpenStageLoadsAfterTheMenuSoundAndALockedOneCannotBeClicked()
    {
        Saved();
        Menu();
        // No wins are saved, so Level2 is locked and clicking it loads nothing within a second.
        Engine.Click("SelectLevel/Window/Level2");
        Engine.Run(1);
        Assert.Equal("Main", Scene);
        Engine.Click("CharacterSelection/Goku");
        Engine.Click("SelectLevel/Window/Level1");
        // The game is still in Main 0.95 s after the open stage is clicked.
        Engine.Run(0.95f);
        Assert.Equal("Main", Scene);
        float line = 1;
        // The lambda records the loading bar's x scale on each check while Main is up and keeps
        // the last value once Level1 has loaded, so line ends as the bar's width just before the
        // switch, which must have grown past 2.
        RunUntil(() => (line = Scene == "Main" ? Find("Loading/Line").transform.localScale.x : line) > 0 && Scene == "Level1", 1);
        Assert.Equal("Level1", Scene);
        Assert.True(line > 2);
        // The Scenes object survives scene changes: returning to the menu keeps the same instance,
        // and no duplicate appears.
        Scenes kept = Scenes.instance;
        Menu();
        Assert.Same(kept, Scenes.instance);
        Assert.Single(Object.FindObjectsOfType<Scenes>());
    }

    [Fact]
    public void RaceStartPutsTheFighterInThePlayersSlotAndCountsDown()
    {
        // Only Level2 is won, so Ball2 shows and Ball1 does not.
        Saved(("Level2_gotDB", 1));
        Menu();
        GameManager.selectedChar = 0;
        Engine.Load("Level1");
        // With Goku picked, Goku takes the Player tag and x 0, and Vegeta becomes an opponent at x
        // -1.5.
        Assert.Equal(("Player", 0f), (Find("Goku").tag, Find("Goku").transform.position.x));
        Assert.Equal(("Opponent", -1.5f), (Find("Vegeta").tag, Find("Vegeta").transform.position.x));
        Assert.Equal(new[] { "Opponent", "Opponent" }, new[] { Find("Picollo").tag, Find("MrSatan").tag });
        Assert.Equal("PowerBG_Goku", Get<Image>("Canvas/Power/BG").sprite.name);
        Assert.Equal((false, true), (Get<Image>("Canvas/Balls/Ball1").enabled, Get<Image>("Canvas/Balls/Ball2").enabled));
        Engine.Frame();
        // After one frame the three opponents stand at depths -0.04, -0.03 and -0.02; sorting
        // makes the check independent of which racer got which depth.
        float[] depths = new[] { "Picollo", "MrSatan", "Vegeta" }.Select(r => Find(r).transform.position.z).OrderBy(z => z).ToArray();
        Assert.Equal(new[] { -0.04f, -0.03f, -0.02f }, depths);
        // The two tile rows differ in height by 0.001.
        Assert.Equal(-2.51f, Find("Level/Tiles1").transform.position.y, 4);
        Assert.Equal(-2.511f, Find("Level/Tiles2").transform.position.y, 4);
        // After 1 s the 3 shows; by 4.2 s three countdown sounds and one Go have played, yet Goku
        // only starts moving within the next 0.1 s.
        Engine.Run(1);
        Assert.True(Find("Canvas/Counter/3"));
        Assert.Contains("sound Goku Counter321", Out);
        Engine.Run(3.2f);
        Assert.Equal(3, Count("sound Goku Counter321"));
        Assert.Equal(1, Count("sound Goku CounterGo"));
        Assert.Equal(0, Find("Goku").transform.position.x);
        Engine.Run(0.1f);
        Assert.True(Find("Goku").transform.position.x > 0);
    }

    [Fact]
    public void RacersRunTheCameraFollowsAndTheOneFarBehindSpeedsUp()
    {
        Transform player = Race();
        Transform camera = Find("Main Camera").transform, background = Find("LevelBG").transform;
        float x = player.position.x, cameraX = camera.position.x, backgroundX = background.position.x;
        // MrSatan is put 12 units back so that he is far behind the rest.
        Find("MrSatan").transform.position -= Vector3.right * 12;
        Engine.Run(1.1f);
        // The player covers 6.6 units in 1.1 s, checked to one decimal.
        Assert.Equal(6.6f, player.position.x - x, 1);
        Engine.Run(2);
        // The camera has moved at least 1 unit and stays no more than 3 units ahead of the player,
        // while the background has moved left.
        Assert.InRange(camera.position.x, cameraX + 1, player.position.x + 3);
        Assert.True(background.position.x < backgroundX);
        Assert.Equal("Position1", Get<Image>("Canvas/Position").sprite.name);
        // The racer far behind speeds up to 300 + 5 × 4 = 320, while Picollo, who was not moved,
        // keeps 300.
        Assert.Equal(300 + 5 * 4, Get<AI_Control>("MrSatan").moveSpeed);
        Assert.Equal(300, Get<AI_Control>("Picollo").moveSpeed);
    }

    [Fact]
    public void ThePlayerClearsTheGapOnlyByJumping()
    {
        Transform player = Race();
        // Jumping at x 12 carries the player over the gap onto ground at y -2.01; the second race
        // skips the jump, and the player is dead by x 22.
        JumpAt(player, 12);
        RunUntil(() => player.position.x > 22);
        Assert.Equal(-2.01f, player.position.y, 2);

        player = Race();
        RunUntil(() => player.position.x > 22, 5);
        Assert.True(player.GetComponent<AI_Control>().isDead);
    }

    [Fact]
    public void AFullBarShootsABeamThatDownsARacerAhead()
    {
        Transform player = Race();
        RectTransform bar = Get<RectTransform>("Canvas/Power/Level");
        // The bar is partly full at the start and reaches its full 200 after 1.2 s.
        Assert.InRange(bar.sizeDelta.x, 1, 199);
        Engine.Run(1.2f);
        Assert.Equal(200, bar.sizeDelta.x);
        JumpAt(player, 12);
        RunUntil(() => player.position.x > 22);
        Assert.True(Find("Canvas/Power/Max"));
        Transform goku = Find("Goku").transform;
        // Goku is put 2 units ahead so that the beam has a racer to hit.
        goku.position = player.position + Vector3.right * 2;
        // Right Shift fires the beam: the bar empties at once, the Max marker hides, and the
        // player enters PowerCharging with the pre-shoot sound.
        Engine.Press(KeyCode.RightShift);
        Assert.Equal(0, bar.sizeDelta.x);
        Assert.False(Find("Canvas/Power/Max"));
        Assert.Equal("PowerCharging", player.GetComponent<Animator>().state);
        Assert.Contains("sound Vegeta VegetaPreShoot", Out);
        RunUntil(() => Find("Vegeta/Power"), 1);
        Assert.Contains("sound Vegeta VegetaShoot", Out);
        Engine.Frame();
        Assert.Equal("GotHit", Get<Animator>("Goku").state);
        // Goku stays exactly in place for 0.9 s while downed; the beam is gone within 2.1 s, the
        // player is back to Move, and the bar refills in 1.1 s.
        float downAt = goku.position.x;
        Engine.Run(0.9f);
        Assert.Equal(downAt, goku.position.x);
        RunUntil(() => !Find("Vegeta/Power"), 2.1f);
        Assert.Equal("Move", player.GetComponent<Animator>().state);
        Engine.Run(1.1f);
        Assert.Equal(200, bar.sizeDelta.x);
    }

    [Fact]
    public void RivalsJumpShootAndUseTheirItem()
    {
        Transform player = Race();
        JumpAt(player, 12);
        RunUntil(() => Out.Contains("ItemHit"), 10);
        // The group captures the name of the racer whose ItemHit sound played, which must not be
        // the player's Vegeta.
        string rival = Regex.Match(Out, @"sound (\w+) ItemHit").Groups[1].Value;
        Assert.NotEqual("Vegeta", rival);
        Assert.All(new[] { "Goku", "Picollo", "MrSatan" }, r => Assert.True(Find(r).transform.position.x > 20));
        float hitAt = Time.time;
        // That rival uses its item 2 to 6.05 s after picking it up; the pattern covers each item's
        // sound, with the speed-up sound carrying the racer's own name.
        RunUntil(() => Regex.IsMatch(Out, $"sound {rival} (Cloud|Protector|Spike|SuperJump|{rival}Speedup)"), 7);
        Assert.InRange(Time.time - hitAt, 2, 6.05f);
        // Some rival then shoots a beam, and no LoseOthers sound plays.
        RunUntil(() => Regex.IsMatch(Out, @"sound \w+ \w+Shoot"), 10);
        Assert.Matches(@"sound (Goku|Picollo|MrSatan) \w+Shoot", Out);
        Assert.DoesNotContain("LoseOthers", Out);
    }

    // The seeds under which the player's stone gives each item.
    const int Protector = 1, SpeedUp = 7, Cloud = 2, SuperJump = 3, Spike = 17;

    static Transform ItemRace(int seed)
    {
        // Resetting with the seed before the race makes the stone give the same item for each
        // constant above.
        Engine.Reset(seed);
        Transform player = Race();
        JumpAt(player, 12);
        JumpAt(player, 29);
        RunUntil(() => Find("Canvas/Controls/UseItem"), 3);
        // velocity.y is set to exactly 0 when the physics step lands a body, so this waits for the
        // player to touch down after the second jump.
        RunUntil(() => player.GetComponent<Rigidbody2D>().velocity.y == 0, 2);
        return player;
    }

    [Fact]
    public void TheStoneGivesAnItemAndTheProtectorShieldsFromASpike()
    {
        Transform player = ItemRace(Protector);
        AI_Control ai = player.GetComponent<AI_Control>();
        // Hitting the stone shows the Protector icon and swaps the stone for its used version.
        Assert.Equal("Icon_Protector", Get<Image>("Canvas/Item").sprite.name);
        Assert.True(Find("Level/ItemStone_Used"));
        Assert.False(Find("Level/ItemStone"));
        Assert.Contains("sound Vegeta ItemHit", Out);
        // Using the item resets the icon, hides the button, adds the shield and halves the power
        // fill factor to 0.5.
        Engine.Click("Canvas/Controls/UseItem");
        float usedAt = Time.time;
        Assert.Equal("ItemBG", Get<Image>("Canvas/Item").sprite.name);
        Assert.False(Find("Canvas/Controls/UseItem"));
        Assert.True(Find("Vegeta/Protector"));
        Assert.Equal(0.5f, ai.fillPowerFactor);
        // A spike dropped 1 unit ahead is passed without a hit and stays in place, so the shield
        // absorbs it.
        Transform spike = Object.Instantiate(Get<GameManager>("GameManager").spike, player.position + Vector3.right, Quaternion.identity);
        RunUntil(() => player.position.x > spike.position.x + 1, 1);
        Assert.True(spike);
        Assert.NotEqual("GotHit", player.GetComponent<Animator>().state);
        // The shield lasts about 7 s: it is still there 6.95 s after use and gone by 7.05 s, when
        // the fill factor becomes 2.
        Engine.Run(6.95f - (Time.time - usedAt));
        Assert.True(Find("Vegeta/Protector"));
        Engine.Run(0.1f);
        Assert.False(Find("Vegeta/Protector"));
        Assert.Equal(2, ai.fillPowerFactor);
    }

    [Fact]
    public void ACloudCarriesThePlayerAheadUntilItLeads()
    {
        Transform player = ItemRace(Cloud);
        Transform goku = Find("Goku").transform;
        // Goku is put 8 units ahead so that the cloud has someone to catch up to.
        goku.position = player.position + Vector3.right * 8;
        Engine.Click("Canvas/Controls/UseItem");
        Assert.True(Find("Vegeta/Cloud"));
        // On the cloud the body is frozen and its collider is off, so the physics step neither
        // moves nor lands it; after 1 s it hovers between y -0.6 and -0.4.
        Assert.Equal(RigidbodyConstraints2D.FreezeAll, player.GetComponent<Rigidbody2D>().constraints);
        Assert.False(player.GetComponent<BoxCollider2D>().enabled);
        Engine.Run(1);
        Assert.InRange(player.position.y, -0.6f, -0.4f);
        Assert.True(Find("Vegeta/Cloud"));
        // The cloud leaves once the player reaches Goku's x, to whole units, and restores the
        // rotation-only constraint and the collider.
        RunUntil(() => !Find("Vegeta/Cloud"), 5);
        Assert.Equal(goku.position.x, player.position.x, 0);
        Assert.Equal(RigidbodyConstraints2D.FreezeRotation, player.GetComponent<Rigidbody2D>().constraints);
        Assert.True(player.GetComponent<BoxCollider2D>().enabled);
    }

    [Fact]
    public void SpeedUpAndSuperJumpLastTheirTime()
    {
        AI_Control ai = ItemRace(SpeedUp).GetComponent<AI_Control>();
        Engine.Click("Canvas/Controls/UseItem");
        // Speed-up raises moveSpeed from 300 to 400 for about 4 s; super jump raises jumpSpeed
        // from 400 to 500 for about 12 s.
        Assert.Equal((400, "Speedup"), (ai.moveSpeed, ai.GetComponent<Animator>().state));
        Assert.Contains("sound Vegeta VegetaSpeedup", Out);
        Engine.Run(4.05f);
        Assert.Equal((300, "Move"), (ai.moveSpeed, ai.GetComponent<Animator>().state));

        ai = ItemRace(SuperJump).GetComponent<AI_Control>();
        Engine.Click("Canvas/Controls/UseItem");
        Assert.Equal(500, ai.jumpSpeed);
        Assert.Contains("sound Vegeta SuperJump", Out);
        Engine.Run(12.05f);
        Assert.Equal(400, ai.jumpSpeed);
    }

    [Fact]
    public void ASpikeDownsTheFirstRacerToRunIntoItAndIsSpent()
    {
        Transform player = ItemRace(Spike);
        // Used after 1.5 s, the spike drops 1.5 units behind the player.
        Engine.Run(1.5f);
        Engine.Click("Canvas/Controls/UseItem");
        Transform spike = Find("Spike(Clone)").transform;
        Assert.Equal(player.position.x - 1.5f, spike.position.x, 1);
        Assert.Contains("sound Vegeta Spike", Out);
        // The spike is destroyed after hitting one racer, and exactly one racer is in GotHit; that
        // racer stays put for 2.9 s and runs again by 3.1 s.
        RunUntil(() => !spike, 3);
        Assert.False(spike);
        Animator hit = Object.FindObjectsOfType<Animator>().Single(a => a.state == "GotHit");
        float x = hit.transform.position.x;
        Engine.Run(2.9f);
        Assert.Equal(x, hit.transform.position.x);
        Engine.Run(0.2f);
        Assert.Equal("Move", hit.state);
    }

    [Fact]
    public void FallingInEndsThePlayersRaceWithGameOverAndRetry()
    {
        // Picollo, as the player, runs without jumping until he falls in and dies, frozen in
        // place.
        Transform player = Race(fighter: 1);
        RunUntil(() => player.GetComponent<AI_Control>().isDead, 5);
        Assert.Equal(RigidbodyConstraints2D.FreezeAll, player.GetComponent<Rigidbody2D>().constraints);
        Assert.Equal("Show", Anim("Canvas/PlayerIsDead/1"));
        Assert.Contains("sound Picollo PicolloLoseOthers", Out);
        // The controls hide at once; 1 s later the game over window shows the player's fighter,
        // the canvas is gone, Goku is muted and no ad has shown yet.
        Assert.False(Find("Canvas/Controls"));
        int ads = Count("ad interstitial shown");
        Engine.Run(1);
        Assert.Equal("GoUp_Show", Anim("Main Camera/GameOver"));
        Assert.True(Find("Main Camera/GameOver/Window/Char_Picollo"));
        Assert.False(Find("Canvas"));
        Assert.True(Get<AudioSource>("Goku").mute);
        Assert.Equal(ads, Count("ad interstitial shown"));
        // The interstitial comes between 1 s and 1.55 s after death, and by 2.05 s Goku's AI is
        // off and its body frozen.
        Engine.Run(0.55f);
        Assert.Equal(ads + 1, Count("ad interstitial shown"));
        Engine.Run(0.5f);
        Assert.False(Get<AI_Control>("Goku").enabled);
        Assert.Equal(RigidbodyConstraints2D.FreezeAll, Get<Rigidbody2D>("Goku").constraints);
        // Retry reloads Level1, which the log records a second time, with Picollo alive again.
        Engine.Click("Main Camera/GameOver/Window/Retry");
        RunUntil(() => Count("scene Level1") == 2, 1);
        Assert.Equal(2, Count("scene Level1"));
        Assert.False(Find("Picollo").GetComponent<AI_Control>().isDead);
    }

    [Fact]
    public void FinishingFirstStoresTheBallAndShowsTheLeaderboard()
    {
        Saved();
        // Rivals at speed 250 fall behind, so the player's Vegeta wins after the jump.
        Transform player = Race(rivalSpeed: 250);
        Image ball = Get<Image>("Canvas/Balls/Ball1");
        JumpAt(player, 12);
        RunUntil(() => Out.Contains("VegetaWin"));
        SPlayerPrefs.Init();
        Assert.Equal(1, SPlayerPrefs.GetInt("Level1_gotDB"));
        Assert.True(ball.enabled);
        Assert.Equal("GoUp_Hide", Anim("Main Camera/Finish"));
        // The rivals are ranked by where they died, farthest first, to predict the leaderboard
        // order.
        string[] byDistance = new[] { "Goku", "Picollo", "MrSatan" }.OrderByDescending(r => Get<AI_Control>(r).deadAtXpos).ToArray();
        // Escape after finishing does not pause: the time scale stays at 1.
        Engine.Press(KeyCode.Escape);
        Assert.Equal(1, Time.timeScale);
        // The leaderboard shows between 1.9 s and 2.05 s later, with Vegeta first and the rest
        // ordered by distance.
        Engine.Run(1.9f);
        Assert.Equal("GoUp_Hide", Anim("Main Camera/Finish"));
        Engine.Run(0.15f);
        Assert.Equal("GoUp_Show", Anim("Main Camera/LeaderBoard"));
        string[] board = Enumerable.Range(1, 4).Select(i => Get<SpriteRenderer>("Main Camera/LeaderBoard/Window/" + i).sprite.name).ToArray();
        Assert.Equal(new[] { "Vegeta" }.Concat(byDistance).Select(r => "Char_" + r), board);
        // The places earn 10, 5, 3 and 0 points, stored under Level1_ followed by the fighter's
        // name.
        Assert.Equal(new[] { 10, 5, 3, 0 }, new[] { "Vegeta" }.Concat(byDistance).Select(r => GameManager.scores["Level1_" + r]));
        // Clicking the camera returns to Main, where Level2 is now open.
        Engine.Click("Main Camera");
        RunUntil(() => Scene == "Main", 1);
        Engine.Frame();
        Assert.True(Get<BoxCollider2D>("SelectLevel/Window/Level2").enabled);
    }

    /// <summary>
    /// Returns the name sprite and the score text of one place in the tournament result window.
    /// </summary>
    static string[] ResultSlot(int place) =>
        new[] { Get<SpriteRenderer>($"Main Camera/Result/Window/{place}/txt").sprite.name, Get<TextMesh>($"Main Camera/Result/Window/{place}/Score").text };

    /// <summary>
    /// Sums a fighter's points over all stages, e.g. Level1_Goku 5 plus Level2_Goku 3 gives 8.
    /// </summary>
    static int Total(string fighter) => GameManager.scores.Where(s => s.Key.EndsWith("_" + fighter)).Sum(s => s.Value);

    [Fact]
    public void TournamentShowsSortedTotalsAndGoesOnToTheNextStage()
    {
        Transform player = Race(tournament: true, rivalSpeed: 250);
        JumpAt(player, 12);
        RunUntil(() => Anim("Main Camera/LeaderBoard") == "GoUp_Show");
        // The first click on the camera swaps the leaderboard for the result window, with Vegeta
        // leading on 10; the second click shows an interstitial and loads Level2.
        Engine.Click("Main Camera");
        Assert.Equal(("GoUp_Hide", "GoUp_Show"), (Anim("Main Camera/LeaderBoard"), Anim("Main Camera/Result")));
        Assert.Equal(new[] { "Name_Vegeta", "10" }, ResultSlot(1));
        int ads = Count("ad interstitial shown");
        Engine.Click("Main Camera");
        Assert.Equal(ads + 1, Count("ad interstitial shown"));
        RunUntil(() => Scene == "Level2", 1);
        Assert.Equal("Level2", Scene);

        player = GameObject.FindGameObjectWithTag("Player").transform;
        // 4.3 s gets the new race past its countdown before the jump.
        Engine.Run(4.3f);
        JumpAt(player, 12);
        RunUntil(() => Anim("Main Camera/LeaderBoard") == "GoUp_Show");
        Engine.Click("Main Camera");
        // The totals must be in descending order and match the summed scores; Substring(5) cuts
        // the Name_ prefix, so Name_Vegeta gives Vegeta.
        int[] totals = Enumerable.Range(1, 4).Select(i => int.Parse(ResultSlot(i)[1])).ToArray();
        Assert.Equal(totals.OrderByDescending(t => t), totals);
        Assert.All(Enumerable.Range(1, 4), i => Assert.Equal(Total(ResultSlot(i)[0].Substring(5)) + "", ResultSlot(i)[1]));
    }

    [Fact]
    public void PauseStopsTheRaceUntilResumeAndCanLeaveForTheMenu()
    {
        Transform player = Race();
        // A custom scale of 0.8 checks that resuming restores that value rather than 1.
        Get<GameManager>("GameManager").timeScale = 0.8f;
        int ads = Count("ad interstitial shown");
        // Escape pauses: time stops, the pause panel shows with an interstitial, and the player
        // does not move for a second.
        Engine.Press(KeyCode.Escape);
        Assert.Equal(0, Time.timeScale);
        Assert.True(Find("Canvas/Pause"));
        Assert.Equal(ads + 1, Count("ad interstitial shown"));
        float x = player.position.x;
        Engine.Run(1);
        Assert.Equal(x, player.position.x);
        Engine.Click("Canvas/Pause/Resume");
        Assert.Equal(0.8f, Time.timeScale);
        Assert.False(Find("Canvas/Pause"));
        Engine.Press(KeyCode.Escape);
        // Leaving for the menu from the pause panel puts the time scale back to 1.
        Engine.Click("Canvas/Pause/GoToMain");
        RunUntil(() => Scene == "Main", 1);
        Engine.Frame();
        Assert.Equal("Main", Scene);
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void Level6FadesThePlayerOutAndInAgain()
    {
        Menu();
        // With Vegeta, index 3, as the player, Level6 fades his sprite: alpha 0.5 at 1.5 s, 0 at 3
        // s, 1 at 6 s and 0 again at 9 s, while Goku stays opaque.
        GameManager.selectedChar = 3;
        Engine.Load("Level6");
        SpriteRenderer player = Get<SpriteRenderer>("Vegeta");
        Engine.Run(1.5f);
        Assert.Equal(0.5f, player.color.a, 1);
        Engine.Run(1.5f);
        Assert.Equal(0, player.color.a, 1);
        Engine.Run(3);
        Assert.Equal(1, player.color.a, 1);
        Engine.Run(3);
        Assert.Equal(0, player.color.a, 1);
        Assert.Equal(1, Get<SpriteRenderer>("Goku").color.a);
    }

    [Fact]
    public void OneAdServiceShowsInterstitialsOnResumeAndBanners()
    {
        Menu();
        AdmobAds ads = AdmobAds.instance;
        // A second menu visit keeps the one ad service object, with no duplicate.
        Menu();
        Assert.Same(ads, AdmobAds.instance);
        Assert.Single(Object.FindObjectsOfType<AdmobAds>());
        int shown = Count("ad interstitial shown");
        // Pausing the app shows no interstitial; resuming shows one and the explicit call another,
        // two in all.
        Engine.ApplicationPause(true);
        Assert.Equal(shown, Count("ad interstitial shown"));
        Engine.ApplicationPause(false);
        ads.ShowInterstitial();
        Assert.Equal(shown + 2, Count("ad interstitial shown"));
        ads.RequestAndShowBanner();
        Assert.Contains("ad banner shown", Out);
        ads.DestroyBanner();
        Assert.Contains("ad banner destroyed", Out);
    }

    [Fact]
    public void SavedWinsAreReadBackFromTheFileByTheRace()
    {
        // A saved win on Level3 lights Ball3 in Level4, and loading Level4 stores its own key as
        // 0.
        Saved(("Level3_gotDB", 1));
        SPlayerPrefs.Init();
        Assert.Equal(1, SPlayerPrefs.GetInt("Level3_gotDB"));
        Menu();
        Engine.Load("Level4");
        Assert.True(Get<Image>("Canvas/Balls/Ball3").enabled);
        SPlayerPrefs.Init();
        Assert.Equal((true, 0), (SPlayerPrefs.HasKey("Level4_gotDB"), SPlayerPrefs.GetInt("Level4_gotDB")));
    }
}
