/*
 * Static logging front end backed by one lazily created NZDebug instance. Each static call checks
 * the level, which is held under a lock, formats the text and sends it either to the NZPlatform
 * delegates (the Unity_ helpers) or to the System_ helpers, which write through the same output
 * delegate and can add stack traces. useUnityLog picks the route on every call. The static
 * constructor sets it to true and picks the prefixes and format strings only once. Warning and
 * Exception skip the level check.
 */
using System;
using System.Diagnostics;
using System.Threading;

using GalraLin.Internal;
using GalraLin.SDK;

namespace GalraLin.Common
{
	/// <summary>
	/// Log 을 출력할 때 사용합니다.
	/// </summary>
	public class NZDebug : NZSingleton<NZDebug>
	{
	private const string TAG = "NZDebug";

	/// <summary>
	/// Read on every log call to choose the Unity_ or System_ route. The static constructor sets it
	/// to true, so the Unity_ route runs unless this is set to false later.
	/// </summary>
	public bool useUnityLog = true;

	/// <summary>
	/// Starts as None in the constructor and is read or written only through level, under _sync.
	/// </summary>
	private NZConfiguration.NZDebugLevel _level;
	private object _sync;

	public NZDebug()
	{
		_level	= NZConfiguration.NZDebugLevel.None;
		_sync	= new object();
	}

    /// <summary>
    /// Runs once, so setting useUnityLog to false later changes the route but keeps the colored
    /// prefixes chosen here.
    /// </summary>
    static NZDebug() {
        Instance.useUnityLog = true;
        if (Instance.useUnityLog) {
            __prefixEnter		= "<color=cyan>[ENTER]</color> ";
            __prefixLeave		= "<color=cyan>[LEAVE]</color> ";
            __prefixCallback	= "<color=cyan>[CALLBACK]</color> ";

            // Callers pass DateTime.Now as {0}, the thread id as {1} and the message as {2}. These
            // formats print only {2}, so the time and thread id never appear.
            __fmtVerbose		= "{2}";
            __fmtDebug			= "{2}";
            __fmtError			= "{2}";
            __fmtWarning		= "{2}";
        } else {
            __prefixEnter		= "[ENTER] ";
            __prefixLeave		= "[LEAVE] ";
            __prefixCallback	= "[CALLBACK] ";

            __fmtVerbose		= "{2}";
            __fmtDebug			= "{2}";
            __fmtError			= "{2}";
            __fmtWarning		= "{2}";
        }
    }

	/// <summary>
	/// 로그 레벨을 가져옵니다.
	/// </summary>
	private NZConfiguration.NZDebugLevel level
	{
		get
		{
			lock (_sync)
			{
				return _level;
			}
		}
		set
		{
			lock (_sync)
			{
				_level = value;
			}
		}
	}

		
		private void			AddBufferedLog(string log)
		{
			
		}

	/// <summary>
	/// Log-type entries keep only the message. Every other LogType also keeps its stack trace.
	/// </summary>
	private void __UnityLogCallback(string condition, string stackTrace, LogType type)
	{
		AddBufferedLog(condition);
		if (type != LogType.Log)
		{
			AddBufferedLog(stackTrace);
		}
	}

	/// <summary>
	/// Each Unity_ helper calls its NZPlatform delegate only when it is set, so an unset delegate
	/// drops the message silently.
	/// </summary>
	private void Unity_Log(string log)
	{
	if (NZPlatform.LogOutput != null)	NZPlatform.LogOutput(log);
	}
	private void Unity_LogDebug(string log)
	{
	if (NZPlatform.LogDebug != null)	NZPlatform.LogDebug(log);
	}
	private void Unity_LogWarning(string log)
	{
	if (NZPlatform.LogWarning != null)	NZPlatform.LogWarning(log);
	}
	private void Unity_LogError(string log)
	{
	if (NZPlatform.LogError != null)	NZPlatform.LogError(log);
	}
	private void Unity_LogException(Exception e)
	{
	if (NZPlatform.LogException != null)	NZPlatform.LogException(e);
	}

	/// <summary>
	/// Warnings, errors and exceptions on the System_ route all end up here, so they use the same
	/// LogOutput delegate as plain logs.
	/// </summary>
	private void System_Log(string log)
	{
	if (NZPlatform.LogOutput != null)	NZPlatform.LogOutput(log);
	AddBufferedLog(log);
	}
	private void System_LogWarning(string log)
	{
		System_Log(log);
	}
	private void System_LogError(string log)
	{
		try
		{
			System_Log(log);
			// Frame 0 is PrintStackTrace, 1 is System_LogError and 2 is Error. Skipping 3 starts
			// the trace at Error's caller, as long as no frame is inlined.
			PrintStackTrace(3);
		}
		catch (Exception e)
		{
			System_Log(e.ToString());
			// A skip of 0 also keeps PrintStackTrace's own frame.
			PrintStackTrace(0); //include all frames
		}
	}
	private void System_LogException(Exception e)
	{
		try
		{
			System_Log(e.ToString());
		}
		catch (Exception e2)
		{
			System_Log(e2.ToString());
			PrintStackTrace(0);
		}
	}

	private void PrintStackTrace(int skipFrames)
	{
		// Passing true asks for file names and line numbers. Without debug symbols these come back
		// null and 0.
		StackTrace trace = new StackTrace(skipFrames, true);
		string indent = "    ";
		for (int i = 0; i < trace.FrameCount; ++i)
		{
			StackFrame frame = trace.GetFrame(i);
			// Each frame is written as its own indented System_Log line.
			System_Log(string.Format(indent + " at {0} in {1}:{2}", frame.GetMethod(), frame.GetFileName(), frame.GetFileLineNumber()));
		}
	}

