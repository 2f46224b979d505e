// Stand-in for the Unity engine: AudioSource (playback state: Play marks it playing, its time runs on unscaled time times pitch until the clip ends), AudioClip and AudioListener. No sound is made.
using System;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		/// <summary>Length in seconds; a placeholder for a clip not shipped has no known length (0).</summary>
		public float length { get; private set; }

		// For placeholders made by reflection (a missing clip asset).
		AudioClip()
		{
		}
	}

	public sealed class AudioListener : Behaviour
	{
		public static float volume = 1f;
	}

	public sealed class AudioSource : Behaviour
	{
		AudioClip m_Clip;
		float m_Pitch = 1f;
		bool playing;
		float playhead;
		float lastUpdate;

		public float volume = 1f;
		public bool loop;
		public float spatialBlend;
		public float minDistance = 1f;
		public float maxDistance = 500f;
		public UnityEngine.Audio.AudioMixerGroup outputAudioMixerGroup;

		public AudioClip clip
		{
			get { return m_Clip; }
			set
			{
				// Unity stops the playing sound when the clip changes.
				if (value != m_Clip)
				{
					playing = false;
					playhead = 0f;
				}
				m_Clip = value;
			}
		}

		// Moves the playhead on by the unscaled time passed since the last look, at the current pitch;
		// a clip of known length ends (or wraps when looping) at its end.
		void Advance()
		{
			float now = Time.unscaledTime;
			if (playing)
			{
				playhead += (now - lastUpdate) * Math.Abs(m_Pitch);
				float len = m_Clip != null ? m_Clip.length : 0f;
				if (len > 0f && playhead >= len)
				{
					if (loop)
						playhead %= len;
					else
					{
						playing = false;
						playhead = 0f;
					}
				}
			}
			lastUpdate = now;
		}

		public float pitch
		{
			get { return m_Pitch; }
			set
			{
				Advance();
				m_Pitch = value;
			}
		}

		public bool isPlaying
		{
			get
			{
				Advance();
				return playing;
			}
		}

		/// <summary>Playback position in seconds of the clip.</summary>
		public float time
		{
			get
			{
				Advance();
				return playhead;
			}
			set
			{
				Advance();
				playhead = value;
			}
		}

		/// <summary>Starts the clip from the current position (from the start once it has stopped); nothing plays without a clip.</summary>
		public void Play()
		{
			Advance();
			if (m_Clip == null)
				return;
			playing = true;
		}

		public void Stop()
		{
			Advance();
			playing = false;
			playhead = 0f;
		}
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixerGroup : UnityEngine.Object
	{
	}
}
