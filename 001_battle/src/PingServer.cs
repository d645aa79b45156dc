/*
 * Keeps a single instance alive across scene loads and, once a session token exists, sends a ping
 * command whenever more than pingInterval seconds of real time have passed since the last ping or
 * the last ResetTimer call.
 */
using UnityEngine;

public class PingServer : MonoBehaviour
{
	public static PingServer instance;
	private float lastPingTime;
	public float pingInterval = 120f;

	public void ResetTimer()
	{
		if (Time.realtimeSinceStartup < 0)
		{
			return;
		}

		lastPingTime = Time.realtimeSinceStartup;
	}

	private void Awake()
	{
		if (null != instance && this != instance)
		{
			Destroy(gameObject);
			return;
		}

		instance = this;
		DontDestroyOnLoad(this);
	}

	private void Update()
	{
		if (Server.sessionToken == null)
		{
			return;
		}

		if (Time.realtimeSinceStartup < 0)
		{
			return;
		}

		if (Time.realtimeSinceStartup - lastPingTime > pingInterval)
		{
			SendPing();
			lastPingTime = Time.realtimeSinceStartup;
		}
	}

	public void SendPing()
	{
		var cmd = new PingCommand();
		cmd.Run(null, null, null);
	}
}
