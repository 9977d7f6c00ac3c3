/*
 * Each test drives a race through the shared Play helpers, then checks the outcome through
 * physics, animator states, the console log, GameManager.scores and saved prefs.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The rules the races rest on.
public class Rules : Play
{
    [Fact]
    public void AJumpIsRefusedInTheAir()
    {
        Transform player = Race();
        Rigidbody2D body = player.GetComponent<Rigidbody2D>();
        Engine.Press(KeyCode.UpArrow);
        Engine.Run(0.3f);
        float rising = body.velocity.y;
        // A press while rising must not relaunch, so gravity keeps the vertical speed below the
        // sample taken 0.3 s after takeoff.
        Engine.Press(KeyCode.UpArrow);
        Assert.True(body.velocity.y < rising);
    }

    [Fact]
    public void AShotIsRefusedUntilTheBarIsFull()
    {
        Transform player = Race();
        Engine.Press(KeyCode.RightShift);
        // If the press had been accepted, the fighter would be charging by now and PreShoot would
        // be logged.
        Engine.Run(0.7f);
        Assert.NotEqual("PowerCharging", player.GetComponent<Animator>().state);
        Assert.DoesNotContain("PreShoot", Out);
    }

    [Fact]
    public void DeadRivalsAreParkedAtZeroScoreNothingAndArePlacedByWhereTheyFell()
    {
        Transform player = Race(rivalSpeed: 250);
        AI_Control goku = Get<AI_Control>("Goku"), picollo = Get<AI_Control>("Picollo");
        // Rivals that cannot jump are left to die, and Picollo's slower pace gives the two
        // different deadAtXpos values.
        goku.jumpSpeed = picollo.jumpSpeed = 0;
        picollo.moveSpeed = 200;
        JumpAt(player, 12);
        RunUntil(() => goku.isDead && picollo.isDead, 5);
        Assert.Equal("Show", Anim("Canvas/PlayerIsDead/0"));
        Engine.Run(1);
        Assert.Equal((0f, 0f), (goku.transform.position.x, picollo.transform.position.x));
        RunUntil(() => Anim("Main Camera/LeaderBoard") == "GoUp_Show");
        // The rival with the larger deadAtXpos ranks third and the other ranks fourth.
        string[] last = new[] { goku, picollo }.OrderByDescending(r => r.deadAtXpos).Select(r => "Char_" + r.name).ToArray();
        Assert.Equal(last, new[] { 3, 4 }.Select(i => Get<SpriteRenderer>("Main Camera/LeaderBoard/Window/" + i).sprite.name));
        // The two finishers score 10 and 5, and both dead rivals get 0.
        Assert.Equal(new[] { 10, 5, 0, 0 }, new[] { "Vegeta", "MrSatan", "Goku", "Picollo" }.Select(r => GameManager.scores["Level1_" + r]));
    }

    [Fact]
    public void TournamentTotalsCountAStageOnceAndLeadingAfterLevel6StoresLevel7()
    {
        Saved();
        GameManager.scores = new Dictionary<string, int> { ["Level5_Goku"] = 22, ["Level5_Vegeta"] = 20, ["Level6_Vegeta"] = 10 };
        Transform player = Race("Level6", tournament: true, rivalSpeed: 250);
        JumpAt(player, 12);
        RunUntil(() => Anim("Main Camera/LeaderBoard") == "GoUp_Show");
        Engine.Click("Main Camera");
        // 30 is the preset Level5 20 plus 10 for Level6 counted once; adding the preset Level6 10
        // as well would give 40.
        Assert.Equal("30", Get<TextMesh>("Main Camera/Result/Window/1/Score").text);
        // Reloading from the file checks that the flag was written out, not only held in memory.
        SPlayerPrefs.Init();
        Assert.Equal(1, SPlayerPrefs.GetInt("Level7_gotDB"));
        Engine.Click("Main Camera");
        RunUntil(() => Scene == "Main", 1);
        Assert.Equal("Main", Scene);

        // Loading a stage after the tournament ends drops the earlier stages' scores.
        Engine.Load("Level1");
        Assert.DoesNotContain("Level5_Goku", GameManager.scores.Keys);
    }
}
