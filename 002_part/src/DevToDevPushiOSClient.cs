/*
 * Declares an empty internal iOS push client class with no members.
 */
using UnityEngine;


internal class DevToDevPushiOSClient
{
	                                       
}