	#region Static methods

	/// <summary>
	/// 로그 레벨을 가져오거나 설정합니다.
	/// </summary>
	public static NZConfiguration.NZDebugLevel logLevel
	{
		get
		{
			return Instance.level;
		}
		set
		{
			Instance.level = value;
		}
	}
    
    private static string __prefixEnter;
    private static string __prefixLeave;
    private static string __prefixCallback;

    private static string __fmtVerbose;
    private static string __fmtDebug;
    private static string __fmtError;
    private static string __fmtWarning;

	/// <summary>
	/// enter message 를 출력합니다.
	/// </summary>
	/// <param name="method"></param>
	public static void Enter(string method)
	{
		// Enter, Leave and Callback all log through Verbose, so the level check at Verbose filters
		// them.
		Verbose(__prefixEnter + method);
	}
	/// <summary>
	/// enter message 를 출력합니다.
	/// </summary>
	/// <param name="method"></param>
	/// <param name="messages"></param>
	public static void Enter(string method, string messages)
	{
		// Joins the parts with " - " and reuses the one-argument form. Enter("Login", "id=3") logs
		// the Enter prefix followed by "Login - id=3".
		Enter(method + " - " + messages);
	}

	/// <summary>
	/// leave message 를 출력합니다.
	/// </summary>
	/// <param name="method"></param>
	public static void Leave(string method)
	{
		Verbose(__prefixLeave + method);
	}
	/// <summary>
	/// leave message 를 출력합니다.
	/// </summary>
	/// <param name="method"></param>
	/// <param name="messages"></param>
	public static void Leave(string method, string messages)
	{
		Leave(method + " - " + messages);
	}

	/// <summary>
	/// callback message 를 출력합니다.
	/// </summary>
	/// <param name="method"></param>
	public static void Callback(string method)
	{
		Verbose(__prefixCallback + method);
	}
	/// <summary>
	/// callback message 를 출력합니다.
	/// </summary>
	/// <param name="method"></param>
	/// <param name="messages"></param>
	public static void Callback(string method, string messages)
	{
		Callback(method + " - " + messages);
	}

	/// <summary>
	/// verbose message 를 출력합니다.
	/// </summary>
	/// <param name="log"></param>
	public static void Verbose(string log)
	{
		// A method logs only when logLevel is at or below its own enum value. Setting logLevel
		// above Verbose's value silences Verbose, Enter, Leave and Callback.
		if (logLevel <= NZConfiguration.NZDebugLevel.Verbose)
		{
			if (Instance.useUnityLog)	Instance.Unity_Log(string.Format(__fmtVerbose, DateTime.Now, Thread.CurrentThread.ManagedThreadId, log));
			else						Instance.System_Log(string.Format(__fmtVerbose, DateTime.Now, Thread.CurrentThread.ManagedThreadId, log));
		}
	}
	/// <summary>
	/// debug message 를 출력합니다.
	/// </summary>
	/// <param name="log"></param>
	public static void Debug(string log)
	{
		if (logLevel <= NZConfiguration.NZDebugLevel.Debug)
		{
			if (Instance.useUnityLog)	Instance.Unity_LogDebug(string.Format(__fmtDebug, DateTime.Now, Thread.CurrentThread.ManagedThreadId, log));
			else						Instance.System_Log(string.Format(__fmtDebug, DateTime.Now, Thread.CurrentThread.ManagedThreadId, log));
		}
	}
	/// <summary>
	/// error message 를 출력합니다.
	/// </summary>
	/// <param name="log"></param>
	public static void Error(string log)
	{
		if (logLevel <= NZConfiguration.NZDebugLevel.Error)
		{
			if (Instance.useUnityLog)	Instance.Unity_LogError(string.Format(__fmtError, DateTime.Now, Thread.CurrentThread.ManagedThreadId, log));
			else						Instance.System_LogError(string.Format(__fmtError, DateTime.Now, Thread.CurrentThread.ManagedThreadId, log));
		}
	}
	/// <summary>
	/// warning message 를 출력합니다.
	/// </summary>
	/// <param name="log"></param>
	public static void Warning(string log)
	{
		// There is no level check, so warnings are written at every logLevel.
		if (Instance.useUnityLog)	Instance.Unity_LogWarning(string.Format(__fmtWarning, DateTime.Now, Thread.CurrentThread.ManagedThreadId, log));
		else						Instance.System_LogWarning(string.Format(__fmtWarning, DateTime.Now, Thread.CurrentThread.ManagedThreadId, log));
	}

	/// <summary>
	/// exception message 를 출력합니다.
	/// </summary>
	/// <param name="e"></param>
	public static void Exception(Exception e)
	{
		if (Instance.useUnityLog)	Instance.Unity_LogException(e);
		else						Instance.System_LogException(e);
	}

	/// <summary>
	/// 로그를 파일로 저장합니다.
	/// </summary>
	/// <param name="filePath"></param>
	public static void SaveBufferedLogs(string filePath)
	{
		// A null or empty path returns silently. Any other path only logs a warning, and no file
		// is written.
		if (string.IsNullOrEmpty(filePath)) return;

		Warning("log buffereing disabled");
		return;
	}

	private const int MAX_LINES = 200;
	#endregion Static methods
	}
}
