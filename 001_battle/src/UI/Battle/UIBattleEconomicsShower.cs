/*
 * Each frame copies the battle system player's energy into the bar fill (energy_float over
 * energyCap, so 30 of 100 gives 0.3) and into the label (energy_int). Start publishes the instance
 * in thisStatic.
 */
namespace UI.Battle
{
	using UnityEngine;

    using Rendering;

	
	public class UIBattleEconomicsShower : MonoBehaviour
	{
		public static UIBattleEconomicsShower thisStatic;

		public UISprite energyBar;
		public UILabel energyLabel;
		public TweenAlpha blinkAnimationTween;

		private void Start()
		{
			thisStatic = this;
		}
		
		private void Update()
		{
			var systemPlayer = CuteTowers.thisStatic.systemPlayer;
			if (systemPlayer != null)
			{
				this.energyBar.fillAmount = systemPlayer.energy_float / systemPlayer.energyCap;
				this.energyLabel.text = systemPlayer.energy_int + "";
			}
		}
	}
}
