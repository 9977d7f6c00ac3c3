/*
 * One script shared by many main-menu objects, each acting by its own name. On the Race object,
 * Start shows a first-run note, shows an interstitial on every menu visit but the first, and
 * unlocks levels from the saved collected flags. OnMouseDown flashes the pressed sprite, then runs
 * the action for that name: opening panels, picking a character into GameManager's static fields,
 * or loading a scene once the current voice clip ends. Character and level buttons lead to scene
 * loads through Scenes.instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MainButtons : MonoBehaviour
{
    public Sprite[] goku;
    public Sprite[] picollo;
    public Sprite[] mrSatan;
    public Sprite[] vegeta;

    public AudioClip[] startGoku;
    public AudioClip[] startPicollo;
    public AudioClip[] startMrSatan;
    public AudioClip[] startVegeta;

    public AudioClip click;

    AudioSource audio;

    /// <summary>
    /// Names of the character buttons; these are excluded from the press flash.
    /// </summary>
    List<string> characters = new List<string>() { "Goku", "Picollo", "MrSatan", "Vegeta" };

    /// <summary>
    /// Static, so it stays false after the first menu load and later visits get an interstitial.
    /// </summary>
    static bool isFirstLaunch = true;

    void Start()
    {
        SPlayerPrefs.Init();

        // Only the Race object runs setup, so it happens once per menu load.
        if (name == "Race")
        {
            if (!SPlayerPrefs.HasKey("FirstLaunchEver"))
            {
                SPlayerPrefs.SetBool("FirstLaunchEver", true);
                GameObject.Find("Note").GetComponent<Animator>().Play("GoUp_Show");
            }

            if (isFirstLaunch)
                isFirstLaunch = false;
            else
                AdmobAds.instance.ShowInterstitial();

            Time.timeScale = 1;

            Transform window = GameObject.Find("SelectLevel/Window").transform;
            // Level i is unlocked when level i-1's flag is 1, and that earlier level's ball turns
            // opaque; Level1 is never locked. Level6's own ball is checked only when i is 6.
            // Example: Level2 collected unlocks Level3 and shows the Level2 ball.
            for (int i = 2; i <= 6; i++)
            {
                bool b = SPlayerPrefs.HasKey("Level" + (i - 1) + "_gotDB") && SPlayerPrefs.GetInt("Level" + (i - 1) + "_gotDB") == 1;

                window.Find("Level" + i).GetComponent<BoxCollider2D>().enabled = b;
                window.Find("Level" + i + "/Locked").gameObject.SetActive(!b);

                if (SPlayerPrefs.HasKey("Level" + (i - 1) + "_gotDB") && SPlayerPrefs.GetInt("Level" + (i - 1) + "_gotDB") == 1)
                {
                    Color c = window.Find("Level" + (i - 1) + "/Ball").GetComponent<SpriteRenderer>().color;
                    window.Find("Level" + (i - 1) + "/Ball").GetComponent<SpriteRenderer>().color = new Color(c.r, c.g, c.b, 1f);
                }

                if (i == 6 && SPlayerPrefs.HasKey("Level" + i + "_gotDB") && SPlayerPrefs.GetInt("Level" + i + "_gotDB") == 1)
                {
                    Color c = window.Find("Level" + i + "/Ball").GetComponent<SpriteRenderer>().color;
                    window.Find("Level" + i + "/Ball").GetComponent<SpriteRenderer>().color = new Color(c.r, c.g, c.b, 1f);
                }
            }
        }

        // The main camera's source plays clicks and voice lines, and the scene-load waits below
        // poll it.
        audio = Camera.main.GetComponent<AudioSource>();
    }

    IEnumerator OnMouseDown()
    {
        // Any pressed sprite flashes gray for 0.1 seconds except character buttons and anything
        // under Note; level buttons flash silently.
        if (GetComponent<SpriteRenderer>() && !characters.Contains(name) && transform.root.name != "Note")
        {
            if (!name.StartsWith("Level"))
                PlayAudio(click);

            GetComponent<SpriteRenderer>().color = Color.gray;
            yield return new WaitForSeconds(.1f);
            GetComponent<SpriteRenderer>().color = Color.white;
        }

        switch (name)
        {
            case "Tournament":
                GameManager.isTournament = true;
                GameObject.Find("CharacterSelection").GetComponent<Animator>().Play("GoUp_Show");
                break;
            case "Race":
                GameManager.isTournament = false;
                GameObject.Find("CharacterSelection").GetComponent<Animator>().Play("GoUp_Show");
                break;
            case "ShowTutorial":
                GameObject.Find("Tutorial").GetComponent<Animator>().Play("GoUp_Show");
                break;
            case "Back":
                // Leaving character selection ends tournament mode; leaving level selection brings
                // character selection back. Either way the button's root panel hides.
                if (transform.root.name == "CharacterSelection" && GameManager.isTournament)
                    GameManager.isTournament = false;
                else if (transform.root.name == "SelectLevel")
                {
                    GameObject.Find("CharacterSelection").GetComponent<Animator>().Play("GoUp_Show");
                    GameObject.Find("SelectLevel").GetComponent<Animator>().Play("GoUp_Hide");
                }
                transform.root.GetComponent<Animator>().Play("GoUp_Hide");
                break;
            case "Goku":
                // Sprite 0 marks the chosen character and sprite 1 the others; the index stored
                // matches GameManager's pNames order.
                GetComponent<SpriteRenderer>().sprite = goku[0];
                GameObject.Find("Picollo").GetComponent<SpriteRenderer>().sprite = picollo[1];
                GameObject.Find("MrSatan").GetComponent<SpriteRenderer>().sprite = mrSatan[1];
                GameObject.Find("Vegeta").GetComponent<SpriteRenderer>().sprite = vegeta[1];
                GameManager.selectedChar = 0;
                PlayAudio(startGoku[Random.Range(0, startGoku.Length)]);
                break;
            case "Picollo":
                GetComponent<SpriteRenderer>().sprite = picollo[0];
                GameObject.Find("Goku").GetComponent<SpriteRenderer>().sprite = goku[1];
                GameObject.Find("MrSatan").GetComponent<SpriteRenderer>().sprite = mrSatan[1];
                GameObject.Find("Vegeta").GetComponent<SpriteRenderer>().sprite = vegeta[1];
                GameManager.selectedChar = 1;
                PlayAudio(startPicollo[Random.Range(0, startPicollo.Length)]);
                break;
            case "MrSatan":
                GetComponent<SpriteRenderer>().sprite = mrSatan[0];
                GameObject.Find("Goku").GetComponent<SpriteRenderer>().sprite = goku[1];
                GameObject.Find("Picollo").GetComponent<SpriteRenderer>().sprite = picollo[1];
                GameObject.Find("Vegeta").GetComponent<SpriteRenderer>().sprite = vegeta[1];
                GameManager.selectedChar = 2;
                PlayAudio(startMrSatan[Random.Range(0, startMrSatan.Length)]);
                break;
            case "Vegeta":
                GetComponent<SpriteRenderer>().sprite = vegeta[0];
                GameObject.Find("Goku").GetComponent<SpriteRenderer>().sprite = goku[1];
                GameObject.Find("Picollo").GetComponent<SpriteRenderer>().sprite = picollo[1];
                GameObject.Find("MrSatan").GetComponent<SpriteRenderer>().sprite = mrSatan[1];
                GameManager.selectedChar = 3;
                PlayAudio(startVegeta[Random.Range(0, startVegeta.Length)]);
                break;
            case "Retry":
                // Waits for the Player's sound to end before reloading the current scene. This
                // local named audio is why the code below writes this.audio.
                AudioSource audio = GameObject.FindGameObjectWithTag("Player").GetComponent<AudioSource>();

                while (audio.isPlaying)
                    yield return new WaitForEndOfFrame();

                Scenes.instance.LoadScene(SceneManager.GetActiveScene().name);
                break;
            case "Main":
                audio = GameObject.FindGameObjectWithTag("Player").GetComponent<AudioSource>();

                while (audio.isPlaying)
                    yield return new WaitForEndOfFrame();

                Scenes.instance.LoadScene("Main");
                break;
        }

        // In a tournament the chosen character's voice line finishes before Level1 loads; a single
        // race moves on to level selection instead.
        if (characters.Contains(name))
        {
            if (GameManager.isTournament)
            {
                while (this.audio.isPlaying)
                    yield return new WaitForEndOfFrame();

                Scenes.instance.LoadScene("Level1");
            }
            else
            {
                GameObject.Find("CharacterSelection").GetComponent<Animator>().Play("GoUp_Hide");
                GameObject.Find("SelectLevel").GetComponent<Animator>().Play("GoUp_Show");
            }
        }

        // Level buttons are named after the scene they load.
        if (name.StartsWith("Level"))
        {
            while (this.audio.isPlaying)
                yield return new WaitForEndOfFrame();

            Scenes.instance.LoadScene(name);
        }
    }

    void PlayAudio(AudioClip clip)
    {
        // A missing clip is skipped; otherwise the clip is replaced and restarted, so a new line
        // cuts off the previous one.
        if (!clip) return;

        audio.clip = clip;
        audio.Play();
    }
}
