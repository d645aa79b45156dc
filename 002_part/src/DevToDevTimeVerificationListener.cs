/*
 * CheckTime asks the Android anticheat wrapper to verify the device time, naming this GameObject.
 * onTimeVerified maps the one-letter reply to a status and passes it to onTimeVerifyFinished,
 * which logs it.
 */
using UnityEngine;

public class  DevToDevTimeVerificationListener : MonoBehaviour {

	public void CheckTime()
	{
		DevToDevAnticheatAndroid.Instance.verifyTime(gameObject.name);
	}

	public void onTimeVerifyFinished(DevToDevTimeVerificationStatus status)
	{
		Debug.Log("Verification status"+status);
	}

	private void onTimeVerified(string message)
	{
		DevToDevTimeVerificationStatus status;
		switch (message)
		{
			case "f":
				status = DevToDevTimeVerificationStatus.Forward;
				break;
			case "r":
				status = DevToDevTimeVerificationStatus.Rewind;
				break;
			// Anything other than "f" or "r", including "v", null or unknown codes, counts as
			// Valid.
			case "v":
			default:
				status = DevToDevTimeVerificationStatus.Valid;
				break;
		}
		onTimeVerifyFinished(status);
	}
}

public enum DevToDevTimeVerificationStatus
{
	Valid = 0,
	Forward,
	Rewind
}
