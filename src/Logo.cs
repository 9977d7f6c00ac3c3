/*
 * Runs a logo intro. The object sweeps back and forth along x, narrowing its turning borders after
 * each full loop. Once loopCount loops are done, crossing the central band slows global time and
 * camera audio pitch and starts fading in the logo sprite and text. The final effects fire once
 * during the fade, and four seconds after the fade ends the intro restores normal time and loads
 * goToScene. Time.timeScale, fixedDeltaTime and the camera's AudioSource pitch are global state
 * shared with whatever runs next.
 */
using UnityEngine;

public class Logo : MonoBehaviour {
    public string goToScene;
    public Transform lightningBall;

    /// <summary>
    /// These one-shot flags limit the light ball and whoosh to once per pass; each turn re-arms
    /// them.
    /// </summary>
    bool moveRight = true;
    bool move = true;
    bool instantiateLightBall = true;
    bool playWhooshSnd = true;

    public int speed;
    public int div;
    public int loopCount;
    public float timeScale;
    public int slowMotionDist;
    public Vector2 borders;
    private int loop;
    /// <summary>
    /// Holds the starting borders, used as the fixed step by which borders shrink on each loop.
    /// </summary>
    private Vector2 _borders;

    private bool showLogo;
    private SpriteRenderer logoRend;
    private TextMesh logoTxt;
    public GameObject[] finalEffects;
    public float logoShowSpeedFactor;
    public float showEffAfterAlpha;
    public AudioClip whoosh, explosion;

    private Transform lightning;

    /// <summary>
    /// Infinity means no countdown is pending, so the check in Update can't pass until a real time
    /// is stored.
    /// </summary>
    float timeNow = Mathf.Infinity;

    private void Start() {
        _borders = borders;
        // Requires a GameObject named "Logo" with children "Sprite" and "Text", or Start throws.
        logoRend = GameObject.Find("Logo").transform.Find("Sprite").GetComponent<SpriteRenderer>();
        logoTxt = GameObject.Find("Logo").transform.Find("Text").GetComponent<TextMesh>();
        lightning = transform.Find("Lightning");
    }
    private void Update() {

        if(move) {
            if (moveRight) {

                // Speed is in units per second of scaled time, so the slow motion also slows the
                // sweep.
                transform.position += Vector3.right * Time.deltaTime * speed;

                if(transform.position.x > 1f && instantiateLightBall) {
                    Destroy(Instantiate(lightningBall, transform.position, Quaternion.identity).gameObject, 1.2f);
                    instantiateLightBall = false;
                }

                if(transform.position.x > -6f && playWhooshSnd) {
                    Camera.main.GetComponent<AudioSource>().PlayOneShot(whoosh);
                    playWhooshSnd = false;
                }

                // With slowMotionDist 2, the slow band is -2 < x < 2. With timeScale 0.25,
                // fixedDeltaTime becomes 0.005, which keeps the number of physics steps per game
                // second unchanged.
                if (loop >= loopCount && transform.position.x > -slowMotionDist && transform.position.x < slowMotionDist) {
                    Time.timeScale = timeScale;
                    Time.fixedDeltaTime = timeScale * 0.02f;
                    Camera.main.GetComponent<AudioSource>().pitch = timeScale;
                    showLogo = true;
                }
                else if(loop >= loopCount) {
                    // Past the band's right edge normal time returns, but showLogo stays set so
                    // the fade continues.
                    if (transform.position.x > slowMotionDist) {
                        Time.timeScale = 1f;
                        Time.fixedDeltaTime = 0.02f;
                        Camera.main.GetComponent<AudioSource>().pitch = 1f;
                    }
                }

                // On the last pass the sweep stops at the right border; return skips the logo code
                // for this frame only.
                if (transform.position.x > borders.x) {
                    if(loop >= loopCount) {
                        move = false;
                        return;
                    }

                    moveRight = false;
                    instantiateLightBall = true;
                    playWhooshSnd = true;
                    Vector3 s = transform.localScale;
                    // Makes z negative to mirror the object for the leftward pass; if z is already
                    // negative it is unchanged.
                    s.z *= (s.z > 0f) ? -1:1;
                    transform.localScale = s;
                    lightning.localEulerAngles = new Vector3(0f, 90f, 0f);
                }
            } else {
                transform.position -= Vector3.right * Time.deltaTime * speed;

                if(transform.position.x < 1f && instantiateLightBall) {
                    Destroy(Instantiate(lightningBall, transform.position + Vector3.up/2, Quaternion.identity).gameObject, 1.2f);
                    instantiateLightBall = false;
                }

                if (transform.position.x < 6f && playWhooshSnd) {
                    Camera.main.GetComponent<AudioSource>().PlayOneShot(whoosh);
                    playWhooshSnd = false;
                }

                if (transform.position.x < borders.y) {
                    moveRight = true;
                    instantiateLightBall = true;
                    playWhooshSnd = true;
                    Vector3 s = transform.localScale;
                    // Makes z positive again for the rightward pass.
                    s.z *= (s.z < 0f) ? -1 : 1;
                    transform.localScale = s;
                    lightning.localEulerAngles = new Vector3(0f, -90f, 0f);
                    // Both borders move toward zero. With borders (10,-10) and div 5, they become
                    // (8,-8), then (6,-6).
                    borders -= _borders / div;

                    loop++;
                }
            }
        }

        // Set only when a fade step ran this frame.
        bool fadingLogo = false;

        if(showLogo) {
            if(logoRend.color.a < 1f) {
                if (logoTxt.color.a < 1f) {
                    // Alpha rises by logoShowSpeedFactor per scaled second; a factor of 0.5 takes
                    // 2 seconds to reach 1. The text copies the sprite's alpha.
                    logoRend.color += new Color(0f, 0f, 0f, logoShowSpeedFactor * Time.deltaTime);
                    logoTxt.color = new Color(logoTxt.color.r, logoTxt.color.g, logoTxt.color.b, logoRend.color.a);

                    // finalEffects[0] being active marks that the effects already fired, so the
                    // explosion plays once. The array must not be empty.
                    if(logoRend.color.a > showEffAfterAlpha && !finalEffects[0].activeSelf) {
                        foreach (GameObject gc in finalEffects)
                            gc.SetActive(true);
                        Camera.main.GetComponent<AudioSource>().PlayOneShot(explosion);
                    }

                    fadingLogo = true;
                }
            }
        }

        if (showLogo && !fadingLogo)
        {
            // The fade has ended, because the sprite or the text alpha reached 1. This step starts
            // the four-second countdown.
            if (logoRend.color.a > 0.9f)
            {
                timeNow = Time.time;
                showLogo = false;
            }
        }

        if (Time.time > timeNow + 4f)
        {
            timeNow = Mathf.Infinity;
            // timeScale is global and persists across scene loads, so it is reset before loading.
            Time.timeScale = 1f;
            Time.fixedDeltaTime = 0.02f;
            Application.LoadLevel(goToScene);
        }
    }
}
