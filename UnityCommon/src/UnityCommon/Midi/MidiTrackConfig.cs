/*
 * What a scene object asks MidiManager for: the track by name and, for a track that sounds, the clip
 * to play for each of its MIDI notes.
 */
using UnityEngine;
using System;

namespace UnityCommon.Midi
{
    [Serializable]
    public class MidiNoteTrackConfig
    {
        [Serializable]
        public class NoteSample
        {
            public int note;
            public AudioClip instrument;
        }

        public string TrackName;
        public NoteSample[] notes = new NoteSample[0];
    }

    [Serializable]
    public class MidiAnimTrackConfig
    {
        public string TrackName;
    }
}
