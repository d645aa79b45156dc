/*
 * Declares an empty public iOS anticheat class with no members.
 */
using UnityEngine;

public class DevToDevAnticheatIOS
{
	
}
