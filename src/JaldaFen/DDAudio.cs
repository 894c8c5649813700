using UnityEngine;

namespace JaldaFen 
{
	//-------------------------------------------------------------------------

	public static class DDAudio
	{
		//--------------------------------------------------------------------------------

		static AudioSource musicSource;
		static float musicDuckTime;
		const float DUCK_VOLUME = 0f;

		/// <summary>
		/// This is the target that UpdateMusic fades back to after ducking. SetMusicVolume changes
		/// it.
		/// </summary>
		static float MUSIC_VOLUME = DEFAULT_MUSIC_VOLVUME;
		public const float DEFAULT_MUSIC_VOLVUME = 0.75f;

		//--------------------------------------------------------------------------------

		public static AudioSource PlayEffect(SFXGroup sfx, Vector3 position, float volume = 1f, float pitch = 1f, float delay = 0f, bool looping = false)
		{
			// We just pass through the call to PlayEffect() in the interest of granual control

			if(sfx != null)
			{
				return PlayEffect(sfx.clip, position, volume, pitch, delay, looping);
			}

			return null;
		}

		// --------------------------------------

		public static AudioSource PlayEffect(AudioClip clip, Vector3 position, float volume = 1f, float pitch = 1f, float delay = 0f, bool looping = false)
		{
			if(clip != null)
			{
				GameObject tempGO = new GameObject("TempAudio" + " (" + clip.name + ")"); 
				AudioSource newSource = tempGO.AddComponent<AudioSource>();
				tempGO.transform.position = position;

				newSource.playOnAwake = false; // We want to manage when to play our audio ourselves
				newSource.clip = clip; // set the clip to play
				newSource.volume = volume; // set the audio volume
				newSource.pitch = pitch; // set the audio pitch
				newSource.loop = looping; // should we loop the audio?

				newSource.PlayDelayed(Mathf.Max(0f, delay)); // Play our sound with the set delay

				// Delete this object after the clip has played
				if(!newSource.loop)
				{
					// Removes the object after at least one second, e.g. a 0.3 s clip lasts 1 s,
					// and a 2 s clip with a 0.5 s delay lasts 2.5 s; a pitch of 0.5 plays a clip
					// for twice its length.
					GameObject.Destroy(tempGO, Mathf.Max(1f, clip.length / pitch + delay));
				}
				return newSource;
			}

			return null;
		}

		// --------------------------------------

		static void PlayAmbient()
		{
			return;
		}

		// --------------------------------------

		public static bool MusicPlaying(AudioClip clip = null)
		{
			// A null clip matches whatever music is playing.
			return (musicSource != null && musicSource.isPlaying && (clip == null || musicSource.clip == clip));
		}

		// --------------------------------------

		public static void SetMusicVolume(float volume)
		{
			MUSIC_VOLUME = volume;
			if(musicSource != null)
			{
				// This sets the volume at once, even while ducked. UpdateMusic then fades toward
				// the matching target.
				musicSource.volume = volume;
			}
		}

		// --------------------------------------

		public static AudioSource PlayMusic(AudioClip clip, float delay = 0.0f)
		{
			// create audio source if we dont have one
			if(musicSource == null)
			{
				// The clip must not be null on the first call, because its name is read here.
				GameObject tempGO = new GameObject("MusicAudio" + " (" + clip.name + ")"); 
				musicSource = tempGO.AddComponent<AudioSource>();
				tempGO.transform.position = Vector3.zero;
				musicSource.playOnAwake = false; // We want to manage when to play our audio ourselves
				musicSource.loop = true;
				// Starts silent so UpdateMusic fades it up to MUSIC_VOLUME.
				musicSource.volume = DUCK_VOLUME;
			}

			// check to see if the clip is the same - if not play the new clip
			if(musicSource.clip != clip)
			{
				if(musicSource.isPlaying)
				{
					// Switching tracks ducks for 2 seconds, so the new clip fades in from the
					// lowered level.
					DuckMusic(2f);
				}

				musicSource.clip = clip; // assign clip
				musicSource.PlayDelayed(delay); // Play our sound with the set delay
			}

			return musicSource;
		}

		// -------------------------------------

		public static void UpdateMusic()
		{
			// This must run every frame, because the duck countdown and fades advance only here.
			if(musicSource != null)
			{
				// Reduce lower the time that the music should be ducked
				musicDuckTime = Mathf.Max(0f, musicDuckTime - Time.deltaTime);

				// we only need to speed toward the target volume if the in-game music is playing
				// if it is not playing then it should always remain 0
				if(musicSource.isPlaying)
				{
					if(musicDuckTime > 0)
					{
						// This eases by about 2×deltaTime of the remaining gap each frame, around
						// 3% per frame at 60 fps.
						musicSource.volume = Mathf.Lerp(musicSource.volume, DUCK_VOLUME, Time.deltaTime * 2);
					}
					else
					{
						musicSource.volume = Mathf.Lerp(musicSource.volume, MUSIC_VOLUME, Time.deltaTime * 2);
					}
				}
			}
		}

		// --------------------------------------

		public static void DuckMusic(AudioClip clip)
		{
			DuckMusic(clip.length);
		}

		// --------------------------------------

		public static void DuckMusic(AudioSource source)
		{
			DuckMusic(source.clip.length);
		}

		// --------------------------------------

		public static void DuckMusic(float time)
		{
			// We only want to play ducking for the longest duration
			musicDuckTime = Mathf.Max(musicDuckTime, time);
		}

		// --------------------------------------
	}
}
