/*
 * Runs the button for the spell with the fixed id 5. Update fills the cooldown sprite from the
 * system player's timer, and LateUpdate replays a hint animation after five idle seconds while the
 * spell is ready. Dragging from the button selects the toggle and shows a ground marker, coloured
 * white or red according to UIBattleSpell.CanRequestCastHere. Releasing over ground casts through
 * CuteTowers.RequestCastFreeSpell. Set must run before CreateMarker, which sizes the particles
 * from spellModel.radius.
 */
using UnityEngine;
using models.content;


using Rendering;

public class UIBattleFreeSpell : MonoBehaviour
{
	/// <summary>
	/// The id indexes the sprite table, the cooldown timers and the analytics event.
	/// </summary>
	private const int id = 5;

	public UISprite cooldownSprite;
	
	public UISprite toggleSprite;

	public UISpriteAnimation spriteAnimation;

	[HideInInspector]
	public UIToggle toggle;

	public Transform spellMarkerTransform;

	private UIButton button;

	private float realtime;

	private WindowsPanel windowsPanel;

	private SpellModel spellModel;

	public void Set()
	{
		spellModel = SpellModel.GetById(id);
	}

	[ContextMenu("Update entry")]
	public void UpdateEntry()
	{
		// All four button states use the normal sprite, so the button looks the same on hover and
		// press.
		this.cooldownSprite.spriteName = ProjectSettingsDbSpells.spriteNormal[id];
		this.button.normalSprite = ProjectSettingsDbSpells.spriteNormal[id];
		this.button.hoverSprite = ProjectSettingsDbSpells.spriteNormal[id];
		this.button.pressedSprite = ProjectSettingsDbSpells.spriteNormal[id];
		this.button.disabledSprite = ProjectSettingsDbSpells.spriteNormal[id];
	}

	public void CreateMarker()
	{
		// An existing marker is kept, so repeated calls create no second instance.
		if (null != this.spellMarkerTransform)
		{
			return;
		}

		GameObject obj = Resources.Load<GameObject>("Spells/Marker");
		GameObject objInstance = GameObject.Instantiate(obj) as GameObject;
		objInstance.SetActive(true);

        var scaleCoefICell = CuteTowers.thisStatic.battleEngine.searchGrid.cell_radius;
		foreach (ParticleSystem ps in objInstance.GetComponentsInChildren<ParticleSystem>()) {
			// Particle size scales with both the spell radius and the grid cell radius; radius 2
			// with cell radius 0.5 gives a start size of 4.
			ps.startSize = spellModel.radius * scaleCoefICell * 4f;
		}

		SetMarkerColor(Color.white);

		objInstance.SetActive(false);

		spellMarkerTransform = objInstance.transform;
	}

	void Awake()
	{
		windowsPanel = GameObject.FindObjectOfType<WindowsPanel>();

		toggle = GetComponent<UIToggle>();

		// Sharing the group with the other spell toggles makes them mutually exclusive, and
		// optionCanBeNone lets every one of them be off.
		toggle.group = "Spells".GetHashCode();
		toggle.optionCanBeNone = true;

		button = GetComponent<UIButton>();
	}

	void Start()
	{
		this.UpdateEntry();
	}

	void LateUpdate()
	{
		if (this.spriteAnimation.gameObject.activeSelf && this.spriteAnimation.isPlaying)
		{
			return;
		}

		// && binds before ||. The idle clock restarts on the first frame the battle camera is
		// enabled while the clock is unset, and on every frame a window is open.
		if (UIBattleCamera.thisStatic.enabled && this.realtime == 0 || this.windowsPanel.IsOpen)
		{
			this.realtime = Time.realtimeSinceStartup;
		}

		// The hint stays hidden while the spell cools down (fill not 0), before the clock has
		// started, or within five seconds of it. Otherwise it plays and the clock restarts, so it
		// repeats five seconds after each play ends.
		if (this.cooldownSprite.fillAmount != 0 || this.realtime == 0 || Time.realtimeSinceStartup - this.realtime < 5)
		{
			this.spriteAnimation.gameObject.SetActive(false);
			return;
		}
		this.realtime = Time.realtimeSinceStartup;
		this.spriteAnimation.ResetToBeginning();
		this.spriteAnimation.gameObject.SetActive(true);
	}

