using UnityEngine;
using System;
using TNet;

namespace Drararix
{
	/// <summary>
	/// Plays a looping sound attached to this object, fading it in and out.
	/// </summary>

	[AddComponentMenu("Common/Looping Sound")]
	public class LoopingSound : MonoBehaviour
	{
		public AudioSource source = null;
		[NonSerialized] public float expiration = -1f;

		Transform mTrans;
		Transform mTarget;
		int mCounter = 0;
		bool mIsValid = true;

		/// <summary>
		/// Clean up the sound when it gets deleted.
		/// </summary>

		void OnDestroy () { while (!Stop()); }

		/// <summary>
		/// Play the specified sound. Does nothing if the same clip is already active.
		/// </summary>

		public bool Play (AudioClip clip, float volume)
		{
			if (!mIsValid) return false;

			// mCounter counts Play calls sharing one source; the sound fades out only when as many
			// Stops have arrived.
			if (mCounter == 0)
			{
				mCounter = 1;
				mTrans = transform;
				source = GameTools.PlaySound(clip, 1f, 1f, mTrans.position, true, 128);
				
				if (source != null)
				{
					source.volume = 0f;
					// Begins silent and fades in over half a second to the requested volume times
					// the NGUI sound volume.
					TweenVolume.Begin(source.gameObject, 0.5f, volume * NGUITools.soundVolume);
					return true;
				}
			}
			else if (source != null)
			{
				// Only a request for the same clip shares this source; a different clip returns
				// false so the caller tries another component.
				if (source == null || source.clip == clip)
				{
					++mCounter;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Stop the looping sound.
		/// </summary>

		public bool Stop ()
		{
			if (mCounter > 0)
			{
				if (--mCounter == 0)
				{
					if (source != null)
					{
						TweenVolume.Begin(source.gameObject, 0.5f, 0f);
						Destroy(source.gameObject, 0.5f);
					}
					// After its last Stop, this component is no longer valid and is destroyed with
					// its source once the half-second fade ends.
					Destroy(this, 0.5f);
					mIsValid = false;
					return true;
				}
				return false;
			}
			// Returns true when nothing is playing, so stop loops terminate.
			return true;
		}

		/// <summary>
		/// Handle expiration and keep the sound at this object's position.
		/// </summary>

		void LateUpdate ()
		{
			if (mIsValid)
			{
				if (expiration > 0f)
				{
					expiration -= Time.deltaTime;

					if (expiration < 0f)
					{
						// Forcing the count to 1 makes expiry stop the sound whatever the number
						// of Play calls.
						mCounter = 1;
						Stop();
						return;
					}
				}

				if (source != null)
				{
					if (mTarget == null) mTarget = source.transform;
					// The source is a separate object, so it is moved each frame to follow this
					// one.
					mTarget.position = mTrans.position;
				}
				else Destroy(this);
			}
		}

		/// <summary>
		/// Play the specified looping sound. Multiple sources can be played, but the same clip can
		/// only play once until its expired.
		/// </summary>

		static public AudioSource Play (GameObject go, AudioClip clip, float volume, float expiration = -1f)
		{
			// Nothing plays when sound is nearly muted, and null is returned.
			if (NGUITools.soundVolume > 0.01f)
			{
				LoopingSound[] scr = go.GetComponentsInChildren<LoopingSound>();

				foreach (LoopingSound s in scr)
				{
					if (s.Play(clip, volume))
					{
						return s.source;
					}
				}

				LoopingSound ls = go.AddComponent<LoopingSound>();
				ls.expiration = expiration;

				// A new component whose play fails is removed, leaving none behind.
				if (!ls.Play(clip, volume))
				{
					Destroy(ls);
					return null;
				}
				return ls.source;
			}
			return null;
		}

		/// <summary>
		/// Stop playing the specified looping sound. The same clip can only be played once after this call.
		/// </summary>

		static public void Stop (GameObject go, AudioClip clip)
		{
			LoopingSound[] scr = go.GetComponentsInChildren<LoopingSound>();

			foreach (LoopingSound s in scr)
			{
				if (s.source != null && s.source.clip == clip)
				{
					while (!s.Stop());
					break;
				}
			}
		}
	}
}
