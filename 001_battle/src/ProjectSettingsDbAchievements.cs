using models.content;
using models.user;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Reads the achievement content (AchievementModel) against the player's metrics and claimed
/// achievements, and tells for each achievement group which level to show and how.
/// </summary>
public static class ProjectSettingsDbAchievements
{
	/// <summary>
	/// Display.type values: the reward can be claimed, the metric is still short of the level, or
	/// every level of the group is claimed.
	/// </summary>
	public static class DisplayType
	{
		public const int AVAILABLE_TO_REWARD = 0;
		public const int PROGRESS = 1;
		public const int DONE = 2;
	}

	/// <summary>
	/// One achievement group as shown: the level model, the player's metric for it and its
	/// DisplayType.
	/// </summary>
	public class Display
	{
		public AchievementModel model;
		public int metric;
		public int type;
	}

	/// <summary>
	/// Metric types of each window tab, in tab order: battles, town, social.
	/// </summary>
	private static readonly int[][] tabMetricTypes = {
		new[] { MetricType.unit_played, MetricType.pvp_won, MetricType.pvp_res, MetricType.pvp_def, MetricType.pvp_kills, MetricType.pvp_rating,
			MetricType.pve_won, MetricType.pve_res, MetricType.pve_stars, MetricType.pve_stars_all, MetricType.spell_cast, MetricType.pvp_deflose, MetricType.spawn_units },
		new[] { MetricType.building_level, MetricType.building_unlocked, MetricType.city_res, MetricType.production_level, MetricType.unit_upgraded,
			MetricType.spell_upgraded, MetricType.crystal_res, MetricType.towers_builded, MetricType.waves_set, MetricType.max_wave_grade, MetricType.free_stat_reset },
		new[] { MetricType.fb_link, MetricType.tw_link, MetricType.donated, MetricType.tutorial, MetricType.fb_like },
	};

	/// <summary>
	/// The achievement group ids listed in each tab, taken from the content by metric type.
	/// </summary>
	public static List<int>[] tabs
	{
		get
		{
			var result = new List<int>[tabMetricTypes.Length];
			for (int i = 0; i < tabMetricTypes.Length; ++i)
			{
				result[i] = AchievementModel.GetAll()
					.Where(x => tabMetricTypes[i].Contains(x.metricType))
					.Select(x => x.achievementGroup).Distinct().OrderBy(x => x).ToList();
			}
			return result;
		}
	}

	/// <summary>
	/// The player's value of a metric. An array metric read without an index gives the sum of its
	/// values.
	/// </summary>
	public static int GetMetric(int metricType, int? metricIndex = null)
	{
		var metrics = UserModel.Instance.metrics;
		if (metricIndex != null)
			return metrics[metricType, metricIndex.Value].value;
		if (!MetricType.IsArray(metricType))
			return metrics[metricType].value;
		int sum = 0;
		foreach (var metric in metrics.arrayMetrics.Where(x => x.id == metricType))
			sum += metric.values.Sum(x => x.value);
		return sum;
	}

	/// <summary>
	/// The first unclaimed level of the group: claimable once the metric reaches its value, in
	/// progress before that. With every level claimed, the last level shows as done.
	/// </summary>
	public static Display GetRelevantDisplay(int groupId)
	{
		var claimed = UserModel.Instance.progress.claimedAchievements;
		var levels = GetGroupLevels(groupId);
		var model = levels.FirstOrDefault(x => !claimed.Contains(x.achievementId));
		if (model == null)
		{
			model = levels.Last();
			return new Display { model = model, metric = GetMetric(model.metricType, model.metricIndex), type = DisplayType.DONE };
		}
		int metric = GetMetric(model.metricType, model.metricIndex);
		return new Display { model = model, metric = metric, type = metric >= model.metricValue ? DisplayType.AVAILABLE_TO_REWARD : DisplayType.PROGRESS };
	}

	/// <summary>
	/// The relevant display of every group, in group order, split by type.
	/// </summary>
	public static void GetListsToDisplay(out List<Display> achievements, out List<Display> progresses, out List<Display> dones)
	{
		achievements = new List<Display>();
		progresses = new List<Display>();
		dones = new List<Display>();
		foreach (int groupId in AchievementModel.GetAll().Select(x => x.achievementGroup).Distinct().OrderBy(x => x))
		{
			var display = GetRelevantDisplay(groupId);
			if (display.type == DisplayType.AVAILABLE_TO_REWARD)
				achievements.Add(display);
			else if (display.type == DisplayType.PROGRESS)
				progresses.Add(display);
			else
				dones.Add(display);
		}
	}

	/// <summary>
	/// The achievements whose reward the player can claim now, one per group.
	/// </summary>
	public static List<AchievementModel> GetListToClaim()
	{
		List<Display> achievements, progresses, dones;
		GetListsToDisplay(out achievements, out progresses, out dones);
		return achievements.Select(x => x.model).ToList();
	}

	/// <summary>
	/// For a player's achievement ids (a profile), the highest level reached in each group: done
	/// when it is the group's last level, otherwise reached (AVAILABLE_TO_REWARD), with its metric
	/// value.
	/// </summary>
	public static List<Display> GetDisplaysForAchievementIds(int[] achievementIds)
	{
		var result = new List<Display>();
		var reached = AchievementModel.GetAll().Where(x => achievementIds.Contains(x.achievementId));
		foreach (var group in reached.GroupBy(x => x.achievementGroup).OrderBy(x => x.Key))
		{
			var model = group.OrderBy(x => x.levelId).Last();
			bool last = GetGroupLevels(group.Key).Last() == model;
			result.Add(new Display { model = model, metric = model.metricValue, type = last ? DisplayType.DONE : DisplayType.AVAILABLE_TO_REWARD });
		}
		return result;
	}

	private static List<AchievementModel> GetGroupLevels(int groupId)
	{
		return AchievementModel.GetAll().Where(x => x.achievementGroup == groupId).OrderBy(x => x.levelId).ToList();
	}
}
