/*
 * Exception type whose logged name the debug manager matches to quit a built game with exit code
 * 1.
 */
using System;

public class WizardsUnrecoverableException : Exception
{
	public WizardsUnrecoverableException(String message) : base(message)
	{
	}
}
