/*
 * Stand-in for the Unity engine's audio: AudioClip, AudioSource, AudioSettings and AudioListener.
 * Nothing is heard. AudioSettings.dspTime is the frames' time (it advances with Engine.Frame). A source
 * plays from its (scheduled) start until its scheduled end, or until its clip runs out when it does not
 * loop; as in Unity, isPlaying is already true while a PlayScheduled start is still ahead, and time
 * stays at the start position until then. AudioClip.Create is how the host or a test makes a clip.
 */
using System;

namespace UnityEngine
{
    public sealed partial class AudioClip : Object
    {
        private AudioClip() { }

        public int samples { get; private set; }
        public int frequency { get; private set; }
        public int channels { get; private set; }
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

        /// <summary>The stand-in's clips hold no sample data, so there is nothing left to load.</summary>
        public bool LoadAudioData() { return true; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        }
    }

    public static partial class AudioSettings
    {
        public static double dspTime { get { return Time.unscaledTime; } }
    }

    public sealed partial class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }

    public sealed partial class AudioSource : Behaviour
    {
        private bool playing_;
        private double start_, end_ = double.MaxValue;
        private float offset_; // clip position (seconds) at start_

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public float minDistance { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;

        public bool isPlaying
        {
            get
            {
                if (!playing_ || clip == null) return false;
                double end = loop || pitch <= 0f ? end_ : Math.Min(end_, start_ + (clip.length - offset_) / pitch);
                return AudioSettings.dspTime < end;
            }
        }

        /// <summary>Playback position in seconds; it stays put before the scheduled start.</summary>
        public float time
        {
            get
            {
                if (!playing_ || clip == null) return offset_;
                double t = offset_ + Math.Max(0.0, AudioSettings.dspTime - start_) * pitch;
                return (float)(loop && clip.length > 0f ? t % clip.length : Math.Min(t, clip.length));
            }
            set
            {
                offset_ = value;
                if (playing_) start_ = Math.Max(start_, AudioSettings.dspTime);
            }
        }

        public int timeSamples
        {
            get { return clip == null ? 0 : (int)(time * clip.frequency); }
            set { time = clip == null || clip.frequency == 0 ? 0f : (float)value / clip.frequency; }
        }

        public void Play() { PlayScheduled(AudioSettings.dspTime); }

        public void PlayScheduled(double time)
        {
            playing_ = true;
            start_ = time;
            end_ = double.MaxValue;
        }

        public void SetScheduledStartTime(double time) { start_ = time; }
        public void SetScheduledEndTime(double time) { if (isPlaying) end_ = time; } // an ended sound stays ended

        public void Stop()
        {
            playing_ = false;
            offset_ = 0f;
        }

        /// <summary>Keeps the position; Play resumes from it.</summary>
        public void Pause()
        {
            offset_ = time;
            playing_ = false;
        }

        private void OnEnable() { if (playOnAwake && clip != null) Play(); }
        private void OnDisable() { Stop(); }
    }
}
