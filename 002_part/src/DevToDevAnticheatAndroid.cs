/*
 * Lazily creates one wrapper around a Java anticheat class and forwards each request to a static
 * Java method. Every request also passes a GameObject name, so the listener object on the Unity
 * side can be reached with the result.
 */
using UnityEngine;

internal class DevToDevAnticheatAndroid
{
	
	private static DevToDevAnticheatAndroid _instance;
	
	/// <summary>
	/// The Java class handle is created with the single instance. It is released only when Dispose
	/// is called.
	/// </summary>
	AndroidJavaClass cls_jni = new AndroidJavaClass("com.devtodev.cheat.DevToDevAnticheatWrapper");
	
	
	public static DevToDevAnticheatAndroid Instance
	{
		get
        {
			if(_instance == null)
            {
				_instance = new DevToDevAnticheatAndroid();
			}
			
			return _instance;
		}
	}

    public void Dispose()
    {
        cls_jni.Dispose();
    }

    public void verifyPaymentWithBase64Receipt(string receipt, string signature, string publicKey, string className)
    {
    	// The Java method is named verifyPayment. Null signature and key arguments are passed
    	// through unchanged.
    	cls_jni.CallStatic("verifyPayment", receipt, signature, publicKey, className);
    }

    public void verifyTime(string className)
    {
    	cls_jni.CallStatic("verifyTime", className);
    }
}