	void Update()
	{
		if (null == CuteTowers.thisStatic || CuteTowers.thisStatic.battleEngine == null || !CuteTowers.thisStatic.initialized ||
			CuteTowers.IsEnemyChooseMode || CuteTowers.IsEnemyVisitMode)
		{
			return;
		}

		this.toggle.enabled = CuteTowers.thisStatic.enabled;
		this.button.isEnabled = CuteTowers.thisStatic.enabled;

		var timer = CuteTowers.thisStatic.battleEngine.systemPlayer.spellCooldowns[id];
		// Fill is one minus value over duration, so value 3 of duration 12 gives 0.75. A fill of
		// 0, reached when value equals duration, is what LateUpdate treats as ready.
		this.cooldownSprite.fillAmount = 1.0f - (float)timer.value / (float)timer.duration;
		
	}

	private void StateChange()
	{
		// Deselecting restores camera input, hides the marker and detaches the gesture handlers.
		if (UIToggle.current.value == false)
		{
			UIBattleCamera.thisStatic.inputEnabled = true;
            if (null != this.spellMarkerTransform)
                this.spellMarkerTransform.gameObject.SetActive(false);

			GesturesListeners.thisStatic.tapRecognizer.OnGesture -= this.TapWithSelectedSpell;
            GesturesListeners.thisStatic.dragRecognizer.OnGesture -= this.DragWithSelectedSpell;
            return;
		}

        var timer = CuteTowers.thisStatic.battleEngine.systemPlayer.spellCooldowns[id];
        if (!timer.GetElapsed())
        {
            UIToggle.current.value = false;
            return;
        }
		
	}

    void OnDragStart()
	{

        if (!CuteTowers.thisStatic.enabled)
            return;

        // Camera input is locked during the drag, except in replays, so the drag does not move the
        // camera.
        UIBattleCamera.thisStatic.inputEnabled = CuteTowers.isReplay;

        var timer = CuteTowers.thisStatic.battleEngine.systemPlayer.spellCooldowns[id];
        // On cooldown the drag only keeps the camera locked through DragWithoutSpell, which turns
        // input back on when the drag ends.
        if (!timer.GetElapsed())
        {
            GesturesListeners.thisStatic.dragRecognizer.OnGesture += this.DragWithoutSpell;
            return;
        }

        toggle.value = true;
		GesturesListeners.thisStatic.dragRecognizer.OnGesture += this.DragWithSelectedSpell;
		
		RaycastHit hit = UIBattleSpell.GroundCast(UICamera.lastTouchPosition);
		battle.Common.Vector2i s2i = UIBattleSpell.CanRequestCastHere(hit.point);
        // A negative x from CanRequestCastHere is treated as a refused position and shown in red.
        if (s2i.x >= 0)
			this.SetMarkerColor(Color.white);
		else
			this.SetMarkerColor(Color.red);

	}

    private void DragWithoutSpell(DragGesture gesture)
    {
		switch (gesture.Phase)
		{
			case ContinuousGesturePhase.Updated:
			{
                UIBattleCamera.thisStatic.inputEnabled = CuteTowers.isReplay;
            
                break;
            }
			case ContinuousGesturePhase.Ended:
			{
			
                GesturesListeners.thisStatic.dragRecognizer.OnGesture -= this.DragWithoutSpell;
                UIBattleCamera.thisStatic.inputEnabled = true;
                break;
            }
		}
    
    }

	private void DragWithSelectedSpell(DragGesture gesture)
	{
		this.DragWithSelectedSpell_Public(gesture.Phase, gesture.Position);
	}

