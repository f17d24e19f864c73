using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// The game's log. Every message goes to the engine's log at once (Debug.Log, LogWarning,
/// LogError). Warnings worth keeping (warnSample), errors, fatal errors, exceptions and errors the
/// engine itself reports (HandleUnityLog) are also batched, and checkBatch appends the batch to
/// the log file under persistentDataPath at most every LOG_UPLOAD_FREQ_SECONDS. While
/// GameConstants.ENABLE_SESSION_LOG is on, SessionLog keeps a timeline of the session's main steps
/// in the session log file, written out by Update (which checkBatch runs).
/// </summary>
public static class GameLog
{
	public static float LOG_UPLOAD_FREQ_SECONDS = 30f;

	private const string LOG_FILE_NAME = "game_log.txt";
	private const string SESSION_LOG_FILE_NAME = "session_log.txt";

	private static readonly List<string> batch = new List<string>();
	private static readonly List<string> sessionEntries = new List<string>();
	private static float lastBatchTime = -1f;
	private static bool sessionLogStarted;

	// Set while GameLog itself writes to the engine's log, so HandleUnityLog does not batch the
	// same message a second time.
	private static bool writing;

	public static void info(object message, string category = null)
	{
		Write(LogType.Log, Format(message, category));
	}

	public static void debug(object message)
	{
		if (Debug.isDebugBuild)
		{
			Write(LogType.Log, Format(message, null));
		}
	}

	public static void warn(object message)
	{
		Write(LogType.Warning, Format(message, null));
	}

	public static void debugWarn(object message)
	{
		if (Debug.isDebugBuild)
		{
			Write(LogType.Warning, Format(message, null));
		}
	}

	/// <summary>
	/// A warning that is also kept in the batch for the log file.
	/// </summary>
	public static void warnSample(object message)
	{
		string text = Format(message, null);
		Write(LogType.Warning, text);
		AddToBatch("WARN", text);
	}

	public static void error(object message)
	{
		string text = Format(message, null);
		Write(LogType.Error, text);
		AddToBatch("ERROR", text);
	}

	/// <summary>
	/// An error the game cannot recover from; logged and batched like error, marked FATAL.
	/// </summary>
	public static void fatal(object message)
	{
		string text = "FATAL: " + Format(message, null);
		Write(LogType.Error, text);
		AddToBatch("FATAL", text);
	}

	public static void exception(Exception e, string category = null)
	{
		string text = Format(e == null ? "null exception" : e.GetType().Name + ": " + e.Message, category);
		Write(LogType.Error, text);
		AddToBatch("EXCEPTION", text + (e != null && e.StackTrace != null ? "\n" + e.StackTrace : string.Empty));
	}

	/// <summary>
	/// Logs message as an error when condition is false.
	/// </summary>
	public static void assert(bool condition, object message)
	{
		if (!condition)
		{
			error("Assertion failed: " + message);
		}
	}

	/// <summary>
	/// Adds a step to the session timeline, stamped with the seconds since the session started.
	/// Does nothing unless GameConstants.ENABLE_SESSION_LOG is on.
	/// </summary>
	public static void SessionLog(string message)
	{
		if (!GameConstants.ENABLE_SESSION_LOG)
		{
			return;
		}
		float sessionTime = Time.realtimeSinceStartup - GameState.SessionStartTime;
		string entry = "[" + sessionTime.ToString("F2") + "] " + message;
		sessionEntries.Add(entry);
		Write(LogType.Log, "SESSION " + entry);
	}

	/// <summary>
	/// The engine's log callback: errors, exceptions and failed assertions the engine reports
	/// (not the ones GameLog wrote itself) join the batch with their stack trace.
	/// </summary>
	public static void HandleUnityLog(string condition, string stackTrace, LogType type)
	{
		if (writing)
		{
			return;
		}
		if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
		{
			AddToBatch(type.ToString().ToUpper(), condition + (string.IsNullOrEmpty(stackTrace) ? string.Empty : "\n" + stackTrace));
		}
	}

	/// <summary>
	/// Writes the session timeline gathered since the last call to the session log file; the file
	/// is started afresh with the first entries of the run.
	/// </summary>
	public static void Update()
	{
		if (sessionEntries.Count == 0)
		{
			return;
		}
		string path = Path.Combine(Application.persistentDataPath, SESSION_LOG_FILE_NAME);
		string text = string.Join("\n", sessionEntries.ToArray()) + "\n";
		sessionEntries.Clear();
		try
		{
			if (sessionLogStarted)
			{
				File.AppendAllText(path, text);
			}
			else
			{
				File.WriteAllText(path, text);
				sessionLogStarted = true;
			}
		}
		catch (Exception e)
		{
			Write(LogType.Warning, "Could not write the session log: " + e.Message);
		}
	}

	/// <summary>
	/// Called every frame: writes out the session timeline and, once LOG_UPLOAD_FREQ_SECONDS have
	/// passed since the last write, appends the batched entries to the log file and empties the
	/// batch.
	/// </summary>
	public static void checkBatch()
	{
		Update();
		float now = Time.realtimeSinceStartup;
		if (lastBatchTime < 0f)
		{
			lastBatchTime = now;
		}
		if (batch.Count == 0 || now - lastBatchTime < LOG_UPLOAD_FREQ_SECONDS)
		{
			return;
		}
		lastBatchTime = now;
		StringBuilder text = new StringBuilder();
		foreach (string entry in batch)
		{
			text.Append(entry).Append('\n');
		}
		batch.Clear();
		try
		{
			File.AppendAllText(Path.Combine(Application.persistentDataPath, LOG_FILE_NAME), text.ToString());
		}
		catch (Exception e)
		{
			Write(LogType.Warning, "Could not write the log file: " + e.Message);
		}
	}

	private static string Format(object message, string category)
	{
		string text = message == null ? "null" : message.ToString();
		return string.IsNullOrEmpty(category) ? text : "[" + category + "] " + text;
	}

	private static void AddToBatch(string level, string text)
	{
		batch.Add(DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss") + " " + level + " " + text);
	}

	private static void Write(LogType type, string text)
	{
		writing = true;
		try
		{
			if (type == LogType.Error)
			{
				Debug.LogError(text);
			}
			else if (type == LogType.Warning)
			{
				Debug.LogWarning(text);
			}
			else
			{
				Debug.Log(text);
			}
		}
		finally
		{
			writing = false;
		}
	}
}
