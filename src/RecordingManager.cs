/*
 * Tracks whether a screen recording is waiting to be shared and relays start results to a stored
 * callback, logging every event and request with a [REPLAYKIT] tag.
 * IsRecordingFunctionalityAvailable always reports false, and BeginRecording calls back at once
 * without starting anything.
 */
using UnityEngine;
using MiniJSON;

public class RecordingManager {
	public RecordingManager() {
	}

	public void Init() {
		GameLog.warn ("[REPLAYKIT] Initting");
	}
	public void Clear() {
		
	}
	public void OnRecordingStarted() {
		GameLog.warn ("[REPLAYKIT] Recording started!");
		// Success and failure both fire the stored callback once and then clear it, so a caller
		// waiting on the start resumes either way.
		if (m_RecordStartCallback != null) {
			m_RecordStartCallback();
			m_RecordStartCallback = null;
		}
	}
	public void OnRecordingFailedToStart(string reason) {
		GameLog.warn ("[REPLAYKIT] Recording failed to start " + reason);
		if (m_RecordStartCallback != null) {
			m_RecordStartCallback();
			m_RecordStartCallback = null;
		}
	}
	public void OnRecordingFailedToStopEvent(string reason) {
		GameLog.warn ("[REPLAYKIT] Recording failed to stop " + reason);
	}
	public void OnRecordingStopped()
	{
		GameLog.warn ("[REPLAYKIT] Recording stopped!");
		m_HasRecordingAvailable = true;
	}
	public bool IsRecordingFunctionalityAvailable {
		get { return false; }
	}

	/// <summary>
	/// Clears any pending recording before calling back; the callback is not stored in
	/// m_RecordStartCallback.
	/// </summary>
	public void BeginRecording(Callback callback) {
		GameLog.warn ("[REPLAYKIT] Begin recording requested ");
		m_HasRecordingAvailable = false;
		callback();
	}

	public bool HasPendingRecordingAvailable {
		get { return m_HasRecordingAvailable; }
	}

	public void PromptShare() {
		GameLog.warn ("[REPLAYKIT] Prompting Share! " + m_HasRecordingAvailable);
		m_HasRecordingAvailable = false;
	}

	public void StopRecording() {
		GameLog.warn ("[REPLAYKIT] Stopping Recording! " + m_HasRecordingAvailable);
	}

	public void FlushPendingVideo() {
		GameLog.warn ("[REPLAYKIT] Flushing Recording Recording! " + m_HasRecordingAvailable);
		m_HasRecordingAvailable = false;
	}

	protected Callback m_RecordStartCallback = null;
	protected bool m_HasRecordingAvailable = false;
}
