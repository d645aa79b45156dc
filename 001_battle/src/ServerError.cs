/*
 * Maps numeric error codes to English messages for display. The static constructor fills the
 * dictionary once, before the class is first used, and GetErrorMessage looks codes up in it. Codes
 * are grouped in hundreds by feature area, such as the 100s for login and social linking, the 400s
 * for units and the 1000s for the queue.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class ServerError
{
	/// <summary>
	/// Static field initializers run before the static constructor body. As a result, the null
	/// assigned to the dictionary field is replaced here before any call to GetErrorMessage can
	/// read it.
	/// </summary>
	static ServerError()
	{
		// Some codes share the same text, for example 156 and 171, 172 and 173, and 176 and 309,
		// so a message alone does not identify its code. The numbering also has gaps, such as 301,
		// 305, 306 and 310, which fall through to the generic message.
		errorMessageForErrorCodeMapping = new Dictionary<int, string> {

			// Login
			{100, "Invalid auth token"},
			{101, "This name already taken"},
			{102, "You already set the name"},
			{103, "You must choose name"},
			{104, "Invalid session token"},
			{105, "You are already active from another device"},

			// Money
			{111, "Insufficient resources"},
			{112, "Bank is temporarily closed"},
			{113, "1 transaction per user (beta restriction)"}, 
			{114, "Payment verification failed"},
			
			// Unit
			{120, "Can't buy locked unit"},
			{121, "Can't skip levels"},
			
			// Value
			{130, "Can't have so much"},
			{131, "Can't be 0"},
			
			// Buildings
			{132, "Can't collect if there is no mine or storage"},
			{133, "Can't collect if mine is empty"},
			{134, "Can't collect if storage is full"},
			{135, "Can't collect while upgrade in proccess"},

			// Opponents
			{140, "You should search enemies first"},
			{141, "You can't go next more"},
			{142, "Couldn't find an enemy; this is abnormal situation"},
			{143, "You should list enemies in order"},
			{144, "There is no enemies at all; vsem peace, patsani!"},

			// Social
			{150, "Couldn't get long-lived token"},
			{151, "Couldn't get token info"},
			{152, "Token is invalid"},
			{153, "Token is for another user"},
			{154, "Need to supply new token"},
			{155, "No user is associated with this token"},
			{156, "Already linked to another user"},
			{157, "Before linking new FB you must unlink current FB"},

			{170, "Invalid Twitter token"},
			{171, "Already linked to another user"},
			{172, "No user is associated with this token"},
			{173, "No user is associated with this token"},
			
			{174, "Invalid Google token"},
			{175, "Invalid name"},

			// Common
			{176, "Can't execute this action while upgrading still in proccess"},
			{177, "Can't claim gift"},

			// Coliseum
			{200, "Hire some units by tapping on the arena"},
			{201, "enemyUnits should not be empty"},
			{203, "invalid battleId"},

			// Tutorial
			{210, "This is not tutorial level"},
			{211, "This is tutorial level is already passed"},
			{212, "You must choose enemy before you'll be able to start battle"},
			{213, "Can't change enemy"},
			{214, "Invalid battle"},
			{215, "Can't revenge"},

			// Buildings
			{300, "Invalid building type"},
			{302, "This building can't be upgraded"},
			{303, "You already have last grade"},
			{304, "You can't upgrade if nothing was built"},

			{307, "Not all grade levels properly described in the model"},
			{308, "You can't skip grades"},
			{309, "Can't execute this action while upgrading still in proccess"},
			{311, "Upgrade of this building is already finished"},

			{312, "You need to raise your player level before you'll be able to upgrade"},
			{313, "You need to upgrade your castle before you'll be able to upgrade this building"},
			{314, "You need to complete mission before you'll be able to upgrade this building"},

			// Units
			{400, "Invalid unit type"},
			{401, "Can't buy locked unit"},
			{402, "You can't skip grades"},
			{403, "Need to raise player level"},
			{404, "Invalid unit stat"},
			
			// Waves
			{500, "Invalid wave"},
			{501, "Morale limit exceeded"},
			{502, "You can't skip grades"},
			{503, "You already have last grade"},
			
			// Spells
			{600, "Invalid spell"},
			{601, "Can't do this with yet unlocked spell"},
			{602, "You can't skip grades"},
			{603, "Need to raise player level"},
			
			// Tower
			{700, "Invalid tower slot"},
			{701, "You must destroy tower before you'll be able to build new"},
			{702, "You need to upgrade workshop"},
			
			// Achievements
			{800, "Invalid achievement"},
			{801, "You must fulfill requirements for this achievement"},
			
			// Defense
			{900, "Invalid defense"},
			{901, "Tower limit is reached"},
			{902, "Can't place tower there"},
			
			// Queue
			{1001, "No actions"},
			{1002, "Queue is full"},
		};
	}

	/// <summary>
	/// Uses TryGetValue, so a code that is not listed, such as 202, returns a generic message
	/// with the code instead of throwing.
	/// </summary>
	public static string GetErrorMessage(int errorCode)
	{
		string message;
		if (errorMessageForErrorCodeMapping.TryGetValue(errorCode, out message))
			return message;
		// For example, code 999 yields the text Unknown error 999.
		return "Unknown error " + errorCode;
	}

	/// <summary>
	/// Written only by the static constructor; no member adds or removes entries afterwards, so
	/// lookups see a fixed set of codes.
	/// </summary>
	private static Dictionary<int, string> errorMessageForErrorCodeMapping = null;
}
