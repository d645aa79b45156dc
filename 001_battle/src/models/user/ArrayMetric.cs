/*
 * Defines the shapes of the user's metric counters and the ids that name them. An ArrayMetric
 * groups several ArrayMetricValue entries under one metric id, and each entry is told apart by its
 * index. MetricType lists the numeric ids used as that key. IsArray reports which ids are kept per
 * index rather than as a single number: it returns true for exactly ten of the twenty-nine ids and
 * false for any other value, including ids not declared here.
 */
namespace models.user
{
    public class ArrayMetric
    {
        public int id;
        /// <summary>
        /// One entry per index; MetricsModel scans this list linearly and appends a new entry when
        /// an index is missing.
        /// </summary>
        public System.Collections.Generic.List<ArrayMetricValue> values;
    }

    public class ArrayMetricValue
    {
        public int index; //metric index
        public int value;
    }

    public static class MetricType
    {
        public const int building_level = 1;
        public const int building_unlocked = 2;
        public const int unit_played = 3;
        public const int pvp_won = 4;
        public const int pvp_res = 5;
        public const int pvp_def = 6;
        public const int pvp_kills = 7;
        public const int pvp_rating = 8;
        public const int pve_won = 9;
        public const int city_res = 10;
        public const int pve_res = 11;
        public const int pve_stars = 12;
        public const int pve_stars_all = 13;
        public const int production_level = 14;
        public const int spell_cast = 15;
        public const int unit_upgraded = 16;
        public const int spell_upgraded = 17;
        public const int crystal_res = 18;
        public const int pvp_deflose = 19;
        public const int towers_builded = 20;
        public const int waves_set = 21;
        public const int max_wave_grade = 22;
        public const int spawn_units = 23;
        public const int fb_link = 24;
        public const int tw_link = 25;
        public const int donated = 26;
        public const int tutorial = 27;
        public const int fb_like = 28;
        public const int free_stat_reset = 29;

        /// <summary>
        /// Case labels fall through to a shared true, so pvp_res (5) gives true while pvp_won (4)
        /// reaches default and gives false.
        /// </summary>
        public static bool IsArray(int metricType)
        {
            switch (metricType)
            {
                case MetricType.building_level:
                case MetricType.building_unlocked:
                case MetricType.unit_played:
                case MetricType.pvp_res:
                case MetricType.city_res:
                case MetricType.pve_stars:
                case MetricType.production_level:
                case MetricType.unit_upgraded:
                case MetricType.spawn_units:
                case MetricType.free_stat_reset:
                    return true;
                default:
                    return false;
            }
        }
    }
}
