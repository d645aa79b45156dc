using System;
using System.Collections.Generic;
using models.user;
using UnityEngine;

/// <summary>
/// One request to the game's server. A subclass names its path, fills data for a POST body and
/// applies the reply in OnSuccess, which calls back when it is done. Run sends it through
/// RestClient, or hands it to OfflineTutorial when the offline tutorial answers it locally.
/// </summary>
public abstract class CommandBase<T> where T : ResultBase
{
	public delegate bool CheckCallback();
	public delegate void SuccessCallback(T result);
	public delegate void ErrorCallback(RestError error);

	/// <summary>
	/// The request body of a POST command, serialized to JSON as it is when the command is sent.
	/// </summary>
	public object data;

	private CommandMethod method;

	/// <summary>
	/// A silent command reports a failed connection only to its own error callback. Any other
	/// command also opens the server-command-failed window, which can send it again.
	/// </summary>
	private bool silent;

	public CommandBase() : this(CommandMethod.GET, false)
	{
	}

	public CommandBase(bool silent) : this(CommandMethod.GET, silent)
	{
	}

	public CommandBase(CommandMethod method) : this(method, false)
	{
	}

	public CommandBase(CommandMethod method, bool silent)
	{
		this.method = method;
		this.silent = silent;
	}

	protected abstract string GetPath();

	protected abstract void OnSuccess(T result, Action callback);

	/// <summary>
	/// The check runs first and at once; false cancels the command. On success the reply is
	/// applied by OnSuccess before the success callback runs. Errors go to the error callback, or
	/// show their alert when there is none.
	/// </summary>
	public void Run(CheckCallback checkCallback = null, SuccessCallback successCallback = null, ErrorCallback errorCallback = null)
	{
		if (checkCallback != null && !checkCallback())
			return;

		Send(successCallback, errorCallback);
	}

	private void Send(SuccessCallback successCallback, ErrorCallback errorCallback)
	{
		CommandManager.Started(this);

		RestClient.SuccessCallback<T> onResult = result => Apply(result, successCallback, errorCallback);
		RestClient.ErrorCallback onError = error => Fail(error, successCallback, errorCallback);

		if (OfflineTutorial.IsOfflineCommand(this))
		{
			OfflineTutorial.RunCommand<CommandBase<T>, T>(this, onResult);
			return;
		}

		string path = GetPath();
		// The session that AuthCommand opened goes with every request as a query parameter.
		if (!string.IsNullOrEmpty(Server.sessionToken))
			path += (path.Contains("?") ? "&" : "?") + "session=" + Uri.EscapeDataString(Server.sessionToken);

		if (method == CommandMethod.POST)
			CommandManager.client.Post<T>(path, data, onResult, onError);
		else
			CommandManager.client.Get<T>(path, onResult, onError);
	}

	/// <summary>
	/// The server time and the updated metrics of a game reply are taken before OnSuccess, so it
	/// sees both. A command the offline tutorial does not answer gets no result: it goes to the
	/// caller's error callback, if any, as a reply that never came.
	/// </summary>
	private void Apply(T result, SuccessCallback successCallback, ErrorCallback errorCallback)
	{
		CommandManager.Finished(this);

		if (result == null)
		{
			Debug.LogWarning(this + " got no result");
			if (errorCallback != null)
				errorCallback(new RestError() { code = -1, message = this + " got no result" });
			return;
		}

		GameResultBase gameResult = result as GameResultBase;
		if (gameResult != null)
		{
			if (gameResult.time > 0)
				Server.UpdateTimeDifference(gameResult.time);

			MetricsModel metrics = UserModel.Instance.metrics;
			if (gameResult.updatedSimpleMetrics != null)
			{
				foreach (SimpleMetric metric in gameResult.updatedSimpleMetrics)
					metrics[metric.id].value = metric.value;
			}
			if (gameResult.updatedArrayMetrics != null)
			{
				foreach (ArrayMetric metric in gameResult.updatedArrayMetrics)
				{
					if (metric.values == null)
						continue;
					foreach (ArrayMetricValue value in metric.values)
						metrics[metric.id, value.index].value = value.value;
				}
			}
		}

		OnSuccess(result, () =>
		{
			if (successCallback != null)
				successCallback(result);
		});
	}

	private void Fail(RestError error, SuccessCallback successCallback, ErrorCallback errorCallback)
	{
		CommandManager.Finished(this);

		if (error.code == -1 && !silent && null != ConnectionChecker.thisStatic)
		{
			ConnectionChecker.thisStatic.OpenServerCommandFailedWindow(() => Send(successCallback, errorCallback));
		}

		if (errorCallback != null)
			errorCallback(error);
		else
			error.Show();
	}
}