	private void SetMarkerColor(Color color)
	{
        if (null == this.spellMarkerTransform)
            return;

		// Both the live particles and startColor are recoloured, so existing and newly emitted
		// particles match. Inactive children are included.
		var particleSystems = this.spellMarkerTransform.GetComponentsInChildren<ParticleSystem>(true);
        
        foreach (var particleSystem in particleSystems)
		{
			var particles = new ParticleSystem.Particle[particleSystem.particleCount];
			particleSystem.GetParticles(particles);
			for (int i = 0; i < particles.Length; ++i)
			{
				particles[i].color = color;
			}
			particleSystem.SetParticles(particles, particles.Length);
			particleSystem.startColor = color;
		}
	}

	public void DragWithSelectedSpell_Public(ContinuousGesturePhase gesture_Phase, Vector2 gesture_Position)
	{
        if (!CuteTowers.thisStatic.enabled)
            return;

		RaycastHit hit = UIBattleSpell.GroundCast(gesture_Position);
		battle.Common.Vector2i s2i = UIBattleSpell.CanRequestCastHere(hit.point);
        if (s2i.x >= 0)
        {
			SetMarkerColor(Color.white);
        }
        else
        {
			SetMarkerColor(Color.red);
        }

		switch (gesture_Phase)
		{
			case ContinuousGesturePhase.Updated:
			{
                UIBattleCamera.thisStatic.inputEnabled = CuteTowers.isReplay;
            
                RaycastHit groundHit = UIBattleSpell.GroundCast(gesture_Position);
                if (groundHit.collider != null)
                {
                    // The marker sits 0.1 units above the ground hit point and is hidden when the
                    // pointer is off the ground.
                    spellMarkerTransform.position = groundHit.point + Vector3.up * 0.1f;
                    spellMarkerTransform.gameObject.SetActive(true);
                }
                else
                {
                    this.spellMarkerTransform.gameObject.SetActive(false);
                }

                break;
            }
			case ContinuousGesturePhase.Ended:
			{
                RaycastHit groundHit = UIBattleSpell.GroundCast(gesture_Position);
                if (null != groundHit.collider)
                {
                    this.Cast(gesture_Position);
                }

                // On release the spell is deselected and camera input restored, whether or not a
                // cast was attempted.
                this.toggle.value = false;
                UIBattleCamera.thisStatic.inputEnabled = true;

                TutorialActions.tutorialCast = true;

                break;
            }
		}

	}

	private void TapWithSelectedSpell(TapGesture gesture)
	{
		this.Cast(gesture.Position);
	}

    private void Cast(Vector2 position)
    {
		if (CuteTowers.isReplay)
		{
			return;
		}

        if (!CuteTowers.thisStatic.enabled)
            return;

		RaycastHit hit = UIBattleSpell.GroundCast(position);
		if (null == hit.collider)
		{
			return;
		}

		// The toggle is cleared before the validity check, so releasing on a refused spot
		// deselects the spell without casting.
		this.toggle.value = false;

		battle.Common.Vector2i s2i = UIBattleSpell.CanRequestCastHere(hit.point);
        if (s2i.x >= 0)
        {
			// A successful cast restarts the idle clock that LateUpdate uses for the hint
			// animation.
			this.realtime = Time.realtimeSinceStartup;
            CuteTowers.RequestCastFreeSpell(s2i);

			TutorialActions.free_spell_is_used = true;

			ProjectSettingsDbAnalytics.NewEvent_Spells("cast", 5);
        }
    }

	void OnEnable()
	{
		EventDelegate.Add(this.toggle.onChange, this.StateChange);
	}

	void OnDisable()
	{
		EventDelegate.Remove(this.toggle.onChange, this.StateChange);
        // All three gesture handlers are removed from the shared listeners; removing a handler
        // that was never added has no effect.
        GesturesListeners.thisStatic.dragRecognizer.OnGesture -= this.DragWithSelectedSpell;
        GesturesListeners.thisStatic.dragRecognizer.OnGesture -= this.DragWithoutSpell;
        GesturesListeners.thisStatic.tapRecognizer.OnGesture -= this.TapWithSelectedSpell;
	}

	void OnDestroy()
	{
		if (null != this.spellMarkerTransform)
		{
            // The marker was instantiated without a parent, so it has to be destroyed along with
            // this button.
            Destroy(this.spellMarkerTransform.gameObject);
		}
	}
}
