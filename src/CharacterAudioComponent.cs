/*
 * Stores sound clip names for a character's actions and emotions and forwards them to the shared
 * sound manager. GetEmotion maps the seven emotion names to their clip fields, and PlayEmotion
 * plays the result only when it is non-empty. The Muted flag is honoured by PlayClip only;
 * SafePlay, and therefore PlayEmotion, plays regardless of it.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharacterAudioComponent : BaseComponent {
	public string SelectDialog;
	public string Attack;
	public string Block;
	public string Death;
	public string Select;
	public string Damage;
	public string Run;
	public string Tap;
	public string Joy;
	public string Interest;
	public string Anger;
	public string Disgust;
	public string Sadness;
	public string Surprise;
	public string Fear;
	/// <summary>
	/// Checked only by PlayClip(string, bool); emotion playback ignores it.
	/// </summary>
	public bool Muted;

	public const string EMOTION_JOY = "Joy";
	public const string EMOTION_INTEREST = "Interest";
	public const string EMOTION_ANGER = "Anger";
	public const string EMOTION_DISGUST = "Disgust";
	public const string EMOTION_SADNESS = "Sadness";
	public const string EMOTION_SURPRISE = "Surprise";
	public const string EMOTION_FEAR = "Fear";

	private void Start() {
	}

	private void Update() {
	}

	public override void InitializeComponent(string entityName, Dictionary<string, System.Object> componentData) {
		base.InitializeComponent(entityName, componentData);
	}

	public override void OnNewEntity() {
	}

	public override void OnLoadedFromPersistentData() {
	}

	public override void Describe() {
	}
	
	public void PlayEmotion(string emotion) {
		SafePlay(GetEmotion(emotion));
	}

	/// <summary>
	/// Matches against the EMOTION_ constants. Any other name, including null, returns null, which
	/// SafePlay then skips without playing anything.
	/// </summary>
	public string GetEmotion(string emotion) {
		switch (emotion) {
			case EMOTION_JOY:
				return Joy;
			case EMOTION_INTEREST:
				return Interest;
			case EMOTION_ANGER:
				return Anger;
			case EMOTION_DISGUST:
				return Disgust;
			case EMOTION_SADNESS:
				return Sadness;
			case EMOTION_SURPRISE:
				return Surprise;
			case EMOTION_FEAR:
				return Fear;
		}

		return null;
	}

	public void SafePlay(string fileName) {
		if (!string.IsNullOrEmpty(fileName)) {
			ServiceLocator.SoundManager.PlayClip(fileName);
		}
	}
	
	/// <summary>
	/// Plays without looping, subject to Muted.
	/// </summary>
	public void PlayClip(string name) {
		PlayClip(name, false);
	}

	public void PlayClip(string name, bool loop) {
		if (Muted) {
			return;
		}

		ServiceLocator.SoundManager.PlayClip(name, loop);
	}

	public EntityPersistentData EntityData {
		get {return gameObject.GetData();}
	}
}
