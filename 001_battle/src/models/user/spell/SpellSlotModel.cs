/*
 * Tracks one spell the user owns: its grade from 0 (locked) up to LAST_GRADE, how many are ready
 * for an attack, and an optional upgrade end time. IsUnlocked compares the spell tower's grade
 * (building id 6) with the spell's required tower grade. AvailableUpgradeCount counts the
 * remaining ranks whose level threshold the player already meets. CanBeUpgraded asks SpellModel
 * for a reason code.
 */
using System;
using models.content;
using models.user.building;
using JsonFx.Json;

namespace models.user.spell
{
    public class SpellSlotModel
    {
        public const int LAST_GRADE = 3;

        public int id;
        public int grade; // (0 - locked, 1 - grade 1, 2 - garde 2 etc.)
        public int count; // how many are available for attack
        public long? upgradeEndTime;
        [NonSerialized]
        [JsonIgnore]
        public int canNotBeUpgradedReason; // 0 means you can do it 
                                            // 2 means you already reached maximum grade

        public SpellSlotModel()
        {
        }

        public SpellSlotModel(int id)
        {
            this.id = id;
        }

        [JsonIgnore]
        public bool IsMaxGrade
        {
            get
            {
                return this.grade >= LAST_GRADE;
            }
        }

        [JsonIgnore]
        public int AvailableUpgradeCount
        {
            get
            {
                if (!this.IsUnlocked)
                    return 0;

                int result = 0;
                SpellModel model = SpellModel.GetById(this.id);
                int userLevel = UserModel.Instance.progress.level;
                int[] ranksLevels = new int[] { model.levelForRank1, model.levelForRank2, model.levelForRank3 };
                // The index starts at the current grade, so a grade-1 spell starts at
                // levelForRank2. E.g. with thresholds {3, 7, 12}, grade 1 and player level 8, rank
                // 2 counts and rank 3 does not, giving 1.
                for (int i = this.grade; i < LAST_GRADE; i++)
                {
                    if (userLevel >= ranksLevels[i])
                    {
                        result++;
                    }
                }
                return result;
            }
        }

        [JsonIgnore]
        public bool IsUnlocked
        {
            get
            {
                SpellModel model = SpellModel.GetById(this.id);
                BuildingSlot tower = UserModel.Instance.GetBuildingWithId(6);
                bool unlocked = tower.grade >= model.RequiredSpellTowerGrade;

                return unlocked;
            }
        }

        [JsonIgnore]
        public bool CanBeUpgraded
        {
            get
            {
                SpellModel model = SpellModel.GetById(this.id);
                // Reading this property stores the reason and the required player level in fields
                // that are never serialized, so those fields are only current after a read.
                this.canNotBeUpgradedReason = model.CanBeUpgraded(this.grade);
                this.requiredPlayerLevel = model.requiredPlayerLevel;
                return this.canNotBeUpgradedReason == 0;
            }
        }

        [NonSerialized]
        [JsonIgnore]
        public int requiredPlayerLevel;
    }
}
