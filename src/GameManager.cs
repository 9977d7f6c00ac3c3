/*
 * Runs one race scene from setup to results. Awake reads the level from the scene name, stores
 * per-level collected flags through SPlayerPrefs, resets this level's entries in the static scores
 * table, and tags the chosen racer as Player and the rest as Opponent. Start gives racers and tile
 * rows small depth offsets, then plays the countdown that clears gamePaused. Rank records each
 * finisher; ranking the Player starts RaceOver, which places the remaining racers by x position,
 * totals tournament points, shows the leaderboard and freezes everyone. Update then steps through
 * the result screens on each click.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Layer index of the racers, used to turn off collisions between them.
    /// </summary>
    private int playersLayer;

    public float smoothCameraSens;
    public float camFollowOffset;
    public float levelBG_Sens;
    public float timeScale;

    private int pos;

    /// <summary>
    /// Indexed by selectedChar in Awake to pick the power bar background.
    /// </summary>
    [Tooltip("Order: Goku, Picollo, MrSatan, Vegeta")]
    public Sprite[] powerBGs;
    public Sprite[] positionImgs;
    [Tooltip("Order: Goku, Picollo, MrSatan, Vegeta")]
    public Sprite[] characters;
    [Tooltip("Order: Goku, Picollo, MrSatan, Vegeta")]
    public Sprite[] playersNames;
    [Tooltip("Order: Cloud, Protector, SpeedUp, Spike, SuperJump")]
    public Sprite[] itemsIcons;

    public Transform spike;

    [System.Serializable]
    public struct Sound
    {
        public AudioClip gotHit;
        public AudioClip[] lose;
        public AudioClip[] lose_others;
        public AudioClip[] preShoot;
        public AudioClip shoot;
        public AudioClip win;
        public AudioClip speedup;
    }
    public Sound[] sounds;

    public AudioClip sndCloud;
    public AudioClip sndProtector;
    public AudioClip sndSuperJump;
    public AudioClip sndSpike;
    public AudioClip sndItemHit;

    public AudioClip sndCounter321;
    public AudioClip sndCounterGo;

    /// <summary>
    /// Static, so it is set before the race scene loads; 0 to 3 in the same order as pNames, and
    /// any other value leaves the racer tags unchanged.
    /// </summary>
    public static int selectedChar;

    /// <summary>
    /// Static, keyed "LevelN_Name", so points from earlier levels stay across scene loads and a
    /// tournament can add up Level1 to Level6.
    /// </summary>
    public static Dictionary<string, int> scores;

    public static bool isTournament;

    /// <summary>
    /// Racer name to finishing position, 1-based.
    /// </summary>
    private Dictionary<string, int> ranking = new Dictionary<string, int>();

    private string currentLevel;
    /// <summary>
    /// 0 while racing, 1 once the leaderboard is shown, 2 once the tournament result is shown;
    /// Update reads it to choose what a click does.
    /// </summary>
    private int gameFinished = 0;

    [HideInInspector]
    public bool gamePaused = true;

    [HideInInspector]
    public Dictionary<string, int> playersIndexes = new Dictionary<string, int>();

    private string[] pNames;

    /// <summary>
    /// Points by position minus one: 1st gets 10, 2nd 5, 3rd 3, 4th 0.
    /// </summary>
    private int[] score = new int[] { 10, 5, 3, 0 };

    /// <summary>
    /// Set once by RaceOver; after that Rank and Pause do nothing.
    /// </summary>
    private bool isRaceOver;

    private void Awake()
    {
        currentLevel = SceneManager.GetActiveScene().name;

        Time.timeScale = timeScale;

        SPlayerPrefs.Init();

        // Creates the flag as 0 so the later GetInt check in Rank reads a defined value.
        if (!SPlayerPrefs.HasKey(currentLevel + "_gotDB"))
            SPlayerPrefs.SetInt(currentLevel + "_gotDB", 0);

        // Lights the HUD ball for every level from 1 to 7 whose flag is 1.
        for (int i = 1; i <= 7; i++)
            if (SPlayerPrefs.HasKey("Level" + i + "_gotDB") && SPlayerPrefs.GetInt("Level" + i + "_gotDB") == 1)
                GameObject.Find("Canvas/Balls/Ball" + i).GetComponent<Image>().enabled = true;

        // Starting Level1 starts a new tournament, so the whole table is dropped; later levels
        // keep earlier levels' entries.
        if (scores == null || currentLevel == "Level1")
            scores = new Dictionary<string, int>();

        pNames = new string[]
        {
            "Goku",
            "Picollo",
            "MrSatan",
            "Vegeta"
        };

        // Zeroes this level's entries so a retry does not keep the previous attempt's points.
        foreach (string name in pNames)
        {
            if (!scores.ContainsKey(currentLevel + "_" + name))
                scores.Add(currentLevel + "_" + name, 0);
            else
                scores[currentLevel + "_" + name] = 0;
        }

        playersIndexes.Add("Goku", 0);
        playersIndexes.Add("Picollo", 1);
        playersIndexes.Add("MrSatan", 2);
        playersIndexes.Add("Vegeta", 3);

        playersLayer = LayerMask.NameToLayer("Players");

        // Racers pass through each other instead of colliding.
        Physics2D.IgnoreLayerCollision(playersLayer, playersLayer, true);

        GameObject.Find("Canvas/Power/BG").GetComponent<Image>().sprite = powerBGs[selectedChar];

        GameObject.Find("Canvas").transform.Find("Pause/Resume").GetComponent<Button>().onClick.AddListener(() => { Pause(false); });
        GameObject.Find("Canvas").transform.Find("Pause/GoToMain").GetComponent<Button>().onClick.AddListener(GoToMain);

        // The chosen racer swaps start positions with Vegeta, so it always starts where Vegeta was
        // placed; case 3 needs no swap. For example, selectedChar 1 puts Picollo on Vegeta's spot
        // and Vegeta on Picollo's.
        switch (selectedChar)
        {
            case 0:
                GameObject.Find("Goku").tag = "Player";
                GameObject.Find("Picollo").tag = GameObject.Find("Vegeta").tag = GameObject.Find("MrSatan").tag = "Opponent";
                Vector3 tmpPos = GameObject.Find("Goku").transform.position;
                GameObject.Find("Goku").transform.position = GameObject.Find("Vegeta").transform.position;
                GameObject.Find("Vegeta").transform.position = tmpPos;
                break;
            case 1:
                GameObject.Find("Picollo").tag = "Player";
                GameObject.Find("Goku").tag = GameObject.Find("Vegeta").tag = GameObject.Find("MrSatan").tag = "Opponent";
                tmpPos = GameObject.Find("Picollo").transform.position;
                GameObject.Find("Picollo").transform.position = GameObject.Find("Vegeta").transform.position;
                GameObject.Find("Vegeta").transform.position = tmpPos;
                break;
            case 2:
                GameObject.Find("MrSatan").tag = "Player";
                GameObject.Find("Picollo").tag = GameObject.Find("Vegeta").tag = GameObject.Find("Goku").tag = "Opponent";
                tmpPos = GameObject.Find("MrSatan").transform.position;
                GameObject.Find("MrSatan").transform.position = GameObject.Find("Vegeta").transform.position;
                GameObject.Find("Vegeta").transform.position = tmpPos;
                break;
            case 3:
                GameObject.Find("Vegeta").tag = "Player";
                GameObject.Find("Picollo").tag = GameObject.Find("Goku").tag = GameObject.Find("MrSatan").tag = "Opponent";
                break;
        }
    }

    IEnumerator Start()
    {
        // j is pre-incremented from 1, so opponents move back in z by 0.02, 0.03, 0.04, giving
        // each a distinct depth.
        int j = 1;
        foreach (var player in GameObject.FindGameObjectsWithTag("Opponent"))
        {
            Transform t = player.transform;
            t.position -= Vector3.forward * 0.01f * ++j;
        }

        Transform level = GameObject.Find("Level").transform;

        // Starting at -1, the first Tiles child drops by 0.01, the next by 0.011, then 0.012, so
        // no two tile rows sit at the same height.
        j = -1;
        for (int i = 0; i < level.childCount; i++)
        {
            if (level.GetChild(i).name.StartsWith("Tiles"))
            {
                Transform t = level.GetChild(i);
                t.position -= Vector3.up * (0.01f + (++j / 1000f));
            }
        }

        yield return new WaitForSeconds(1);

        yield return Counter();
    }

    IEnumerator Counter()
    {
        Transform counter = GameObject.Find("Canvas/Counter").transform;
        AudioSource audio = GameObject.FindGameObjectWithTag("Player").GetComponent<AudioSource>();

        // The first three counter children play the 3-2-1 clip and any later ones the Go clip;
        // each shows for 0.8 seconds of scaled time.
        for (int i = 0; i < counter.childCount; i++)
        {
            counter.GetChild(i).gameObject.SetActive(true);

            audio.PlayOneShot(i < 3 ? sndCounter321 : sndCounterGo);

            yield return new WaitForSeconds(0.8f);

            counter.GetChild(i).gameObject.SetActive(false);
        }
        gamePaused = false;
    }

    /// <summary>
    /// Ignores a racer already ranked, a fifth entry, or any call after the race ended. Position is
    /// 1-based and picks from score; a dead racer gets 0. Opponents are only recorded, while the
    /// Player also ends the race.
    /// </summary>
    public void Rank(Transform p, int position, bool isDead)
    {
        if (ranking.ContainsKey(p.name) || ranking.Count == 4 || isRaceOver) return;

        ranking.Add(p.name, position);

        scores[currentLevel + "_" + p.name] = isDead ? 0 : score[position - 1];

        if (p.tag == "Player")
        {
            // A first, living, first-time win sets this level's flag and lights the ball numbered
            // by the scene name's last character, e.g. Level3 lights Ball3.
            if (position == 1 && !isDead && SPlayerPrefs.GetInt(currentLevel + "_gotDB") == 0)
            {
                SPlayerPrefs.SetInt(currentLevel + "_gotDB", 1);
                GameObject.Find("Canvas/Balls/Ball" + currentLevel.Substring(currentLevel.Length - 1)).GetComponent<Image>().enabled = true;
            }

            StartCoroutine(RaceOver(p, isDead));
        }
    }

    IEnumerator RaceOver(Transform player, bool playerIsDead)
    {
        // Guards against a second start of the same sequence.
        if (isRaceOver) yield break;

        isRaceOver = true;

        if (!playerIsDead)
        {
            GameObject.Find("Main Camera/Finish").GetComponent<Animator>().Play("GoUp_Hide");
        }
        else
        {
            // The death path shows the game-over window for this character, hides the HUD, waits
            // for the player's audio to end, shows an interstitial and skips the leaderboard.
            GameObject.Find("Main Camera/GameOver/Window/").transform.Find("Char_" + player.name).gameObject.SetActive(true);
            GameObject.Find("Main Camera/GameOver").GetComponent<Animator>().Play("GoUp_Show");
            GameObject.Find("Canvas").SetActive(false);

            AudioSource audio = player.GetComponent<AudioSource>();

            while (audio.isPlaying)
                yield return new WaitForEndOfFrame();

            AdmobAds.instance.ShowInterstitial();

            yield break;
        }

        GameObject.Find("Canvas").SetActive(false);

        // Racers still alive get their current x as deadAtXpos, so every AI_Control has a value to
        // compare below.
        foreach (var p in FindObjectsOfType<AI_Control>())
        {
            if (!p.isDead)
                p.deadAtXpos = p.transform.position.x;
        }

        // An unranked racer's position is one plus the number of other racers with a larger
        // deadAtXpos. Example: two racers ahead gives pos 2, position 3 and score[2] = 3 points; a
        // dead racer still scores 0.
        if (ranking.Count < 4)
            foreach (var p in FindObjectsOfType<AI_Control>())
            {
                if (!ranking.ContainsKey(p.transform.name))
                {
                    int pos = 0;
                    foreach (var p2 in FindObjectsOfType<AI_Control>())
                    {
                        if (p2 != p && p2.deadAtXpos > p.deadAtXpos)
                            pos++;
                    }

                    ranking.Add(p.transform.name, pos + 1);

                    scores[currentLevel + "_" + p.transform.name] = p.isDead ? 0 : score[pos];
                }
            }

        yield return new WaitForSeconds(2);

        Transform result = GameObject.Find("Main Camera/Result/Window").transform;
        Transform leaderboard = GameObject.Find("Main Camera/LeaderBoard/Window").transform;

        Dictionary<string, int> scoresSum = new Dictionary<string, int>();

        // Adds each racer's points from Level1 to Level6, skipping levels with no entry.
        if (isTournament)
        {
            for (int i = 0; i < pNames.Length; i++)
            {
                for (int j = 1; j <= 6; j++)
                {
                    if (scores.ContainsKey("Level" + j + "_" + pNames[i]))
                    {
                        if (scoresSum.ContainsKey(pNames[i]))
                            scoresSum[pNames[i]] += scores["Level" + j + "_" + pNames[i]];
                        else
                            scoresSum.Add(pNames[i], scores["Level" + j + "_" + pNames[i]]);
                    }
                }
            }

            // Repeatedly takes the largest remaining total and re-adds it to scoresSum, so entries
            // are added highest first; with >= a tie goes to the entry met later. The first entry
            // enumerated below is taken as the leader.
            Dictionary<string, int> sortedSum = new Dictionary<string, int>(scoresSum);

            scoresSum.Clear();

            while (sortedSum.Count > 0)
            {
                string selectedIndex = string.Empty;
                int selectedScore = 0;

                foreach (var s in sortedSum)
                {
                    if (s.Value >= selectedScore)
                    {
                        selectedScore = s.Value;
                        selectedIndex = s.Key;
                    }
                }

                scoresSum.Add(selectedIndex, selectedScore);
                sortedSum.Remove(selectedIndex);
            }

            string win = string.Empty;

            foreach (var s in scoresSum)
            {
                win = s.Key;
                break;
            }

            // Winning the tournament at Level6 as the player sets the Level7 flag.
            if (player.name == win && currentLevel == "Level6")
                SPlayerPrefs.SetInt("Level7_gotDB", 1);
        }

        foreach (var p in ranking)
        {
            // Each leaderboard child is named by its position number and gets that racer's
            // portrait.
            leaderboard.Find(p.Value + "").GetComponent<SpriteRenderer>().sprite = characters[playersIndexes[p.Key]];
        }

        if (isTournament)
        {
            int j = 0;
            foreach (var p in scoresSum)
            {
                // Result rows are named 1, 2, 3 and so on, filled in the order scoresSum is
                // enumerated.
                result.Find(++j + "/txt").GetComponent<SpriteRenderer>().sprite = playersNames[playersIndexes[p.Key]];
                result.Find(j + "/Score").GetComponent<TextMesh>().text = p.Value + "";
            }
        }

        GameObject.Find("Main Camera/Finish").GetComponent<Animator>().Play("GoUp_Show");
        leaderboard.parent.GetComponent<Animator>().Play("GoUp_Show");

        // From here a click in Update moves on from the leaderboard.
        gameFinished = 1;

        // Every racer stops moving, loses its collider and its AI_Control; only the Player keeps
        // sound.
        foreach (var p in FindObjectsOfType<AI_Control>())
        {
			p.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezeAll;
			p.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
			p.GetComponent<BoxCollider2D>().enabled = false;

            if (p.transform.tag != "Player")
                p.GetComponent<AudioSource>().mute = true;

            p.enabled = false;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape pauses when time runs and resumes when it is stopped.
            Pause(Time.timeScale != 0);
        }

        if (Input.GetKeyDown(KeyCode.Mouse0))
        {
            // From the leaderboard a tournament goes to the result screen; a single race returns
            // to the main menu.
            if (gameFinished == 1)
            {
                if (isTournament)
                {
                    GameObject.Find("Main Camera/LeaderBoard").GetComponent<Animator>().Play("GoUp_Hide");
                    GameObject.Find("Main Camera/Result").GetComponent<Animator>().Play("GoUp_Show");
                    gameFinished = 2;
                }
                else
                {
                    Scenes.instance.LoadScene("Main");
                }
            }
            else if (gameFinished == 2)
            {
                AdmobAds.instance.ShowInterstitial();
                // Next level comes from the scene name's last digit, e.g. Level3 loads Level4;
                // after Level6 the tournament returns to Main.
                int lvl = int.Parse(currentLevel.Substring(currentLevel.Length - 1));
                Scenes.instance.LoadScene(lvl != 6 ? "Level" + (lvl + 1) : "Main");
            }
        }
    }

    /// <summary>
    /// Pausing stops time, shows the pause panel and an interstitial; resuming restores the
    /// inspector timeScale, not 1. Ignored once the race is over.
    /// </summary>
    public void Pause(bool pause)
    {
        if (isRaceOver)
            return;

        if (pause)
        {
            Time.timeScale = 0f;
            GameObject.Find("Canvas").transform.Find("Pause").gameObject.SetActive(true);

            AdmobAds.instance.ShowInterstitial();
        }
        else
        {
            Time.timeScale = timeScale;
            GameObject.Find("Canvas").transform.Find("Pause").gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Hooked to the pause panel's GoToMain button in Awake.
    /// </summary>
    public void GoToMain()
    {
        Scenes.instance.LoadScene("Main");
    }
}
