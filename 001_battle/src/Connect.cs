using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// The HTTP request behind RestClient. The request runs in the background; its callbacks run on
/// the main thread inside a frame, polled by a coroutine, as the engine's WWW delivered them.
/// </summary>
public static class Connect
{
	public delegate void SuccessCallback(int statusCode, string responseString);
	public delegate void ErrorCallback(string error_message);

	private static readonly HttpClient httpClient = new HttpClient(new HttpClientHandler
	{
		ServerCertificateCustomValidationCallback = (request, certificate, chain, errors) => Validator(request, certificate, chain, errors)
	});

	/// <summary>
	/// Accepts a server certificate only when it validates without errors.
	/// </summary>
	public static bool Validator(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
	{
		if (sslPolicyErrors == SslPolicyErrors.None)
			return true;

		Debug.LogWarning("Server certificate rejected: " + sslPolicyErrors);
		return false;
	}

	/// <summary>
	/// Posts body when there is one, else gets url. Any HTTP status reaches success with the
	/// response text; only a failed connection reaches error.
	/// </summary>
	public static void Request(string url, byte[] body, Dictionary<string, string> headers, SuccessCallback success, ErrorCallback error)
	{
		var request = new HttpRequestMessage(body == null ? System.Net.Http.HttpMethod.Get : System.Net.Http.HttpMethod.Post, url);
		if (body != null)
			request.Content = new ByteArrayContent(body);

		if (headers != null)
		{
			foreach (var header in headers)
			{
				if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null)
					request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
			}
		}

		CoroutineHandler.StartCoroutine_Static(Deliver(Send(request), success, error));
	}

	private static async Task<KeyValuePair<int, string>> Send(HttpRequestMessage request)
	{
		using (request)
		using (HttpResponseMessage response = await httpClient.SendAsync(request))
		{
			string text = await response.Content.ReadAsStringAsync();
			return new KeyValuePair<int, string>((int)response.StatusCode, text);
		}
	}

	private static IEnumerator Deliver(Task<KeyValuePair<int, string>> task, SuccessCallback success, ErrorCallback error)
	{
		while (!task.IsCompleted)
			yield return null;

		if (task.IsFaulted || task.IsCanceled)
		{
			Exception e = task.Exception != null ? task.Exception.GetBaseException() : null;
			string message = e != null ? e.Message : "request cancelled";
			Debug.LogWarning("Connect failed: " + message);
			if (error != null)
				error(message);
			yield break;
		}

		if (success != null)
			success(task.Result.Key, task.Result.Value);
	}
}
