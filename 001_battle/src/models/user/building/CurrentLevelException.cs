/*
 * Exception type that only passes a message to the base Exception.
 */
using System;

namespace models.user.building
{
	class CurrentLevelException : Exception
	{
		public CurrentLevelException(string message) : base(message)
		{
		} 
	}
}
