/*
 * Holds per-grade morale, morale gold and morale time lists as one global instance; Save sets it,
 * and Instance logs an error and returns null if read before Save.
 */
using System.Collections.Generic;
using UnityEngine;

namespace models.content
{
	public class WavesModel
	{
		static WavesModel instance;

		public List<int> moralePerGrade;
		public List<int> moraleGoldPerGrade;
		public List<int> moraleTimePerGrade;

		////-------------------------------

		public static WavesModel Instance
		{
			get
			{
				if (instance == null)
					Debug.LogError("Content wasn't loaded as expected");

				return instance;
			}
		}

		public void Save()
		{
			instance = this;
		}
	}
}
