/*
 * The sounds MidiFile plays: a sample bank (one clip per MIDI note, with the bank's volume) and an
 * active note (an AudioSource on its own GameObject, pooled by MidiFile).
 */
using UnityEngine;

namespace UnityCommon.Midi
{
    public class MidiSampleBank
    {
        public string name;
        public float vol = 1.0f;
        public AudioClip[] sample = new AudioClip[128];
    }

    public class MidiActiveNote
    {
        public GameObject obj;
        public AudioSource handle;
        public float vol = 1.0f;
        public float pitch = 1.0f;

        public MidiActiveNote()
        {
            obj = new GameObject("MidiNote");
            handle = obj.AddComponent<AudioSource>();
        }
    }
}
