/*
 * One track of a MidiFile: its events sorted by time, its loop bounds (from the '[' and ']' markers,
 * in quarter notes), its playback place, and the notes it is sounding on its instrument bank.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace UnityCommon.Midi
{
    public enum MidiState
    {
        DISABLED,
        ACTIVE,
        PAUSED,
        DELETED
    }

    public class MidiEvent : IComparable<MidiEvent>
    {
        public float time;  //in quarter notes
        public int type;    //8 note off, 9 note on
        public int param1;  //note
        public int param2;  //velocity

        public MidiEvent(float time, int type, int param1, int param2)
        {
            this.time = time;
            this.type = type;
            this.param1 = param1;
            this.param2 = param2;
        }

        public int CompareTo(MidiEvent other)
        {
            return time.CompareTo(other.time);
        }
    }

    public class MidiTrack
    {
        public List<MidiEvent> events_ = new List<MidiEvent>();
        public List<MidiActiveNote> note_ = new List<MidiActiveNote>();
        public byte[] midiData_;
        public string name_ = "";
        public int trackindex = -1;
        public float loopStart_ = -1.0f;
        public float loopEnd_ = -1.0f;
        public MidiEvent currentEvent_;
        public int currentLocation_;
        public int instrumentBank_ = -1;
        public bool muted_;
        public float volume_ = 1.0f;
        public float pitch_ = 1.0f;
        public GameObject obj;
        private MidiState state_ = MidiState.DISABLED;
        private bool clone_;

        public string name()
        {
            return name_;
        }

        public float loopStart()
        {
            return loopStart_;
        }

        public float loopEnd()
        {
            return loopEnd_;
        }

        public int instrument()
        {
            return instrumentBank_;
        }

        public MidiState status()
        {
            return state_;
        }

        public void setActive()
        {
            state_ = MidiState.ACTIVE;
        }

        //a released copy is deleted, so MidiFile.duplicateTrack can reuse its place
        public void setDisabled()
        {
            state_ = clone_ ? MidiState.DELETED : MidiState.DISABLED;
        }

        //the copy shares the (read-only) events but sounds its own notes
        public MidiTrack cloneTrack()
        {
            MidiTrack copy = (MidiTrack)MemberwiseClone();
            copy.note_ = new List<MidiActiveNote>();
            copy.clone_ = true;
            return copy;
        }
    }
}
