/*
 * Links the Android push plugin to a Unity GameObject. At Start, DevToDevPushManager passes its
 * GameObject name to the lazily created client. The client reads the current activity's intent
 * and, on the Android UI thread, gives that intent and the name to a Java proxy. The manager's
 * three handlers only log the token, error text or message they receive.
 */
using UnityEngine;

internal class DevToDevPushAndroidClient
{
	private static DevToDevPushAndroidClient _instance;
	
	public static DevToDevPushAndroidClient Instance
	{
		get
        {
			if(_instance == null)
            {
				_instance = new DevToDevPushAndroidClient();
			}
			
			return _instance;
		}
	}

    public void Dispose()
    {
        
    }

	public void init(string listenerName){
		AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");

		AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

		// The intent is read on the calling thread and captured by the closure below.
		AndroidJavaObject intent = currentActivity.Call<AndroidJavaObject>("getIntent");
		// connect runs later on the UI thread, so init returns before the proxy is set up.
		currentActivity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
		                                                              {
			connect(intent, listenerName);



		}));

	}
	private void connect(AndroidJavaObject intent,string listenerName)
	{
		AndroidJavaClass pushProxy = new AndroidJavaClass("com.devtodev.push.unityplugin.PushProxy");
		
		AndroidJavaObject proxy = pushProxy.CallStatic<AndroidJavaObject>("connect",new object[]{intent});
		// The name given to init is stored on the proxy, tying it to that GameObject.
		proxy.Call("setListenerName",new object[]{listenerName});

	}
}

public class DevToDevPushManager : UnityEngine.MonoBehaviour
{

	private void Start()
	{
		string name = gameObject.name;

		DevToDevPushAndroidClient.Instance.init(name);

	}

	void onRegisteredForPushNotifications(string token)
	{
		Debug.Log("Unity onRegisteredForPushNotifications: "+token);
	}
	void onFailedToRegisteredForPushNotifications(string errorString)
	{
		Debug.Log("Unity onFailedToRegisteredForPushNotifications: "+errorString);

	}
	void onPushNotificationsReceived(string messageString)
	{
		Debug.Log("Unity onPushNotificationsReceived: "+messageString);

	}

}
