/*
 * Holds economics content as a single static instance set by Save; before any Save, Instance logs
 * an error but still returns null.
 */
using System.Collections.Generic;
using UnityEngine;
namespace models.content
{
	public class EconomicsModel
	{
		private static EconomicsModel instance;
		public static EconomicsModel Instance
		{
			get
			{
				if (instance == null) Debug.LogError("Content wasn't loaded as expected");
				return instance;
			}
		}
		
		public List<int> startPerGrade;
		public List<int> capPerGrade;
		public List<int> timerPerGrade;
		public List<int> levelForGrade;
		public void Save()
		{
			instance = this;
		}
	}
}
