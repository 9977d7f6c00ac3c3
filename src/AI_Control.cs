/*
 * Runs one racer in a side-scrolling race, either the human player (tagged "Player") or a computer
 * opponent. Start gathers the scene objects and waits for the race to unpause, then starts three
 * loops: the power refill, the shooting cycle and the speed adjustment. FixedUpdate drives the
 * body forward while `move` is set, and LateUpdate recomputes the race position from the other
 * racers' x. Collision and trigger coroutines handle death zones, the finish line, spikes, enemy
 * power beams and item stones. Many of these coroutines share `move`, so a hit or a death stops
 * movement, jumping and shooting together.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Core.Enums;
using DG.Tweening.Plugins.Options;

public class AI_Control : MonoBehaviour {

	public int moveSpeed;
    public int jumpSpeed;
	
	/// <summary>
	/// Percent of power added per fill step; power is full at 100.
	/// </summary>
	public float fillPowerFactor;
	/// <summary>
	/// Seconds a racer stays stopped after a power beam hits it; a spike stops it for three times
	/// as long.
	/// </summary>
	public float stayDownTime;

	private GameManager gm;
	private Rigidbody2D rb;

	private float power;
	private bool move;

	/// <summary>
	/// Number of tracked racers with a greater x, so 0 means leading. Other racers' AdaptSpeed
	/// reads this value.
	/// </summary>
	[HideInInspector] public int pos;
	private int playersLayer;
	private float bounds;
	private bool isPlayer;
	/// <summary>
	/// Holds the other racers. For an opponent this also includes the player.
	/// </summary>
	private List<Transform> opponents = new List<Transform>();

	private RectTransform powerLevel;
	private float powerLevelWidth;

	private Transform camera;
	private float smoothCameraSens;
	private float camFollowOffset;

	private float lastXpos;
	private Image posImg;
	private Sprite[] positionImgs;
	private Transform levelBG;
	private float levelBG_Sens;

	/// <summary>
	/// An empty string means no item is held, and only then can a stone be picked up.
	/// </summary>
	private string currentItem = string.Empty;
	private string[] items = { "Cloud", "Protector", "SpeedUp", "Spike", "SuperJump" };
	private bool isProtected;
	/// <summary>
	/// Base speed that AdaptSpeed returns to every second; SpeedUp changes it.
	/// </summary>
	private int orgSpeed;
	private bool isUsingCloud;
	private int startMoveSpeed;
    private int startJumpSpeed;
	private float startFillPowerFactor;
	/// <summary>
	/// Animation state played again after a hit, a shot or a speed-up ends.
	/// </summary>
	private string moveAnimation = "Move";

	private AudioSource audio;
	private bool jumpState = true;

	/// <summary>
	/// The opponent's x at death, saved before it is moved to x 0.
	/// </summary>
	[HideInInspector] public float deadAtXpos;
	[HideInInspector] public bool isDead;
	private bool isFinished;

	/// <summary>
	/// Start is a coroutine, so setup runs first and the racing loops begin only after the game
	/// unpauses.
	/// </summary>
	IEnumerator Start()
	{
		gm = GameObject.Find("GameManager").GetComponent<GameManager>();

		rb = GetComponent<Rigidbody2D>();
		playersLayer = LayerMask.NameToLayer("Players");
		startMoveSpeed = moveSpeed;
		startJumpSpeed = jumpSpeed;
		startFillPowerFactor = fillPowerFactor;
		audio = GetComponent<AudioSource>();

		isPlayer = transform.tag == "Player";
		if (isPlayer)
		{
			powerLevel = GameObject.Find("Canvas/Power/Level").GetComponent<RectTransform>();
			// The full bar width is saved before the bar is shrunk to zero, because FillPower
			// grows the bar toward this width.
			powerLevelWidth = powerLevel.rect.width;
			powerLevel.sizeDelta = new Vector2(0, powerLevel.sizeDelta.y);

			// Lowers the player's z by 0.1, toward the camera that FixedUpdate keeps at z -10.
			transform.position -= Vector3.forward * 0.1f;
			camera = Camera.main.transform;
			smoothCameraSens = gm.smoothCameraSens;
			camFollowOffset = gm.camFollowOffset;
			positionImgs = gm.positionImgs;
			levelBG_Sens = gm.levelBG_Sens;

			posImg = GameObject.Find("Canvas/Position").GetComponent<Image>();
			levelBG = GameObject.Find("LevelBG").transform;

			// Each button's first EventTrigger entry is hooked to the racer's action, so entry 0
			// must exist.
			GameObject.Find("Canvas/Controls/Jump").GetComponent<EventTrigger>().triggers[0].callback.AddListener((e) => Jump());
			GameObject.Find("Canvas/Controls/Shoot").GetComponent<EventTrigger>().triggers[0].callback.AddListener((e) => Shoot());
			GameObject.Find("Canvas/Controls").transform.Find("UseItem").GetComponent<EventTrigger>().triggers[0].callback.AddListener((e) => UseItem());

			if (SceneManager.GetActiveScene().name == "Level6")
			{
				DOTween.Init();
				// Makes the player's sprite fade out and back in every 3 seconds, with no end.
				GetComponent<SpriteRenderer>().DOFade(0f, 3f).SetLoops(-1, LoopType.Yoyo).timeScale = 1;
			}
		}

		// Half the renderer's width; Jump casts its ground rays across this span.
		bounds = GetComponent<Renderer>().bounds.extents.x;

		while (gm.gamePaused) yield return new WaitForSeconds(Time.deltaTime);

		// Movement starts only after the pause loop above exits.
		move = true;
		
		if(isPlayer)
			StartCoroutine(FillPower());
		else
		{
			// Opponents wait a random 0.5–2 s before their shooting cycle starts.
			yield return new WaitForSeconds(Random.Range(0.5f, 2f));
			StartCoroutine(FillPowerAndShoot());
		}

		// Until this list is filled, LateUpdate counts no racers ahead, so pos stays 0.
		if (!isPlayer)
			opponents.Add(GameObject.FindGameObjectWithTag("Player").transform);

		foreach(GameObject obj in GameObject.FindGameObjectsWithTag("Opponent"))
			if(obj != gameObject) opponents.Add(obj.transform);

		// Started last because AdaptSpeed reads the opponents list only once.
		StartCoroutine(AdaptSpeed());
	}

    void FixedUpdate()
    {
		if (move)
		{
			// Speed is scaled by the step length. For example, moveSpeed 300 with a 0.02 s step
			// gives 6 units/s. The y velocity is kept so gravity and jumps still work.
			rb.velocity = new Vector2((Vector2.right * moveSpeed * Time.deltaTime).x, rb.velocity.y);
		}
		else
		{
			rb.velocity = new Vector2(0, rb.velocity.y);
		}

		if (isPlayer)
		{
			// Eases the camera's x toward the player plus an offset, while y stays at 0 and z at
			// -10.
			camera.position = new Vector3(Mathf.Lerp(camera.position.x, transform.position.x + camFollowOffset, Time.deltaTime * smoothCameraSens), 0, -10);
			// LateUpdate compares against this value, so the background scrolls only when the
			// player has moved since the last physics step.
			lastXpos = transform.position.x;
		}
    }

	void Update()
	{
		// A key press lasts one frame and a frame may run no physics step, so keys are read here;
		// a paused race (timeScale 0) runs no physics step and takes no key.
		if (isPlayer && Time.timeScale > 0)
		{
			if (Input.GetKeyDown(KeyCode.UpArrow)) Jump();
			if (Input.GetKeyDown(KeyCode.RightShift)) Shoot();
		}
	}

	void LateUpdate()
	{
		// For example, with two of three rivals further right, pos becomes 2, the third position
		// sprite is shown and Rank receives 3.
		int racersAhead = 0;

		foreach (Transform opponent in opponents)
		{
			if (opponent.position.x > transform.position.x) racersAhead++;
		}

		pos = racersAhead;
		
		if (isPlayer)
		{
			// positionImgs needs more entries than there are opponents.
			posImg.sprite = positionImgs[pos];
			// Shifts the background left at levelBG_Sens units per second while the player
			// advances.
			if (transform.position.x > lastXpos) levelBG.position += -Vector3.right * Time.deltaTime * levelBG_Sens;
		}
	}

	/// <summary>
	/// Unity runs trigger messages that return IEnumerator as coroutines, which allows the waits
	/// below.
	/// </summary>
	IEnumerator OnTriggerEnter2D(Collider2D other)
	{
		if (other.name == "DeathZone") 
		{
			move = false;
			rb.constraints = RigidbodyConstraints2D.FreezeAll;
			rb.velocity = Vector2.zero;
			// With the collider disabled, the dead racer gets no further triggers or collisions.
			GetComponent<BoxCollider2D>().enabled = false;
			isDead = true;
			
			// gm.playersIndexes is keyed by the GameObject's name.
			GameObject.Find("Canvas/PlayerIsDead/" + gm.playersIndexes[name]).GetComponent<Animator>().Play("Show");
			if (isPlayer) GameObject.Find("Canvas/Controls").SetActive(false);
			PlayAudio(gm.sounds[gm.playersIndexes[name]].lose_others[Random.Range(0, gm.sounds[gm.playersIndexes[name]].lose_others.Length)]);
			
			yield return new WaitForSeconds(1);
			if (!isPlayer)
			{
				deadAtXpos = transform.position.x;
				// After one second the opponent is moved to x 0, and its former x is kept in
				// deadAtXpos.
				transform.position = new Vector3(0, transform.position.y, transform.position.z);
			}

			if (isPlayer)
			{
				// The player's death ranks it at its current position. One second later every
				// opponent is frozen and its AI_Control disabled.
				gm.Rank(transform, pos + 1, true);
				foreach(Transform t in opponents) t.GetComponent<AudioSource>().mute = true;
				yield return new WaitForSeconds(1);
				foreach (Transform t in opponents)
				{
					t.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezeAll;
					t.GetComponent<BoxCollider2D>().enabled = false;
					t.GetComponent<AI_Control>().enabled = false;
					t.GetComponent<AI_Control>().StopAllCoroutines();
				}
			}
			StopAllCoroutines();
		}
		else if (other.name == "Finish" && !isFinished)
		{
			if (isPlayer)
			{
				if(pos == 0) PlayAudio(gm.sounds[gm.playersIndexes[name]].win);
				else PlayAudio(gm.sounds[gm.playersIndexes[name]].lose[Random.Range(0, gm.sounds[gm.playersIndexes[name]].lose.Length)]);
				foreach (Transform t in opponents) t.GetComponent<AudioSource>().mute = true;
			}
			isFinished = true;
			gm.Rank(transform, pos + 1, false);
		}
        else if (!isPlayer && other.name.StartsWith("JumpTrig"))
		{
			// Opponents jump 0.1–0.2 s after entering a JumpTrig trigger.
			yield return new WaitForSeconds(Random.Range(0.1f, 0.2f));
			Jump();
		}
	}

    IEnumerator OnCollisionEnter2D(Collision2D other)
    {
		// A protected racer ignores spikes. Otherwise the spike is destroyed and the racer stays
		// down for three times stayDownTime.
		if (other.transform.name.StartsWith("Spike") && !isProtected)
		{
			Destroy(other.gameObject);
			move = false;
			GetComponent<Animator>().Play("GotHit");
			PlayAudio(gm.sounds[gm.playersIndexes[name]].gotHit);
			yield return new WaitForSeconds(stayDownTime * 3);
			GetComponent<Animator>().Play(moveAnimation);
			move = true;
		}
    }

	IEnumerator OnTriggerStay2D(Collider2D other)
	{
		// The `move` check keeps the hit from restarting while the racer is already down, and the
		// parent check skips the racer's own Power beam.
		if (other.name == "Power" && other.transform.parent != transform && move && !isProtected)
		{
			move = false;
			GetComponent<Animator>().Play("GotHit");
			PlayAudio(gm.sounds[gm.playersIndexes[name]].gotHit);
			yield return new WaitForSeconds(stayDownTime);
			GetComponent<Animator>().Play(moveAnimation);
			move = true;

		}
	}

	/// <summary>
	/// Called from the child collider through CollisionInChild, and acts only while no item is
	/// held.
	/// </summary>
	public IEnumerator OnTriggerEnter2D_Child(Collider2D other)
    {
		if (currentItem == string.Empty)
        {
			if (!isPlayer && other.name == "ItemStoneAreaTrig")
            {
				yield return new WaitForSeconds(Random.Range(0.15f, 0.25f));
				// Checks that the collider still exists after the wait.
				if (other) Jump();
			}
			else if(other.name == "ItemStoneTrig")
            {
				if (other && other.transform.parent && other.transform.parent.Find("ItemStone_Used"))
                {
					other.transform.parent.Find("ItemStone_Used").gameObject.SetActive(true);
					// The used stone is detached to the grandparent before its parent is
					// destroyed, so it stays in the scene.
					other.transform.parent.Find("ItemStone_Used").parent = other.transform.parent.parent;
					Destroy(other.transform.parent.gameObject);

					// The same index picks the icon, so items and gm.itemsIcons must be in the
					// same order.
					int rnd = Random.Range(0, items.Length);
					currentItem = items[rnd];

					PlayAudio(gm.sndItemHit);

					if (isPlayer)
                    {
						GameObject.Find("Canvas/Item").GetComponent<Image>().sprite = gm.itemsIcons[rnd];
						GameObject.Find("Canvas/Controls").transform.Find("UseItem").gameObject.SetActive(true);
					}
                    else
                    {
						// Opponents use their item a random 2–6 s after picking it up.
						yield return new WaitForSeconds(Random.Range(2f, 6f));
						StartCoroutine(UseItem_());
                    }
				}
			}
		}
	}

	public void Jump()
	{
		if (!move || !jumpState || isUsingCloud) return;

		jumpState = false;
		// Inverts a mask of the Players layer, so other racers are not counted as ground.
		int layerMask = 1 << playersLayer;
		layerMask = ~layerMask;
		// Casts 0.25-unit rays downward every 0.1 units across the width. With bounds 0.5 that is
		// about ten rays, and the first hit launches the jump.
		for(float i = -bounds; i < bounds; i += 0.1f)
		{
			RaycastHit2D hit = Physics2D.Raycast(new Vector2(transform.position.x + i, transform.position.y), -Vector2.up, 0.25f, layerMask);

			if (hit)
			{
				// For example, jumpSpeed 500 with a 0.02 s fixed step gives a vertical speed of
				// 10.
				rb.velocity = new Vector2(rb.velocity.x, jumpSpeed * Time.fixedDeltaTime);
				break;
			}
		}
		jumpState = true;
	}

	/// <summary>
	/// Used by the player only. For example, factor 2 and a 200-wide bar add 4 to the width per
	/// step, and the bar is full in 50 steps.
	/// </summary>
	IEnumerator FillPower()
	{
		while (power < 100f)
		{
			float delta = fillPowerFactor * powerLevelWidth / 100;
			power += fillPowerFactor;
			powerLevel.sizeDelta += Vector2.right * delta;

			yield return new WaitForSeconds(Time.deltaTime);
		}

		// Clamps the bar, since power can pass 100. Factor 3, for example, ends at 102.
		powerLevel.sizeDelta = new Vector2(powerLevelWidth, powerLevel.sizeDelta.y);
		powerLevel.parent.Find("Max").gameObject.SetActive(true);
	}

	public void Shoot()
	{
		if (!move) return;

		// Player shots need a full bar; opponents call Shoot_ directly.
		if (power < 100) return;

		power = 0;
		powerLevel.sizeDelta = new Vector2(0, powerLevel.sizeDelta.y);
		powerLevel.parent.Find("Max").gameObject.SetActive(false);

		StartCoroutine(Shoot_());
	}

	IEnumerator Shoot_()
	{
		float chargingAnimDelay = name == "Goku" ? 0.25f : name == "Picollo" || name == "MrSatan" ? 0.33f : 0.583f;

		GetComponent<Animator>().Play("PowerCharging");

		AudioClip clip = gm.sounds[gm.playersIndexes[name]].preShoot[Random.Range(0, gm.sounds[gm.playersIndexes[name]].preShoot.Length)];
		if (name != "MrSatan") PlayAudio(clip);

		// Waits for the longer of the charge delay and the clip. For example, a 0.25 s delay with
		// a 0.6 s clip waits 0.6 s. MrSatan waits only for the delay, because no clip was played.
		yield return new WaitForSeconds(name != "MrSatan" ? chargingAnimDelay + Mathf.Max(0, clip.length - chargingAnimDelay): chargingAnimDelay);

		PlayAudio(gm.sounds[gm.playersIndexes[name]].shoot);
		GetComponent<Animator>().Play("PowerShooting");
		transform.Find("Power").gameObject.SetActive(true);
		float timeNow = Time.time;
		while(Time.time < timeNow + 2 && move) yield return new WaitForSeconds(Time.deltaTime);
		transform.Find("Power").gameObject.SetActive(false);
		GetComponent<Animator>().Play(moveAnimation);
		if (isPlayer) StartCoroutine(FillPower());
		else StartCoroutine(FillPowerAndShoot());
	}

	IEnumerator FillPowerAndShoot()
	{
		power = 0;
		// Waits as many frames as a full refill would take. For example, factor 2 waits 50 frames'
		// worth of deltaTime.
		yield return new WaitForSeconds(100f / fillPowerFactor * Time.deltaTime);
		yield return new WaitForSeconds(Random.Range(2f, 15));
		while (pos == 0 || !move) yield return new WaitForSeconds(Random.Range(1f, 2f));
		StartCoroutine(Shoot_());
	}

	/// <summary>
	/// Once a second, a racer whose rival one place ahead is more than 10 units away gets 5 × (pos
	/// + 1) extra speed. For example, orgSpeed 300 at pos 2 becomes 315.
	/// </summary>
	IEnumerator AdaptSpeed()
	{
		orgSpeed = moveSpeed;
		List<AI_Control> pControls = new List<AI_Control>();

		foreach (Transform t in opponents) pControls.Add(t.GetComponent<AI_Control>());

		while (true)
		{
			// The leader has no racer just ahead and runs at orgSpeed.
			moveSpeed = orgSpeed;
			foreach (AI_Control ac in pControls)
			{
				if (ac.pos == pos - 1)
				{
					if (Mathf.Abs(ac.transform.position.x - transform.position.x) > 10) moveSpeed = orgSpeed + 5 * (pos + 1);
					else moveSpeed = orgSpeed;
					break;
				}
			}

			yield return new WaitForSeconds(1f);
		}
	}

	public void UseItem()
	{
		// While the cloud is active the item stays held.
		if (currentItem == string.Empty || isUsingCloud) return;

		// Resets the item icon to the background sprite and hides the button.
		GameObject.Find("Canvas/Item").GetComponent<Image>().sprite = GameObject.Find("Canvas/Item/BG").GetComponent<Image>().sprite;
		GameObject.Find("Canvas/Controls").transform.Find("UseItem").gameObject.SetActive(false);

		StartCoroutine(UseItem_());
	}

	IEnumerator UseItem_()
	{
		if (isUsingCloud) yield break;

		string currentItem_ = currentItem;
		// The item is cleared before its effect runs, so a new stone can be collected during a
		// long effect.
		currentItem = string.Empty;

		switch (currentItem_)
        {
			case "Cloud":
				// Cloud freezes the body, lifts it to y -0.5 if it is lower, and carries it right
				// at 10 units/s until it leads.
				isUsingCloud = true;
				transform.Find("Cloud").gameObject.SetActive(true);
				rb.constraints = RigidbodyConstraints2D.FreezeAll;
				GetComponent<BoxCollider2D>().enabled = false;
				PlayAudio(gm.sndCloud);

				if(transform.position.y < -0.5f)
                {
					Vector3 to = new Vector3(transform.position.x, -0.5f, transform.position.z);
					while(Vector3.Distance(transform.position, to) > 0.1f)
                    {
						transform.position += (to - transform.position).normalized * Time.fixedDeltaTime * 10;
						yield return new WaitForSeconds(Time.deltaTime);
                    }
                }
				while (pos > 0)
				{
					transform.position += Vector3.right * Time.deltaTime * 10;
					yield return new WaitForSeconds(0.007f);
				}

				transform.Find("Cloud").gameObject.SetActive(false);
				rb.constraints = RigidbodyConstraints2D.FreezeRotation;
				GetComponent<BoxCollider2D>().enabled = true;
				isUsingCloud = false;

				break;
			case "Protector":
				transform.Find("Protector").gameObject.SetActive(true);
				// Protector gives 7 s of immunity to spikes and beams, while power fills at only
				// 0.5 per step.
				fillPowerFactor = 0.5f;
				isProtected = true;
				PlayAudio(gm.sndProtector);
				yield return new WaitForSeconds(7);
				isProtected = false;
				fillPowerFactor = startFillPowerFactor;
				transform.Find("Protector").gameObject.SetActive(false);

				break;
			case "SpeedUp":
				moveAnimation = "Speedup";
				GetComponent<Animator>().Play(moveAnimation);
				// Setting orgSpeed as well keeps AdaptSpeed from undoing the +100 during its 4 s.
				moveSpeed = orgSpeed = startMoveSpeed + 100;
				PlayAudio(gm.sounds[gm.playersIndexes[name]].speedup);

				yield return new WaitForSeconds(4);
				moveSpeed = orgSpeed = startMoveSpeed;
				moveAnimation = "Move";
				GetComponent<Animator>().Play(moveAnimation);
				break;
			case "Spike":
				PlayAudio(gm.sndSpike);
				Instantiate(gm.spike, transform.Find("Spike_SP").position, Quaternion.identity);
				break;
			case "SuperJump":
				// SuperJump raises jumpSpeed by 100 for 12 s.
				jumpSpeed = startJumpSpeed + 100;
				PlayAudio(gm.sndSuperJump);
				yield return new WaitForSeconds(12);
                jumpSpeed = startJumpSpeed;
                break;
        }
    }

	void PlayAudio(AudioClip clip)
    {
		// Skips missing clips and every sound after finishing.
		if (!clip || isFinished) return;
		audio.PlayOneShot(clip);
    }
}
