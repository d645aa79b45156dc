/*
 * Holds the loaded town resource rates in one shared instance: Save makes the calling object the
 * instance, replacing any earlier one, and Instance logs an error but still returns null until
 * Save has run.
 */
using UnityEngine;

namespace models.content
{
    public class TownModel
    {
        private static TownModel instance;
    
        public int goldRate;
        public int foodRate;
        public int woodRate;
        public int stoneRate;
        public int minutesRate;
        
        public static TownModel Instance
        {
            get
            {
                if(instance == null)
                {
                    Debug.LogError("Content wasn't loaded as expected");
                }
                return instance;
            }
        }

        public void Save()
        {
            instance = this;
        }
    }
}
