/*
 * Two log kinds: plain log entries and exception entries.
 */
using System;

namespace GalraLin.Common {
	internal enum LogType {
		Log,
		Exception,
	}
}
