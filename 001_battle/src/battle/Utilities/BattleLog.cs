/*
 * Accumulates battle messages in one StringBuilder. Append adds text as it is, and AppendLine ends
 * it with a line break.
 */
using logic = battle;
using battle.Components;
using UnityEngine;
using System.Text;

namespace battle.Utilities
{
	public class BattleLog
	{
		/// <summary>
		/// Public, so callers can read or clear the collected text directly.
		/// </summary>
		public StringBuilder messages = new StringBuilder();

		public BattleLog()
		{}
		
		public void Append(string message)
		{
			messages.Append(message);
		}

		public void AppendLine(string message)
		{
			messages.AppendLine(message);
		}
	}
}
