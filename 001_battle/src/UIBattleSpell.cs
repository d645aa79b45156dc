using System;
using UnityEngine;
using battle.Common;
using models.content;

using Rendering;

/// <summary>
/// One spellbook spell button, set up by BattleEngine.InitializeVisual. It shows the charges left
/// (or the crystal price of the next one) and the cooldown; dragging from it shows a ground
/// marker, and releasing over the battle zone requests a cast. Without charges the engine buys
/// one on cast. UIBattleFreeSpell works the same way for the free spell.
/// </summary>
public class UIBattleSpell : MonoBehaviour
{
	[NonSerialized]
	public int id;

	public UISprite cooldownSprite;
	public UILabel countLabel;
	public UILabel priceLabel;

	[HideInInspector]
	public UIToggle toggle;

	public Transform spellMarkerTransform;

	private UIButton button;

	private SpellModel spellModel;

	/// <summary>
	/// Ray from the battle camera through a screen point; the hit has no collider when nothing
	/// is under the point.
	/// </summary>
	public static RaycastHit GroundCast(Vector2 position)
	{
		RaycastHit hit;
		Ray ray = UIBattleCamera.thisStatic.cachedCamera.ScreenPointToRay(position);
		Physics.Raycast(ray, out hit);
		return hit;
	}

	/// <summary>
	/// The logic position of the cell under a world point, or (-1, -1) when the point lies off
	/// the grid or outside the battle zone. Rows are cell_radius * sqrt(3) apart and cells two
	/// radii wide, odd rows shifted by one radius, as HexGrid places them.
	/// </summary>
	public static Vector2i CanRequestCastHere(Vector3 point)
	{
		Pf.HexGrid grid = CuteTowers.thisStatic.battleEngine.searchGrid;
		int row = Mathf.RoundToInt(point.z / (grid.cell_radius * Mathf.Sqrt(3f)));
		if (row < 0 || row >= grid.size.y)
			return new Vector2i(-1, -1);

		int column = Mathf.RoundToInt((point.x / grid.cell_radius - row % 2) / 2f);
		if (column < 0 || column >= grid.size.x)
			return new Vector2i(-1, -1);

		Pf.Node node = grid.GetByRect(new Vector2i(column, row));
		return node.battle_zone ? node.position : new Vector2i(-1, -1);
	}

	public void Set(int spellId)
	{
		id = spellId;
		spellModel = SpellModel.GetById(id);
		UpdateEntry();
	}

	public void UpdateEntry()
	{
		if (null == button)
			return;

		this.cooldownSprite.spriteName = ProjectSettingsDbSpells.spriteNormal[id];
		this.button.normalSprite = ProjectSettingsDbSpells.spriteNormal[id];
		this.button.hoverSprite = ProjectSettingsDbSpells.spriteNormal[id];
		this.button.pressedSprite = ProjectSettingsDbSpells.spriteNormal[id];
		this.button.disabledSprite = ProjectSettingsDbSpells.spriteNormal[id];
	}

	public void CreateMarker()
	{
		if (null != this.spellMarkerTransform)
		{
			return;
		}

		GameObject obj = Resources.Load<GameObject>("Spells/Marker");
		GameObject objInstance = GameObject.Instantiate(obj) as GameObject;
		objInstance.SetActive(true);

		var scaleCoefICell = CuteTowers.thisStatic.battleEngine.searchGrid.cell_radius;
		foreach (ParticleSystem ps in objInstance.GetComponentsInChildren<ParticleSystem>())
		{
			// Marker size is spell radius × cell radius × 4, as for the free spell.
			ps.startSize = spellModel.radius * scaleCoefICell * 4f;
		}

		SetMarkerColor(Color.white);

		objInstance.SetActive(false);

		spellMarkerTransform = objInstance.transform;
	}

	void Awake()
	{
		toggle = GetComponent<UIToggle>();

		// Shares the "Spells" group with the free spell, so one spell is selected at most.
		toggle.group = "Spells".GetHashCode();
		toggle.optionCanBeNone = true;

		button = GetComponent<UIButton>();
	}

	void Start()
	{
		if (0 < id)
			this.UpdateEntry();
	}

	void Update()
	{
		if (0 >= id || null == CuteTowers.thisStatic || CuteTowers.thisStatic.battleEngine == null || !CuteTowers.thisStatic.initialized ||
			CuteTowers.IsEnemyChooseMode || CuteTowers.IsEnemyVisitMode)
		{
			return;
		}

		var player = CuteTowers.thisStatic.battleEngine.systemPlayer;
		var slot = player.spellSlots[id];

		// A spell the player has not learned (grade 0) stays off.
		this.toggle.enabled = CuteTowers.thisStatic.enabled && 0 < slot.grade;
		this.button.isEnabled = this.toggle.enabled;

		var timer = player.spellCooldowns[id];
		this.cooldownSprite.fillAmount = 1.0f - (float)timer.value / (float)timer.duration;

		this.countLabel.text = slot.count.ToString();
		this.countLabel.gameObject.SetActive(0 < slot.count);
		this.priceLabel.text = spellModel.crystalBattlePrice.ToString();
		this.priceLabel.gameObject.SetActive(0 >= slot.count);
	}

