/*
 * Declares the message sink and the callback shapes for drive listing lines, log text and online
 * status.
 */
using System;

namespace Welsano.Core
	{
	/* VIEWS SEEN FROM FtpToXbox */

	public interface Messages
		{
		void Info(string msg);
		}

	public delegate void Notifier(string[] rootspace);
	public delegate void Logger(string msg);
	public delegate void UpdateStatus(bool online);
	}
