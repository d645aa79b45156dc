/*
 * Holds static client state for server calls: a persisted login token, a per-user session token
 * created on demand, and an averaged offset between the local clock and server time.
 * UpdateTimeDifference must be fed server timestamps before Now and Today shift toward server
 * time. Until then the offset is 0 and they equal local time.
 */
using System;
using System.Text;
using models.user;
using UnityEngine;
using System.Security.Cryptography;

using System.Linq;

public class Server
{
	public static string sessionToken;

	#region Session Token
	public static string token
	{
		get
		{
			return _token;
		}
		set 
		{
			_token = value;
			PlayerPrefs.SetString("token", value);
		}
	}

	/// <summary>
	/// Read from PlayerPrefs once when the class initializes; the token setter writes changes back.
	/// </summary>
	private static string _token = PlayerPrefs.GetString("token", null);
	
	public static string userSessionToken
	{
		get
		{
			// A missing or empty token triggers generation. Each of 16 random bytes becomes two
			// lowercase hex digits, giving a 32-character string. It is assigned through the
			// setter, so it is saved and battleWinCount resets to 0.
			if(string.IsNullOrEmpty(_userSessionToken))
			{
				byte[] hash = new byte[16];
				var rng = new RNGCryptoServiceProvider();
				rng.GetBytes(hash);

				var sb = new StringBuilder();
				foreach (byte hashByte in hash)
				{
					sb.Append(hashByte.ToString("x2"));
				}

				userSessionToken = sb.ToString();

			}

			return _userSessionToken;
		}
		set 
		{
			_userSessionToken = value;
			PlayerPrefs.SetString("userSessionToken", value);
			ProjectSettingsUser.battleWinCount = 0;

		}
	}
	
	private static string _userSessionToken = PlayerPrefs.GetString("userSessionToken", null);
	
	public static string openUdid
	{
		get
		{
			return PlayerPrefs.GetString("device_id", null);
		}
	}
	
	#endregion

	
	#region Utility
	private static bool ShouldUpdateContent(long toVersion)
	{
		return ContentModel.contentVersion < toVersion;
	}
	
	private static FixedSizedQueue<long> timeDifferenceQueue = new FixedSizedQueue<long>(10);
	private static long timeDifference;

	public static void UpdateTimeDifference(long serverTime)
	{
		// Positive when the local clock is ahead. For example, local 1000 ms against server 900 ms
		// gives 100, which Now then subtracts.
		var currentTimeDifference = (long)(LocalNow - serverTime);
		
		timeDifferenceQueue.Enqueue(currentTimeDifference);

		var itemsCount = 0;
		long all = 0;

		foreach(var item in timeDifferenceQueue)
		{
			all += item;
			itemsCount++;
		}
		
		// Integer mean of the values the queue yields, truncated toward zero.
		timeDifference = all / itemsCount;
	}

	public static void UpdateContent(long toVersion)
	{
		UpdateContent (toVersion, null);
	}
	
	public static void UpdateContent(long toVersion, Action callback)
	{
		var updateContentCommand = new UpdateContentCommand();
		updateContentCommand.Run(() => 
		{
			// Returns true only when the local content version is older than toVersion. Otherwise
			// the callback runs right here.
			if(ShouldUpdateContent(toVersion))
			{
				return true;
			}
			
			if (callback != null)
				callback();
			
			return false;
		},
		result =>
		{
			if (callback != null)
				callback();
		}, null);
	}

	public static long LocalNow
	{
		get
		{
			return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
		}
	}

	public static long LocalToday
	{
		get
		{
			return (long)(DateTime.UtcNow.Date - new DateTime(1970, 1, 1)).TotalMilliseconds;
		}
	}
	
	public static long Today
	{
		get
		{
			return LocalToday - timeDifference;
		}
	}

	public static long Now
	{
		get
		{
			return LocalNow - timeDifference;
		}
	}
	#endregion
}
