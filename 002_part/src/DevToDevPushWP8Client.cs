/*
 * Lazily creates a single WP8 push client; its init accepts a listener name and does nothing.
 */
using UnityEngine;
internal class DevToDevPushWP8Client
{
	private static DevToDevPushWP8Client _instance;
	
	public static DevToDevPushWP8Client Instance
	{
		get
		{
			if(_instance == null)
			{
				_instance = new DevToDevPushWP8Client();
			}
			
			return _instance;
		}
	}

	public void init(string listenerName){

	}

}
