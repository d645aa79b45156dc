/*
 * Sets the player's name, which is sent in the path. The POST body carries a snapshot of current
 * state: the five wallet balances, defense objects and waves, selected metrics, and the star
 * counts of two missions. On success the server's name and season end time are stored.
 */
using models.user;
using models.user.defense;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

public class NameCommand : CommandBase<NameResult>
{
	public string name;

	/// <summary>
	/// The body is built here, so the wallet numbers are read when the command is created, not when
	/// it is sent.
	/// </summary>
	public NameCommand(string name) : base(CommandMethod.POST)
	{
		this.name = name;
		models.user.UserModel i = models.user.UserModel.Instance;
		var nameData = new NameData();
		var nameData1 = new NameData.Wallet();
		NameData.Wallet wallet = nameData1;
		WalletModel walletModel = i.wallet;
		wallet.gold = walletModel.gold;
		WalletModel walletModel1 = i.wallet;
		wallet.food = walletModel1.food;
		WalletModel walletModel2 = i.wallet;
		wallet.wood = walletModel2.wood;
		WalletModel walletModel3 = i.wallet;
		wallet.stone = walletModel3.stone;
		WalletModel walletModel4 = i.wallet;
		wallet.crystal = walletModel4.crystal;
		nameData.wallet = wallet;
		nameData.objects = i.defense2.objects;
		nameData.waves = i.defense2.waves;
		// Simple metrics are taken by index 18, 9, 11, 4 and 7, in that order.
		MetricsModel nameData2 = new MetricsModel();
		nameData2.simpleMetrics.Add(i.metrics[18]);
		nameData2.simpleMetrics.Add(i.metrics[9]);
		nameData2.simpleMetrics.Add(i.metrics[11]);
		nameData2.simpleMetrics.Add(i.metrics[4]);
		nameData2.simpleMetrics.Add(i.metrics[7]);
		// Each array metric keeps its id and only the listed entries: id 23 sends entries 1 to 3,
		// id 10 sends entries 0 to 3, and id 5 sends entries 0, 2 and 3.
		var arrayMetric = new ArrayMetric();
		arrayMetric.id = 23;
		arrayMetric.values = new List<ArrayMetricValue>();
		ArrayMetric arrayMetric1 = arrayMetric;
		arrayMetric1.values.Add(i.metrics[23, 1]);
		arrayMetric1.values.Add(i.metrics[23, 2]);
		arrayMetric1.values.Add(i.metrics[23, 3]);
		nameData2.arrayMetrics.Add(arrayMetric1);
		var arrayMetric2 = new ArrayMetric();
		arrayMetric2.id = 10;
		arrayMetric2.values = new List<ArrayMetricValue>();
		ArrayMetric arrayMetric3 = arrayMetric2;
		arrayMetric3.values.Add(i.metrics[10, 0]);
		arrayMetric3.values.Add(i.metrics[10, 1]);
		arrayMetric3.values.Add(i.metrics[10, 2]);
		arrayMetric3.values.Add(i.metrics[10, 3]);
		nameData2.arrayMetrics.Add(arrayMetric3);
		var arrayMetric4 = new ArrayMetric();
		arrayMetric4.id = 5;
		arrayMetric4.values = new List<ArrayMetricValue>();
		ArrayMetric arrayMetric5 = arrayMetric4;
		arrayMetric5.values.Add(i.metrics[5, 0]);
		arrayMetric5.values.Add(i.metrics[5, 2]);
		arrayMetric5.values.Add(i.metrics[5, 3]);
		nameData2.arrayMetrics.Add(arrayMetric5);
		nameData.metrics = nameData2;
		var nameDatum = new int[2];
		var missionInfoArray = new MissionInfo[2];
		// Only missions 2 and 3 are sent, as a two-element star array in that order.
		// GetMissionInfo must return a value for both, since starsCount is read directly.
		missionInfoArray[0] = i.GetMissionInfo(2);
		missionInfoArray[1] = i.GetMissionInfo(3);
		MissionInfo[] missionInfoArray1 = missionInfoArray;
		nameDatum[0] = missionInfoArray1[0].starsCount;
		nameDatum[1] = missionInfoArray1[1].starsCount;
		nameData.stars = nameDatum;
		data = nameData;
	}

	protected override string GetPath()
	{
		return "/name/" + this.name;
	}

	/// <summary>
	/// userModel.name comes from the reply, not from this.name.
	/// </summary>
	protected override void OnSuccess(NameResult result, Action callback)
	{
		Server.UpdateContent(result.contentVersion);
		models.user.UserModel userModel = models.user.UserModel.Instance;
		userModel.name = result.name;
		userModel.seasonEndTime = result.seasonEndTime;
		callback();
	}

	/// <summary>
	/// Request body shape; the nested Wallet holds the five integer balances.
	/// </summary>
	private class NameData
	{
		public NameData.Wallet wallet;

		public DefenseNodeModel[] objects;

		public List<Wave> waves;

		public models.user.MetricsModel metrics;

		public int[] stars;

		public NameData()
		{
		}

		public class Wallet
		{
			public int gold;

			public int food;

			public int wood;

			public int stone;

			public int crystal;

			public Wallet()
			{
			}
		}
	}
}