	private void StateChange()
	{
		if (UIToggle.current.value == false)
		{
			UIBattleCamera.thisStatic.inputEnabled = true;
			if (null != this.spellMarkerTransform)
				this.spellMarkerTransform.gameObject.SetActive(false);

			GesturesListeners.thisStatic.dragRecognizer.OnGesture -= this.DragWithSelectedSpell;
			return;
		}

		// Turning on is refused while the cooldown runs.
		var timer = CuteTowers.thisStatic.battleEngine.systemPlayer.spellCooldowns[id];
		if (!timer.GetElapsed())
		{
			UIToggle.current.value = false;
		}
	}

	void OnDragStart()
	{
		if (!CuteTowers.thisStatic.enabled || 0 >= id)
			return;

		UIBattleCamera.thisStatic.inputEnabled = CuteTowers.isReplay;

		var timer = CuteTowers.thisStatic.battleEngine.systemPlayer.spellCooldowns[id];
		if (!timer.GetElapsed())
		{
			GesturesListeners.thisStatic.dragRecognizer.OnGesture += this.DragWithoutSpell;
			return;
		}

		toggle.value = true;
		GesturesListeners.thisStatic.dragRecognizer.OnGesture += this.DragWithSelectedSpell;

		RaycastHit hit = GroundCast(UICamera.lastTouchPosition);
		SetMarkerColor(CanRequestCastHere(hit.point).x >= 0 ? Color.white : Color.red);
	}

	private void DragWithoutSpell(DragGesture gesture)
	{
		switch (gesture.Phase)
		{
			case ContinuousGesturePhase.Updated:
				UIBattleCamera.thisStatic.inputEnabled = CuteTowers.isReplay;
				break;
			case ContinuousGesturePhase.Ended:
				GesturesListeners.thisStatic.dragRecognizer.OnGesture -= this.DragWithoutSpell;
				UIBattleCamera.thisStatic.inputEnabled = true;
				break;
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

		foreach (var particleSystem in this.spellMarkerTransform.GetComponentsInChildren<ParticleSystem>(true))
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

	/// <summary>
	/// Also driven by CuteTowers.MoveSpell, which replays a recorded cast as a drag.
	/// </summary>
	public void DragWithSelectedSpell_Public(ContinuousGesturePhase gesture_Phase, Vector2 gesture_Position)
	{
		if (!CuteTowers.thisStatic.enabled)
			return;

		RaycastHit hit = GroundCast(gesture_Position);
		SetMarkerColor(CanRequestCastHere(hit.point).x >= 0 ? Color.white : Color.red);

		switch (gesture_Phase)
		{
			case ContinuousGesturePhase.Updated:
				UIBattleCamera.thisStatic.inputEnabled = CuteTowers.isReplay;
				if (hit.collider != null)
				{
					spellMarkerTransform.position = hit.point + Vector3.up * 0.1f;
					spellMarkerTransform.gameObject.SetActive(true);
				}
				else
				{
					spellMarkerTransform.gameObject.SetActive(false);
				}
				break;
			case ContinuousGesturePhase.Ended:
				if (null != hit.collider)
				{
					this.Cast(gesture_Position);
				}

				this.toggle.value = false;
				UIBattleCamera.thisStatic.inputEnabled = true;
				break;
		}
	}

	private void Cast(Vector2 position)
	{
		// Replays cast from the record, never from the button.
		if (CuteTowers.isReplay || !CuteTowers.thisStatic.enabled)
			return;

		RaycastHit hit = GroundCast(position);
		if (null == hit.collider)
			return;

		this.toggle.value = false;

		Vector2i s2i = CanRequestCastHere(hit.point);
		if (s2i.x >= 0)
		{
			CuteTowers.RequestCastSpell(id, s2i);
			ProjectSettingsDbAnalytics.NewEvent_Spells("cast", id);
		}
	}

	void OnEnable()
	{
		EventDelegate.Add(this.toggle.onChange, this.StateChange);
	}

	void OnDisable()
	{
		EventDelegate.Remove(this.toggle.onChange, this.StateChange);
		GesturesListeners.thisStatic.dragRecognizer.OnGesture -= this.DragWithSelectedSpell;
		GesturesListeners.thisStatic.dragRecognizer.OnGesture -= this.DragWithoutSpell;
	}

	void OnDestroy()
	{
		if (null != this.spellMarkerTransform)
		{
			Destroy(this.spellMarkerTransform.gameObject);
		}
	}
}
