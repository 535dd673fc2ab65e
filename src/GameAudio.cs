using System.Reflection;
using UnityEngine;

/// <summary>
/// The game's sound bank: every clip the code plays by name, a call that plays one where the
/// listener is, and the listener's position (used to skip distant one-shot sounds). Clips not
/// set on the component are loaded from Resources as "Sounds/" followed by the field's name.
/// </summary>

public class GameAudio : MonoBehaviour
{
	static GameAudio mInstance;

	/// <summary>
	/// The sound bank. If no scene holds one, one is created the first time it's needed and kept
	/// across levels.
	/// </summary>

	static public GameAudio instance
	{
		get
		{
			if (mInstance == null)
			{
				GameObject go = new GameObject("Game Audio");
				DontDestroyOnLoad(go);
				mInstance = go.AddComponent<GameAudio>();
			}
			return mInstance;
		}
	}

	/// <summary>
	/// Where the sounds are heard from: the main camera, else the sound bank itself.
	/// </summary>

	static public Vector3 position
	{
		get
		{
			Camera cam = Camera.main;
			if (cam != null) return cam.transform.position;
			return (mInstance != null) ? mInstance.transform.position : Vector3.zero;
		}
	}

	public AudioClip acceptQuest;
	public AudioClip buff;
	public AudioClip build;
	public AudioClip buy;
	public AudioClip cannonFire;
	public AudioClip capture;
	public AudioClip discovery;
	public AudioClip dismiss;
	public AudioClip diveDown;
	public AudioClip diveUp;
	public AudioClip error;
	public AudioClip gainItem;
	public AudioClip gainResources;
	public AudioClip hire;
	public AudioClip hitReef;
	public AudioClip hitShip;
	public AudioClip landInWater;
	public AudioClip liftoffFromWater;
	public AudioClip mastCreak;
	public AudioClip mortarFire;
	public AudioClip questComplete;
	public AudioClip repair;
	public AudioClip riotLoop;
	public AudioClip sailFlap;
	public AudioClip talentClick;
	public AudioClip tap;
	public AudioClip transferItem;
	public AudioClip trashCan;
	public AudioClip volleyFire;

	/// <summary>
	/// Play the clip once where the listener is, so it's always heard at the given volume.
	/// </summary>

	static public AudioSource Play (AudioClip clip, float volume)
	{
		return GameTools.PlaySound(clip, volume, 1f, position);
	}

	void Awake ()
	{
		if (mInstance == null) mInstance = this;

		foreach (FieldInfo field in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
		{
			if (field.FieldType == typeof(AudioClip) && (field.GetValue(this) as AudioClip) == null)
				field.SetValue(this, Resources.Load<AudioClip>("Sounds/" + field.Name));
		}
	}

	void OnDestroy () { if (mInstance == this) mInstance = null; }
}
