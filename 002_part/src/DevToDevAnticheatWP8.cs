/*
 * Declares an empty internal WP8 anticheat class with no members.
 */
using UnityEngine;

internal class DevToDevAnticheatWP8
{
	
}
