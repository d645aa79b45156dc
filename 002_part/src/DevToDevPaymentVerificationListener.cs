/*
 * A component that starts receipt verification through the Android anticheat wrapper, passing its
 * own GameObject name. onPaymentVerified maps a one-letter result code to a status and hands it to
 * onPaymentVerifyFinished, which only logs it.
 */
using UnityEngine;

public class DevToDevPaymentVerificationListener : MonoBehaviour {
	
	public void VerifyPaymentWithBase64Receipt(string receipt, string signature = null, string publicKey = null)
	{

		DevToDevAnticheatAndroid.Instance.verifyPaymentWithBase64Receipt(receipt, signature, publicKey, gameObject.name);
	}
	
	public void onPaymentVerifyFinished(DevToDevReceiptVerificationStatus status)
	{
		Debug.Log("Verification status"+status);
	}
	

	private void onPaymentVerified(string message)
	{
		DevToDevReceiptVerificationStatus status;
		switch (message) {
			case "v":
				status = DevToDevReceiptVerificationStatus.Valid;
				break;
			case "n":
				status = DevToDevReceiptVerificationStatus.Invalid;
				break;
			case "i":
				status = DevToDevReceiptVerificationStatus.InternalError;
				break;
			case "s":
				status = DevToDevReceiptVerificationStatus.Sanbox;
				break;
			case "e":
				status = DevToDevReceiptVerificationStatus.ServerError;
				break;
			// Any other code, including null, is treated the same as "i".
			default:
				status = DevToDevReceiptVerificationStatus.InternalError;
				break;
		}
		onPaymentVerifyFinished(status);
	}
}



/// <summary>
/// Verification outcomes, numbered from Valid = 0 in declaration order.
/// </summary>
public enum DevToDevReceiptVerificationStatus {
	Valid = 0,
	Invalid,
	InternalError,
	Sanbox,
	ServerError
}
