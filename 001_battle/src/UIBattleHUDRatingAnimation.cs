/*
 * Animates a battle rating transfer in the HUD: three copies of ratingPrefab fly from one side's
 * rating sprite to the other while both rating labels count to their new values. PlayAnimation
 * stores the direction and calls PlayRatingAnimationWithDelay, which destroys any tokens still in
 * flight, spawns new hidden tokens with staggered delays, and starts the two label number
 * animations. Each token's state lives in a RatingAnimation record. LateUpdate moves each record
 * through four timed phases (scale up, move to a midpoint, move to the far sprite, scale down
 * while pinned to the receiving sprite) and destroys the token when they are done. Awake must
 * create the instances list before either PlayAnimation or LateUpdate uses it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class UIBattleHUDRatingAnimation : MonoBehaviour
{
	/// <summary>
	/// Per-token state. The token stays hidden until delayed reaches delay, then runs the four
	/// phases indexed by lerpControls.
	/// </summary>
	class RatingAnimation
	{
		public GameObject instance = null;
		
		public Vector3 initialPosition = Vector3.zero;
		public float delay = 0.0F;
		public float delayed = 0.0F;
		/// <summary>
		/// The midpoint between the two rating sprites, dropped 50 units below the end sprite.
		/// Phase 1 ends here and phase 2 starts here.
		/// </summary>
		public Vector3 halfDestination = Vector3.zero;
		public Vector3 destination = Vector3.zero;
		
		/// <summary>
		/// One progress value per phase. A phase counts as finished once its value reaches 1. The
		/// indexes match animDurations and the cases in PlayAnimationStep.
		/// </summary>
		public float[] lerpControls
			= new float[4]
	  	{
		  	0.0F, 0.0F, 0.0F, 0.0F,
		};

		public RatingAnimation(GameObject instance, Vector3 halfDestination, Vector3 destination, float delay)
		{
			this.instance = instance;
			// The start point is read from the transform as it is now, so the caller must place
			// the token before building this record. PlayRatingAnimationWithDelay sets
			// localPosition first.
			this.initialPosition = instance.transform.localPosition;
			
			this.halfDestination = halfDestination;
			this.destination = destination;
			this.delay = delay;
			
			// Hidden until its delay runs out. LateUpdate activates it.
			this.instance.SetActive(false);
		}
	}

	public GameObject ratingPrefab = null;
	public GameObject playerRatingSprite = null;
	public GameObject enemyRatingSprite = null;
	public UILabel playerRatingLabel = null;
	public UILabel enemyRatingLabel = null;
	/// <summary>
	/// Remembered so that phase 3 can pin the token to the correct receiving sprite.
	/// </summary>
	private bool leftToRight = false;
	private List<RatingAnimation> instances = null;

	/// <summary>
	/// Seconds per phase, 2.0 s in total. The same total shifts the start of the right label's
	/// count.
	/// </summary>
	private float[] animDurations = new float[4]
	{
		0.2F, 0.8F, 0.8F, 0.2F,
	};
	/// <summary>
	/// Seconds before the first token starts. The label count start times are also derived from it.
	/// </summary>
	private float delay = 1.0F;
	
	public void PlayAnimation(bool leftToRight, int amount)
	{
		// Nothing happens when the object is inactive or the amount is zero or negative. Tokens
		// already flying keep going.
		if (gameObject.activeInHierarchy && amount > 0)
		{
			this.leftToRight = leftToRight;
			PlayRatingAnimationWithDelay(leftToRight, amount, instancesCount: 3);
		}
	}
	
	void Awake()
	{
		this.instances = new List<RatingAnimation>();
	}

	void LateUpdate()
	{
		foreach (RatingAnimation animationVars in instances)
		{
			// Destroyed tokens stay in the list and are skipped here until the next
			// PlayRatingAnimationWithDelay clears it.
			if (animationVars.instance == null)	continue;
			
			if (animationVars.delayed < animationVars.delay)
			{
				animationVars.delayed += RealTime.deltaTime;
				continue;
			}
			
			animationVars.instance.SetActive(true);
			
			// state becomes the index of the first unfinished phase. For example, {1.02, 0.4, 0,
			// 0} gives 1. If all four are at least 1, it gives 4.
			int state = 0;
			
			foreach (float lerpControl in animationVars.lerpControls)
			{
				if (lerpControl < 1.0F)	break;
				
				state++;
			}
			
			if (state >= animationVars.lerpControls.Length)		
			{
				Destroy(animationVars.instance);
				continue;
			}
		
			// The progress can overshoot 1 on a phase's last frame. Vector3.Lerp clamps t, so the
			// pose stops at the phase end. Example: for a 0.8 s phase at 0.02 s per frame,
			// progress grows by 0.025 per frame and the phase takes 40 frames.
			animationVars.lerpControls[state] += RealTime.deltaTime / animDurations[state];

			PlayAnimationStep(animationVars.instance, animationVars.initialPosition, animationVars.halfDestination, 
			                                          animationVars.destination, state, animationVars.lerpControls[state]);
		}
	}

	/// <summary>
	/// Sets the pose for a single phase from its 0..1 progress. Scale goes 1 to 2 in phase 0 and
	/// back to 1 in phase 3.
	/// </summary>
	void PlayAnimationStep(GameObject obj, Vector3 initialPosition, Vector3 halfDestination, Vector3 destination, int index, float lerpControl)
	{
		switch (index)
		{
			case 0: //first scale up
				
				obj.transform.localScale = Vector3.Lerp(Vector3.one, new Vector3(2.0F, 2.0F, 2.0F), lerpControl);
				 
				break;
				
			case 1: //move to the center
				
				// Emission is switched off at spawn, so the particle trail appears only once the
				// token starts moving.
				obj.GetComponentInChildren<ParticleSystem>().enableEmission = true;
				
				obj.transform.localPosition = Vector3.Lerp(initialPosition, halfDestination, lerpControl);
				 
				break;
				
			case 2: //move to the destination
				
				obj.transform.localPosition = Vector3.Lerp(halfDestination, destination, lerpControl);
				 
				break;
				
			case 3: //scale down and fade away
				
				// Called every frame of phase 3, so the token follows the receiving sprite even if
				// that sprite moves.
				RefreshRatingAnimationPosition(obj);
				
				obj.transform.localScale = Vector3.Lerp(new Vector3(2.0F, 2.0F, 2.0F), Vector3.one, lerpControl);

				break;
		}

	}

	void RefreshRatingAnimationPosition(GameObject instance)
	{
		if (instance != null && instance.gameObject.activeSelf)
		{
			// The position is the sum of the local positions of the sprite, its parent and its
			// grandparent. PlayRatingAnimationWithDelay uses the same sum.
			Vector3 playerPos = playerRatingSprite.transform.localPosition;
			playerPos += playerRatingSprite.transform.parent.transform.localPosition;
			playerPos += playerRatingSprite.transform.parent.transform.parent.transform.localPosition;
			
			Vector3 enemyPos = enemyRatingSprite.transform.localPosition;
			enemyPos += enemyRatingSprite.transform.parent.transform.localPosition;
			enemyPos += enemyRatingSprite.transform.parent.transform.parent.transform.localPosition;
			
			// The enemy sprite receives when leftToRight is true. This matches leftPos in
			// PlayRatingAnimationWithDelay.
			Vector3 destination = leftToRight ? enemyPos : playerPos;

			instance.gameObject.transform.localPosition = destination;
		}
	}

	void PlayRatingAnimationWithDelay(bool leftToRight, int amount, int instancesCount)
	{
		// Starting a new transfer discards the previous one, so tokens never stack.
		foreach (RatingAnimation oldAnimation in instances)
		{
			if (oldAnimation.instance != null) Destroy(oldAnimation.instance);
		}
		instances.Clear();

		Vector3 rightPos = Vector3.zero;
		Vector3 leftPos = Vector3.zero;

		Vector3 playerPos = playerRatingSprite.transform.localPosition;
		playerPos += playerRatingSprite.transform.parent.transform.localPosition;
		playerPos += playerRatingSprite.transform.parent.transform.parent.transform.localPosition;
		
		Vector3 enemyPos = enemyRatingSprite.transform.localPosition;
		enemyPos += enemyRatingSprite.transform.parent.transform.localPosition;
		enemyPos += enemyRatingSprite.transform.parent.transform.parent.transform.localPosition;

		// When leftToRight is true, tokens start at the player sprite and end at the enemy sprite.
		// Otherwise the roles swap.
		if (leftToRight)
		{
			rightPos = playerPos;
			leftPos = enemyPos;
		}
		else
		{
			rightPos = enemyPos;
			leftPos = playerPos;
		}

		// Both branches give the x midpoint. Example: rightPos.x 100 and leftPos.x -300 give -100.
		Vector3 destination = new Vector3(leftToRight ? rightPos.x - (rightPos.x - leftPos.x) / 2.0F : rightPos.x + (leftPos.x - rightPos.x) / 2.0F, leftPos.y - 50.0F, leftPos.z);

		// The first token keeps the prefab's depth, and later ones get startingDepth + i, so a
		// depth of 10 gives 10, 11, 12. If the prefab depth is 0, startingDepth stays 0 and no
		// depth is changed.
		int startingDepth = 0;

		for (int i = 0; i < instancesCount; i++)
		{
			GameObject instance = (GameObject)Instantiate(ratingPrefab);
			if (startingDepth == 0)
			{
				startingDepth = instance.GetComponent<UIPanel>().depth;
			}
			else
			{
				instance.GetComponent<UIPanel>().depth = startingDepth + i;
			}
			instance.transform.parent = transform;
			instance.transform.localScale = new Vector3(1.0F, 1.0F, 1.0F);
			instance.transform.localPosition = rightPos;
			instance.GetComponentInChildren<ParticleSystem>().enableEmission = false;
			
			// The delays are 1.0, 1.2 and 1.4 s, so each token starts as the previous one finishes
			// phase 0.
			RatingAnimation animationVars = new RatingAnimation(instance, destination, leftPos, delay + (float)i * animDurations[0]);
			instances.Add(animationVars);
		}

		UILabel leftRatingLabel = leftToRight ? playerRatingLabel : enemyRatingLabel;
		UILabel rightRatingLabel = leftToRight ? enemyRatingLabel : playerRatingLabel;
		
		//Stop the old animation, if any and start the new one
		LerpSliderAnimation leftLerp = leftRatingLabel.GetComponent<LerpSliderAnimation>();
		LerpSliderAnimation rightLerp = rightRatingLabel.GetComponent<LerpSliderAnimation>();

		if (leftLerp != null)
		{
			leftLerp.StopAnimation();
		}
		else
		{
			leftLerp = leftRatingLabel.gameObject.AddComponent<LerpSliderAnimation>();
		}
		
		
		if (rightLerp != null)
		{
			rightLerp.StopAnimation();
		}
		else
		{
			rightLerp = rightRatingLabel.gameObject.AddComponent<LerpSliderAnimation>();
		}
		
		int toSendLeft = 0;
		int toSendRight = 0;

		// Spaces are removed before parsing. A label that fails to parse counts as 0.
		Int32.TryParse(leftRatingLabel.text.Replace(" ", string.Empty), out toSendLeft);
		Int32.TryParse(rightRatingLabel.text.Replace(" ", string.Empty), out toSendRight);
		
		// The losing side is clamped at 0, but the gaining side still gets the full amount.
		// Example: 30 and 10 with amount 50 give 0 and 60.
		int newLeftValue = Math.Max(0, toSendLeft - amount);
		int newRightValue = toSendRight + amount;

		// The final argument is 0.7 here and 2.7 for the right label, which is the phase total
		// plus delay minus 0.3.
		leftLerp.StartNumberAnimation(null , leftRatingLabel, toSendLeft, newLeftValue, newLeftValue, 1.0F, string.Empty, false, delay - 0.3F);
		
		rightLerp.StartNumberAnimation(null, rightRatingLabel, toSendRight, newRightValue, newRightValue, 1.0F, string.Empty, false, animDurations.Sum() + delay - 0.3F);
	}
}
