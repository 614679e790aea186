/*
 * Defines the exception type for this application's errors, carrying a message and optionally the
 * exception that caused it.
 */
using System;

namespace EasyFirewall.Model.Exceptions;

internal class EasyFirewallException : Exception
{
	public EasyFirewallException(string message)
		: base(message)
	{
	}

	public EasyFirewallException(string message, Exception innerException)
		: base(message, innerException)
	{
	}
}
