using System;

/// <summary>
/// Thrown where the client meets a state that must never happen, such as content versions that
/// do not match.
/// </summary>
public class WhyOnEarthException : Exception
{
	public WhyOnEarthException(string message) : base(message)
	{
	}
}
