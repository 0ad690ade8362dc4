/*
 * An exception that records which command failed and exposes it through Command.
 */
using System;

namespace TaldaVo.Squid
{
	public class SquidCommandFailedException : Exception
	{
		public SquidCommandFailedException(SquidCommand command)
		{
			Command = command;
		}

		public SquidCommand Command { get; private set; }
	}
}
