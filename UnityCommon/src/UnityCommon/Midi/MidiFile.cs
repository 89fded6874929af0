/*
 * Loads a standard MIDI file from a TextAsset into per-track lists of note events timed in quarter
 * notes, then plays them through pooled audio sources on Unity's DSP clock. readMidi parses the
 * chunks; after it, the caller allocates a sample bank per track and loads clips into it by note
 * number. play anchors soundStartTime_ on the DSP clock, and each LateUpdate tick turns the clock
 * into currentTime_ and lets oldTick schedule note starts and ends half a second ahead. Loop
 * points, skip points, tempo changes, pauses and stalls all move soundStartTime_ so the musical
 * position stays continuous. Volume, fade, pitch and rate are multiplied into each live note and
 * recomputed whenever one of them changes.
 */
using UnityEngine;
using System.Text;
using UnityCommon.Debugging;
using UnityCommon.Util;
using std = UnityCommon.Util.std;
using System.Collections.Generic;

namespace UnityCommon.Midi
{
    /// <summary>
    /// Bundles a GameObject with a MidiTrack and that track's index, all set once through the
    /// constructor.
    /// </summary>
    public class MidiTrackInfo
    {
        public GameObject obj;
        public int trackIndex;
        public MidiTrack track;

        public MidiTrackInfo(GameObject obj, MidiTrack track, int trackIndex)
        {
            this.obj = obj;
            this.track = track;
            this.trackIndex = trackIndex;
        }
    };

    /// <summary>
    /// Component that owns the parsed tracks, their sample banks and a pool of note objects.
    /// Positions are kept in quarter notes, turned into seconds by combinedTempo_ and into DSP
    /// samples at a fixed 44100 per second.
    /// </summary>
    public class MidiFile : MonoBehaviour
    {
        /// <summary>
        /// Starts disabled at play rate 1 with volume and pitch 1. Loop points of -1 mean unset
        /// until readMidi fills them.
        /// </summary>
        public MidiFile()
        {
            rate_ = 1.0f;
            quarter_ = 0;
            state_ = MidiState.DISABLED;
            volume_ = pitch_ = 1.0f;
            loopStart_ = loopEnd_ = -1.0f;
            firstEvent_ = lastEvent_ = 0.0f;
        }
        
        /// <summary>
        /// DSP sample at which quarter note 0 sounds. currentTime_ is derived from its distance to
        /// the clock, so loops, skips, pauses and tempo changes move this stamp rather than
        /// currentTime_.
        /// </summary>
        private SoundTimeStamp soundStartTime_ = new SoundTimeStamp(0);
        /// <summary>
        /// Clock stamp of the last updateCurrentTime call, used to measure how much time passed
        /// since then.
        /// </summary>
        private SoundTimeStamp lastUpdatedTime_ = new SoundTimeStamp(0);
        /// <summary>
        /// Pairs of (from, to) in quarter notes. Reaching a position inside [from, to) jumps
        /// playback to 'to'.
        /// </summary>
        private List<std.pair<float, float>> skipPoints = new List<std.pair<float, float>>();
        
        /// <summary>
        /// Sample banks. A track uses the one at its instrumentBank_ index, and each bank's sample
        /// array is indexed by MIDI note number.
        /// </summary>
        private List<MidiSampleBank> instrument_ = new List<MidiSampleBank>();
        private List<MidiTrack> tracks_ = new List<MidiTrack>();
        private int midiFormat_;
        /// <summary>
        /// Ticks per quarter note from the file header; event times are ticks divided by this.
        /// </summary>
        private int quarter_;
        /// <summary>
        /// Playback position in quarter notes; it is negative during the lead-in that play() gives.
        /// </summary>
        private float currentTime_;
        /// <summary>
        /// Seconds per quarter note, taken from the file's tempo event.
        /// </summary>
        private float midiTempo_;
        /// <summary>
        /// Seconds per quarter note after the play rate, midiTempo_ / rate_. Multiplying a span in
        /// quarter notes by it gives seconds.
        /// </summary>
        private float combinedTempo_;
        private float rate_;
        /// <summary>
        /// Stopped note objects that createNote reuses instead of making new ones.
        /// </summary>
        private List<MidiActiveNote> notePool = new List<MidiActiveNote>();
        /// <summary>
        /// Seconds of lookahead added to every scheduled note time, which keeps the scheduled time
        /// ahead of the clock unless a frame lags by more than this.
        /// </summary>
        private const float MIDI_DELAY = 0.5f;

        private float volume_;
        private float pitch_;
        private float volumeScale = 1.0f;
        /// <summary>
        /// Fade multiplier applied to every note volume. While playing, fade_speed_ moves it toward
        /// fadeTarget_ at that many units per second.
        /// </summary>
        private float fade_;
        private float fade_speed_;
        private float fadeTarget_;
        private float loopStart_;
        private float loopEnd_;
        /// <summary>
        /// Loop end in effect for the current pass. It only follows loopEnd_ while playback is
        /// before loopEnd_, so a new loopEnd_ set behind the position waits for the next pass.
        /// </summary>
        private float currentLoopEnd_;
        /// <summary>
        /// Earliest and latest event times over all tracks, in quarter notes, meta events included.
        /// </summary>
        private float firstEvent_;
        private float lastEvent_;
        private MidiState state_;

        void Awake()
        {

        }

        void Start()
        {

        }

        void OnEnable()
        {
            OnApplicationFocus();
        }

        void OnApplicationPause(bool pause)
        {
            if (pause)
            {
            }
            else
            {
                OnApplicationFocus();
            }
        }

        void OnApplicationFocus()
        {
        }


        void OnDisable()
        {
        }

        /// <summary>
        /// Runs after every Update, so playback advances once per frame.
        /// </summary>
        void LateUpdate()
        {
            tick();
        }

        /// <summary>
        /// Loop points are in quarter notes, and readMidi overwrites them when it loads a file.
        /// </summary>
        public void setLoopStart(float start)
        {
            loopStart_ = start;
        }

        public void setLoopEnd(float end)
        {
            loopEnd_ = end;
        }

        /// <summary>
        /// Stores a clone of the track in the first DELETED slot, or in a new slot at the end.
        /// Returns that slot's index, which the clone also records as its trackindex.
        /// </summary>
        public int duplicateTrack(MidiTrack track)
        {
            int index = -1;
            for(int i = 0; i < tracks_.Count; i++) {
                if(tracks_[i].status() == MidiState.DELETED) {
					index = i;
					break;
                }
            }
            if(index == -1) { 
                index = tracks_.Count;
                // The placeholder only grows the list; the clone replaces it below.
                tracks_.Add(new MidiTrack());
                tracks_[tracks_.Count - 1].trackindex = tracks_.Count - 1;
            }
            tracks_[index] = track.cloneTrack();
			tracks_[index].trackindex = index;
            return index;
        }

        /// <summary>
        /// Disables the track, detaches its index and returns every live note to the pool. Deleting
        /// at index 0 once per note empties note_, because each removal shifts the rest down.
        /// </summary>
        public void releaseTrack(MidiTrack track)
        {
            track.setDisabled();
			track.trackindex = -1;
            for(int i = track.note_.Count; i > 0; i--) {
                deleteNote(track, 0);
            }
        }
        private MidiEvent getCurrentEvent(int track)
        {
            return (tracks_[track].currentEvent_);
        }

        /// <summary>
        /// Seconds elapsed since the track's current event, minus MIDI_DELAY. For example, at
        /// combinedTempo_ 0.5, currentTime_ 9 and an event at 8, this gives 0.5 - 0.5 = 0.
        /// </summary>
        public float getEventRelativeTime(MidiTrack track)
        {
            return getEventRelativeTime(track.trackindex);
        }

        private float getEventRelativeTime(int track)
        {
            return combinedTempo_ * (currentTime_ - (tracks_[track].currentEvent_.time)) - MIDI_DELAY;
        }
        
        /// <summary>
        /// DSP time in seconds of the track's current event: the start stamp in seconds, plus the
        /// event's offset in seconds, less MIDI_DELAY.
        /// </summary>
        private double getEventAbsoluteTime(int track)
        {
            return soundStartTime_.samples / 44100.0 + (combinedTempo_ * tracks_[track].currentEvent_.time - MIDI_DELAY);
        }

        public int tracks()
        {
            return tracks_.Count;
        }

        public MidiTrack track(int index)
        {
            return tracks_[index];
        }

        /// <summary>
        /// Starts at -1 quarter notes, giving a one-beat lead-in before the song's first beat.
        /// </summary>
        public void play()
        {
            play(-1.0f);
        }


        // A variable-length number: 7 bits a byte, the high bit set on all but the last; i moves past it.
        private static int readVarLength(byte[] data, ref int i)
        {
            // For example, bytes 0x81 0x00 give (1 << 7) + 0 = 128 and move i forward by two.
            int value = 0;
            do { value = (value << 7) + (data[i] & 0x7F); }
            while (data[i++] >= 0x80);
            return value;
        }

        private float getPlayRate()
        {
            return rate_;
        }

        public float firstEvent()
        {
            return firstEvent_;
        }

        public float lastEvent()
        {
            return lastEvent_;
        }

        public float loopStart()
        {
            return loopStart_;
        }

        public float loopEnd()
        {
            return loopEnd_;
        }

        /// <summary>
        /// Stops playback once no track is both ACTIVE and unmuted, unless the file is paused. Then
        /// it advances time to the DSP clock, converted to samples at 44100 per second.
        /// </summary>
        public void tick()
        {
            bool all_tracks_off = true;
            for (int i = 0; i < tracks_.Count; i++)
            {
                if (tracks_[i].status() == MidiState.ACTIVE && !tracks_[i].muted_)
                {
                    all_tracks_off = false;
                    break;
                }
            }
            if (all_tracks_off && state_ != MidiState.PAUSED) { 
                stop();
            }

            updateCurrentTime(new SoundTimeStamp((long)(AudioSettings.dspTime * 44100.0)));
        }


        ~MidiFile()
        {
        }
        /// <summary>
        /// Counts note-on events (type 9) whose times fall in [start, end) quarter notes. The whole
        /// list is scanned, so event order does not matter.
        /// </summary>
        public int countNotes(MidiTrack track, float start, float end)
        {
            int count = 0;
            for (int i = 0; i < track.events_.Count; i++)
            {
                if (track.events_[i].type == 9
                    && track.events_[i].time >= start
                    && track.events_[i].time < end)
                {
                    count++;
                }
            }
            return count;
        }
        /// <summary>
        /// Finds the first note-off (type 8), in list order, at or after start and returns the
        /// seconds from it to end. For example, combinedTempo_ 0.5, end 8 and an off at 6 give 1.0.
        /// Returns 0 when there is none.
        /// </summary>
        public float nextNoteEnd(MidiTrack track, float start, float end)
        {
            for (int i = 0; i < track.events_.Count; i++) {
                if (track.events_[i].type == 8 && track.events_[i].time >= start)
                {
                    return combinedTempo_ * (end - track.events_[i].time);
                }
            }
            return 0;
        }

        /// <summary>
        /// Index of the first bank with this name, or -1.
        /// </summary>
        public int findInstrument(string name)
        {
            int index = -1;
            for (int x = 0; x < instrument_.Count; x++)
            {
                if (instrument_[x].name == name)
                {
                    return x;
                }
            }

            return index;
        }
        /// <summary>
        /// Gives the track the next bank index and appends an empty bank, named after trackName
        /// when one is given. The assert requires that the track has no bank yet (-1).
        /// </summary>
        public void allocateNewInstrumentBank(int trackIndex, string trackName = null)
        {
            Dbg.Assert(tracks_[trackIndex].instrumentBank_ == -1, "allocating more than one sample bank for a single track, track {0} was already allocated to bank {1}", trackIndex, tracks_[trackIndex].instrumentBank_);
           
            tracks_[trackIndex].instrumentBank_ = instrument_.Count;
            //add an instrument bank, and set its name to the track name
            MidiSampleBank bank = new MidiSampleBank();
            if(trackName != null)
            {
                bank.name = trackName;
            }
            instrument_.Add(bank);
        }
        /// <summary>
        /// Replaces all tracks and banks with the file's contents, so banks must be allocated and
        /// clips loaded after this call.
        /// </summary>
        public void readMidi(TextAsset midiFile)
        {
            // Stops playback, returning playing notes to the pool, then clears banks and tracks.
            deleteActive();

            // With no tracks left and the state disabled, this tick only moves the clock stamps
            // forward.
            tick();

            using (var stream = new System.IO.MemoryStream(midiFile.bytes))
            {
                //read header
                byte[] buffer = new byte[8];
                // The first 8 bytes are the chunk id and its 4-byte length. The length is not
                // used, since the header body is read as a fixed 6 bytes.
                stream.Read(buffer, 0, 8);
                if (buffer[0] != 'M' || buffer[1] != 'T' || buffer[2] != 'h' || buffer[3] != 'd')
                {
                    SOLVEDEXDebug.Log(string.Format("bad midi header in {0} ='{1}'\n", midiFile.name, buffer));
                    stream.Close();
                    return;
                }
                stream.Read(buffer, 0, 6);

                // The 6-byte header body holds big-endian 16-bit fields: format, track count, then
                // ticks per quarter note.
                midiFormat_ = buffer[1] + (buffer[0] << 8);
                int nTracks = buffer[3] + (buffer[2] << 8);
                if (midiFormat_ == 0)
                {//format 0 has all in one track,
                    //but that track would have many concurrent notes,
                    //which we will organize into 16 tracks...
                    //so the max number of tracks is 16
                    tracks_.Capacity = 16;
                }
                else
                {
                    tracks_.Capacity = nTracks;
                }

                // For example, division bytes 0x01 0xE0 give 256 + 224 = 480 ticks per quarter
                // note.
                quarter_ = buffer[5] + (buffer[4] << 8);

                SOLVEDEXDebug.Log(string.Format("midi format:{0}, tracks: {1}, quarter note length {2}\n", midiFormat_, nTracks,quarter_));
                for (int i = 0; i < nTracks; i++)
                {
                    tracks_.Add(new MidiTrack());
                    stream.Read(buffer, 0, 8);
                    if (buffer[0] != 'M' || buffer[1] != 'T' || buffer[2] != 'r' || buffer[3] != 'k')
                    {
                        SOLVEDEXDebug.Log(string.Format("bad track header in {0} for track {1}\n", midiFile.name, i));
                        stream.Close();
                        return;
                    }
                    // Chunk length as a big-endian 32-bit value. The whole chunk body is read, so
                    // the stream lands on the next chunk header.
                    int len = (buffer[7] + (buffer[6] << 8) + (buffer[5] << 16) + (buffer[4] << 24));
                    tracks_[i].midiData_ = new byte[len];
                    tracks_[i].trackindex = i;
                    stream.Read(tracks_[i].midiData_, 0, len);
                }
                while (midiFormat_ == 0 && tracks_.Count < 16) tracks_.Add(new MidiTrack { trackindex = tracks_.Count }); //format 0: one track per channel

                loopStart_ = loopEnd_ = -1.0f;
                // Start values chosen so the first event read replaces both.
                firstEvent_ = 999999.0f;
                lastEvent_ = 0.0f;
                midiTempo_ = 0.5f; //the standard's default (120 bpm) when the file sets no tempo
                //read tracks
                SOLVEDEXDebug.Log(string.Format("number of tracks: {0}\n", nTracks));
                // Parses the chunks read above; the padding tracks added for format 0 have no data
                // of their own.
                for (int trackDataIterator = 0; trackDataIterator < nTracks; trackDataIterator++)
                {
                    int time = 0;
                    // runningEvent keeps the last channel status nibble and event_i the last
                    // status byte, so events with running status, which have no status byte, reuse
                    // them.
                    int runningEvent = -1;
                    int event_i = -1;
                    MidiTrack track = tracks_[trackDataIterator];

                    //get the time stamp:

                    for (int i = 0; i < track.midiData_.Length; )
                    {
                        // Adding the delta makes time the absolute tick of this event.
                        int delta = readVarLength(track.midiData_, ref i);
                        time += delta;

                        int status = 0;
                        // A byte of 0x80 or more is a status byte. Otherwise status stays 0 and
                        // the data is handled through runningEvent.
                        if (track.midiData_[i] >= 0x80)
                        {
                            event_i = track.midiData_[i++];
                            status = event_i >> 4;
                        }

                        // Only channel messages (0x8 to 0xE) become the running status; system
                        // messages (0xF) do not replace it.
                        if (status >= 8 && status < 15)
                        {
                            runningEvent = status;
                        }


                        // Bytes to skip after the branch below: two data bytes by default, the
                        // meta or sysex length, or one for program change and channel pressure.
                        int delta_offset = 2;
                        if (status == 15)
                        {
                            // 0xFF is a meta event: a type byte, a variable-length size, then that
                            // many data bytes.
                            if ((event_i & 0xF) == 15)
                            {
                                int meta_event = track.midiData_[i++];
                                int meta_length = readVarLength(track.midiData_, ref i);
                                delta_offset = meta_length;
                                if (meta_event == 0x51)
                                {//set tempo
                                    // Three big-endian bytes of microseconds per quarter note,
                                    // turned into seconds; for example, 500000 gives 0.5. Each
                                    // tempo event overwrites the previous one, so the value read
                                    // last applies to the whole file.
                                    midiTempo_ = (track.midiData_[i] * 65536.0f + track.midiData_[i + 1] * 256.0f + track.midiData_[i + 2]) / 1000000.0f;
                                }
                                else if (meta_event == 0x03)
                                {//this is like the track name
                                    track.name_ = Encoding.ASCII.GetString(track.midiData_, i, meta_length);
                                }
                                else if (meta_event == 0x06 && meta_length == 1)
                                {
                                    // A one-byte marker of '[' or ']' sets this track's loop start
                                    // or end. The file-wide loop takes the earliest start and the
                                    // latest end over all tracks.
                                    if (track.midiData_[i] == (byte)'[')
                                    {
                                        track.loopStart_ = ((float)(time * 1.0 / quarter_));
                                        if (track.loopStart_ < loopStart_ || loopStart_ == -1.0)
                                        {
                                            loopStart_ = track.loopStart_;
                                        }
                                    }
                                    else if (track.midiData_[i] == ']')
                                    {
                                        track.loopEnd_ = ((float)(time * 1.0 / quarter_));
                                        if (track.loopEnd_ > loopEnd_ || loopEnd_ == -1.0)
                                        {
                                            loopEnd_ = track.loopEnd_;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                delta_offset = readVarLength(track.midiData_, ref i); //sysex: its length, then its data
                            }
                        }
                        else if (runningEvent == 8)
                        { //note off
                            int note = track.midiData_[i];
                            int velocity = track.midiData_[i + 1];
                            // In format 0, the channel nibble of the status picks which of the 16
                            // tracks receives the event.
                            int part = trackDataIterator;
                            if (midiFormat_ == 0)
                            {
                                part = event_i & 0xF;
                            }
                            // Note-offs are stored one tick early and note-ons one tick late, so
                            // an off and an on at the same tick get different times, the off
                            // earlier. For example, at tick 480 with 480 ticks per quarter, they
                            // land at 0.998 and 1.002.
                            tracks_[part].events_.Add(new MidiEvent(((float)((time - 1) * 1.0 / quarter_)), 8, note, velocity));
                        }
                        else if (runningEvent == 9)
                        { //note on
                            int note = track.midiData_[i];
                            int velocity = track.midiData_[i + 1];
                            int part = trackDataIterator;
                            if (midiFormat_ == 0)
                            {
                                part = event_i & 0xF;
                            }
                            // A note-on with velocity 0 is stored as a note-off.
                            if (velocity == 0)
                            {
                                tracks_[part].events_.Add(new MidiEvent(((float)((time - 1) * 1.0 / quarter_)), 8, note, velocity));
                            }
                            else
                            {
                                tracks_[part].events_.Add(new MidiEvent(((float)((time + 1) * 1.0 / quarter_)), 9, note, velocity));
                            }
                        }
                        else if (runningEvent == 10)
                        {
                            //key pressure
                        }
                        else if (runningEvent == 11)
                        {
                            //control change
                        }
                        else if (runningEvent == 12)
                        {
                            //program change
                            delta_offset = 1;
                        }
                        else if (runningEvent == 13)
                        {
                            //channel pressure
                            delta_offset = 1;
                        }
                        else if (runningEvent == 14)
                        {
                            //pitch wheel
                        }

                        // Every event, meta events included, widens the first/last range.
                        if (firstEvent_ > time * 1.0f / quarter_)
                        {
                            firstEvent_ = time * 1.0f / quarter_;
                        }
                        if (lastEvent_ < time * 1.0f / quarter_)
                        {
                            lastEvent_ = time * 1.0f / quarter_;
                        }
                        // Skips the data bytes; the branches above only read them without
                        // advancing i.
                        i += delta_offset;
                    }
                    // Orders the parsed events by MidiEvent's own comparison, then drops the raw
                    // bytes.
                    track.events_.Sort();
                    track.midiData_ = null;
                }
                stream.Close();
                // Without markers, the loop spans the whole file from the first event to the last.
                if(loopEnd_ < 0.0f)
                {
                    loopEnd_ = lastEvent_;
                }
                if(loopStart_ < 0.0f)
                {
                    loopStart_ = firstEvent_;
                }
                // Tracks without their own markers inherit the file-wide loop points.
                for (int i = 0; i < tracks_.Count; i++)
                {
                    if(tracks_[i].loopStart_ == -1.0f)
                    {
                        tracks_[i].loopStart_ = loopStart_;
                    }
                    if(tracks_[i].loopEnd_ == (-1.0f))
                    {
                        tracks_[i].loopEnd_ = loopEnd_;
                    }
                }
                // Rewinds, then derives combinedTempo_ from the file's tempo and the current rate.
                currentTime_ = 0.0f;
                updateCombinedTempo(midiTempo_, rate_);
            }
        }
        /// <summary>
        /// Switches to tempo / rate while keeping the position in quarter notes. It scales the
        /// samples elapsed since the start by new/old tempo, moving soundStartTime_ forward by
        /// elapsed * (1 - new/old). For example, 88200 samples elapsed at 0.5 s per quarter is 4
        /// quarters; at 0.25 the start moves 44100 ahead, leaving 44100 samples, still 4 quarters.
        /// </summary>
        private void updateCombinedTempo(float tempo, float rate)
        {
            var time = soundStartTime_.timeDifference(lastUpdatedTime_);
            double mult = 1.0 - ((tempo / rate) / combinedTempo_);
            soundStartTime_ = soundStartTime_.getFutureStamp((long)(time * mult));
            rate_ = rate;
            combinedTempo_ = tempo / rate;
        }

        /// <summary>
        /// Changes the rate while keeping the position, then reapplies pitch so live notes sound at
        /// rate times pitch.
        /// </summary>
        public void setPlayRate(float rate)
        {
            updateCombinedTempo(midiTempo_, rate);
            setPitch(pitch_);
        }

        /// <summary>
        /// Loads the clip's audio data and stores it in the track's bank at slot index, the MIDI
        /// note number whose events will play it. The track needs a bank from
        /// allocateNewInstrumentBank first.
        /// </summary>
        public void loadInstrument(MidiTrack track, int index, AudioClip clip)
        {
            //load the instrument clip:
            clip.LoadAudioData();
            Dbg.Assert(track.instrumentBank_ < instrument_.Count, "attempted to use instrument bank {0} when only {1} have been created", track.instrumentBank_, instrument_.Count);
            instrument_[track.instrumentBank_].sample[index] = clip;
        }

        //find a track with a certain name
        public int findTrack(string name)
        {
            for (int i = 0; i < tracks_.Count; i++)
            {
                if (tracks_[i].name() == name)
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Index of this exact track object, compared by reference, or -1.
        /// </summary>
        public int findTrack(MidiTrack track)
        {
            for (int i = 0; i < tracks_.Count; i++)
            {
                if (tracks_[i] == track)
                {
                    return i;
                }
            }
            return -1;
        }
        
        /// <summary>
        /// Does nothing if already playing. startTime is in quarter notes: the start stamp is
        /// placed startTime * combinedTempo_ seconds before now, so currentTime_ begins at
        /// startTime, and the fade is reset to full. For example, play(-1) at 0.5 s per quarter
        /// puts the start 22050 samples in the future.
        /// </summary>
        public void play(float startTime)
        {
            if (state_ == MidiState.ACTIVE) {
                return;
            }
            lastUpdatedTime_ = new SoundTimeStamp((long)(AudioSettings.dspTime * 44100.0));
            soundStartTime_ = lastUpdatedTime_.getFutureStamp((long)(-startTime * 44100.0f * combinedTempo_));
            // seekTime takes seconds, so the quarter-note start is scaled by combinedTempo_ here
            // and divided back inside.
            seekTime(startTime * combinedTempo_);
            state_ = MidiState.ACTIVE;
            fade_ = 1.0f;
            fade_speed_ = 0.0f;
        }
        /// <summary>
        /// Sets currentTime_ from a time in seconds and moves every track to its first event at or
        /// after that position. Events skipped over are not played.
        /// </summary>
        public void seekTime(float time)
        {
            currentTime_ = time / combinedTempo_;
            for (int trackIt = 0; trackIt < tracks_.Count; trackIt++)
            {
                var track = tracks_[trackIt];
                track.currentLocation_ = 0;
                while (track.currentLocation_ < track.events_.Count
                    && track.events_[track.currentLocation_].time < currentTime_)
                {
                    track.currentLocation_++;
                }
            }
        }

        /// <summary>
        /// Moves one track to the current time, remembering the last event it passes. If that event
        /// is a note-on and the track is ACTIVE with a bank, the note is started part-way through
        /// so it lines up with the other tracks.
        /// </summary>
        public void seekTrack(MidiTrack currentTrack)
        {
            currentTrack.currentLocation_ = 0;
            while (currentTrack.currentLocation_ < currentTrack.events_.Count
                && currentTrack.events_[currentTrack.currentLocation_].time < currentTime_)
            {
                currentTrack.currentEvent_ = currentTrack.events_[currentTrack.currentLocation_];
                currentTrack.currentLocation_++;
            }

            if(currentTrack.instrumentBank_ >= 0 && currentTrack.currentEvent_ != null)
            {
                //generate a note with this track's instrument and other parameters specified
                double dspTime = AudioSettings.dspTime;
                //generate a new note if the current event is a note
                //and the track is active
                if (currentTrack.currentEvent_.type == 9 && currentTrack.status() == MidiState.ACTIVE)
                {
                    MidiTrack track = currentTrack;
                    AudioClip sample = instrument(currentTrack.instrumentBank_).sample[currentTrack.currentEvent_.param1];
                    var eventVolume = currentTrack.currentEvent_.param2 / 100.0f;
                    var pitch = 1.0f;

                    // Same timing as oldTick: MIDI_DELAY ahead, plus the event's distance from
                    // currentTime_ in seconds, which is negative for an event already passed.
                    double when = dspTime + MIDI_DELAY
                        + (currentTrack.currentEvent_.time - currentTime_) * combinedTempo_;
                    MidiActiveNote note = createNote(track);
                    note.vol = eventVolume;
                    note.pitch = pitch;
                    note.handle.volume = eventVolume
                        * (track.muted_ ? 0 : track.volume_)
                        * volume_ * fade_ * instrument(track.instrumentBank_).vol;
                    note.handle.pitch = rate_ * pitch_ * track.pitch_ * note.pitch;
                    note.handle.clip = sample;

                    // When the computed start is already past, playback begins at the matching
                    // offset into the clip instead. For example, a 44100 Hz clip due 0.3 s ago
                    // starts at sample 13230.
                    if (dspTime > when)
                    {
                        //seconds -> samples * seconds/sample
                        note.handle.timeSamples = (int)(note.handle.clip.frequency * note.pitch * (dspTime - when));
                        note.handle.Play();
                    }
                    else
                    {
                        note.handle.PlayScheduled(when);
                    }
                }
            }
        }

        //tells the midi file to "warp" over a certain area, for loop purposes
        public void addSkipPoint(float from, float to)
        {
            // from and to are in quarter notes. updateCurrentTime checks them only on frames where
            // no loop wrap occurs.
            skipPoints.Add(new std.pair<float, float>(from, to));
        }

        public void clearSkipPoints()
        {
            skipPoints.Clear();
        }

        /// <summary>
        /// Disables playback and stops every sounding note. While disabled, the position stays
        /// frozen.
        /// </summary>
        public void stop()
        {
            state_ = MidiState.DISABLED;
            stopTracks();
        }
        /// <summary>
        /// Like stop, but leaves the PAUSED state, which tick does not turn into DISABLED.
        /// </summary>
        public void pause()
        {
            state_ = MidiState.PAUSED;
            stopTracks();
        }

        /// <summary>
        /// Returns every note of every track to the pool. deleteNote hands back the previous index,
        /// so the loop does not skip the note shifted into place.
        /// </summary>
        private void stopTracks()
        {
            for (int j = tracks_.Count, i = 0; i < j; i++)
            {
                MidiTrack track = tracks_[i];
                for (int k = 0; k < track.note_.Count; k++)
                {
                    k = deleteNote(track, k); //stops it and returns it to the pool
                }
                track.note_.Clear();
            }
        }

        /// <summary>
        /// Stops playback and forgets all banks and tracks.
        /// </summary>
        public void deleteActive()
        {
            stop();
            instrument_.Clear();
            tracks_.Clear();
        }

        /// <summary>
        /// Advances playback to the given clock stamp. It steps the fade, derives currentTime_ in
        /// quarter notes from soundStartTime_, applies loop and skip points, then lets oldTick
        /// schedule the events reached.
        /// </summary>
        public void updateCurrentTime(SoundTimeStamp time)
        {
			if(state_ == MidiState.DISABLED || state_ == MidiState.PAUSED)
			{
                // While stopped or paused, the start stamp moves with the clock, so the position
                // does not advance.
                soundStartTime_ = soundStartTime_.getFutureStamp(lastUpdatedTime_.timeDifference(time));
                lastUpdatedTime_ = time;
                return;
			}

			//tick the fade if it's on
			if(fade_speed_ != 0.0f)
			{
				// fade_speed_ is per second, so the elapsed samples are converted at 44100 per
				// second.
				fade_ += fade_speed_ * lastUpdatedTime_.timeDifference(time) / 44100.0f;
				// Rising fades finish once fade_ reaches the target, falling ones once it drops
				// below it. For example, from 1 at speed -0.5 toward 0, the target is reached
				// after two seconds.
				if(((fade_speed_ > 0.0f) == (fade_ >= fadeTarget_))
				    )
				{
					//snap to fade target
					fade_ = fadeTarget_;
					fade_speed_ = 0.0f;
				}
                // Pushes the new fade into every live note's volume.
                setVolume(volume_);
			}
			// A gap of more than half a second (22050 samples) is absorbed by moving the start, so
			// the position does not advance across a stalled frame.
			if (lastUpdatedTime_.timeDifference(time) > 22050)
			{ 
                soundStartTime_ = soundStartTime_.getFutureStamp(lastUpdatedTime_.timeDifference(time));
            }
            lastUpdatedTime_ = time;
            // Converts elapsed samples to seconds, then to quarter notes.
            currentTime_ = soundStartTime_.timeDifference(time) / 44100.0f / combinedTempo_;
            if (currentTime_ < loopEnd_)
            {
                currentLoopEnd_ = loopEnd_;
            }
            // Past the loop end: plays out events up to the end, seeks every track to loopStart_
            // and moves the start forward by the loop length. For example, a loop from 4 to 20 hit
            // at 20.1 continues at 4.1.
            if (currentTime_ > currentLoopEnd_)
            {
                currentTime_ = currentLoopEnd_;
                oldTick();
                //hit the loop point and reset
                seekTime(loopStart_ * combinedTempo_);
                soundStartTime_ =
                    soundStartTime_.getFutureStamp((long)(44100.0 * (currentLoopEnd_ - loopStart_) * combinedTempo_));
                currentTime_ = soundStartTime_.timeDifference(time) / 44100.0f / combinedTempo_;
            }
            else
            {
                for (int j = 0; j < skipPoints.Count; j++)
                {
                    // Inside a skip range: plays out events up to its start, seeks to its end and
                    // moves the start back by its length. For example, (8, 12) hit at 8.2
                    // continues at 12.2.
                    if(currentTime_ >= skipPoints[j].first
                        && currentTime_ < skipPoints[j].second)
                    { 
                        currentTime_ = skipPoints[j].first;
                        oldTick();
                        //hit the skip point and jump over it
                        seekTime(skipPoints[j].second * combinedTempo_);
                        soundStartTime_ = soundStartTime_.getFutureStamp((int)(44100.0 * (skipPoints[j].first - skipPoints[j].second) * combinedTempo_));
                        currentTime_ = soundStartTime_.timeDifference(time) / 44100.0f / combinedTempo_;
                    }
                }
            }
            // Schedules everything up to the new position.
            oldTick();
        }

        /// <summary>
        /// Walks each track's events up to and including currentTime_, scheduling note-ons and
        /// note-off end times MIDI_DELAY seconds ahead at their offset from now, then returns
        /// finished notes to the pool. Note events index instrument_ by instrumentBank_, so such
        /// tracks need a bank.
        /// </summary>
        public void oldTick()
        {
            for (int j = tracks_.Count, i = 0; i < j; i++)
            {
                MidiTrack track = tracks_[i];
                int event_count = track.events_.Count;
                //match up to the current time
                while (track.currentLocation_ < event_count
                    && track.events_[track.currentLocation_].time <= currentTime_)
                {
                    track.currentEvent_ = track.events_[track.currentLocation_];
                    double when = AudioSettings.dspTime + MIDI_DELAY
                        + (track.currentEvent_.time - currentTime_) * combinedTempo_;
                    // Note-ons sound only on ACTIVE tracks. Velocity is divided by 100 for the
                    // note volume, so 127 gives 1.27.
                    if (track.currentEvent_.type == 9)
                    {
                        int velocity = track.currentEvent_.param2;
                        if (track.status() == MidiState.ACTIVE) { 
                            generateNote(track, instrument_[track.instrumentBank_].sample[track.currentEvent_.param1], velocity / 100.0f, 1.0f, when);
                        }
                    }
                    else if (track.currentEvent_.type == 8)
                    {
                        int note = track.currentEvent_.param1;
                        // A note-off ends every note of the track that uses this note number's
                        // clip, and also any of its notes that is not playing.
                        for (int k = 0; k < track.note_.Count; k++)
                        {
                            if (track.note_[k].handle.clip == instrument_[track.instrumentBank_].sample[note] //only this note's sound
                                || !track.note_[k].handle.isPlaying)
                            {
                                track.note_[k].handle.SetScheduledEndTime(when);
                            }
                        }
                    }
                    track.currentLocation_++;
                }
                //delete all the notes that are not playing anymore
                for (int k = 0; k < track.note_.Count; k++)
                {
                    // deleteNote returns k - 1, so the next loop step re-checks the note that
                    // moved into index k.
                    if (!track.note_[k].handle.isPlaying)
                    {
                        k = deleteNote(track, k);
                    }
                }
            }
        }

        /// <summary>
        /// Stops and pools every note of one track without changing the track's state.
        /// </summary>
        public void stopTrackSounds(MidiTrack track)
        {
            for (int i = 0; i < track.note_.Count; i++)
            {
                i = deleteNote(track, i); //stops it and returns it to the pool
            }
            track.note_.Clear();
        }
        /// <summary>
        /// Stores the track volume and recomputes each live note as note volume × track volume (0
        /// when muted) × global volume × fade × bank volume, the same product generateNote uses.
        /// </summary>
        public void setTrackVolume(MidiTrack track, float vol)
        {
			track.volume_ = vol;
			for(int j = track.note_.Count, i = 0; i < j; i++) { 
				track.note_[i].handle.volume = (track.muted_ ? 0 : 1) *
					(fade_ * volume_) * track.volume_ * track.note_[i].vol * instrument_[track.instrumentBank_].vol;
			}
        }

        /// <summary>
        /// Recomputes each live note's pitch as rate × global pitch × track pitch × note pitch.
        /// </summary>
        public void setTrackPitch(MidiTrack track, float pitch)
        {
            track.pitch_ = pitch;
            for (int j = track.note_.Count, i = 0; i < j; i++)
            {
                track.note_[i].handle.pitch = rate_ * pitch_ * track.pitch_ * track.note_[i].pitch;
            }
        }
        /// <summary>
        /// Starts a fade toward vol at velocity units per second, flipping the sign when the target
        /// is below the current fade. The fade only advances while playing, and play resets it to
        /// 1.
        /// </summary>
        public void setFade(float vol, float velocity)
        {
            fade_speed_ = velocity;
            fadeTarget_ = vol;
			//start the fade
			if(fadeTarget_ < fade_)
			{ 
				fade_speed_ = -velocity;
			}
        }
        /// <summary>
        /// Stores the global volume and reapplies every track's volume to its live notes.
        /// </summary>
        public void setVolume(float volume)
        {
            volume_ = volume;
            for (int j = tracks_.Count, i = 0; i < j; i++)
            {
                setTrackVolume(tracks_[i], tracks_[i].volume_);
            }
        }
        /// <summary>
        /// Stores the global pitch and reapplies every track's pitch to its live notes.
        /// </summary>
        public void setPitch(float pitch)
        {
            pitch_ = pitch;
            for (int j = tracks_.Count, i = 0; i < j; i++)
            {
                setTrackPitch(tracks_[i], tracks_[i].pitch_);
            }
        }

        /// <summary>
        /// Stops the note, reparents its object under this component, deactivates it and puts it in
        /// the pool. Returns del - 1 so callers stepping forward revisit the same index.
        /// </summary>
        private int deleteNote(MidiTrack track, int del)
        {
            track.note_[del].handle.Stop();

            //move this back to the pool
            track.note_[del].obj.gameObject.transform.parent = gameObject.transform;
            //Set the object at this parent to an unactive state
            track.note_[del].obj.SetActive(false);
            //add it to the pool
            notePool.Add(track.note_[del]);

            track.note_.RemoveAt(del);

            return del - 1;
        }
        /// <summary>
        /// Reuses the first pooled note whose source is not playing, or makes a new one. It then
        /// resets the start sample and minDistance, adds the note to the track and parents it at
        /// the origin of track.obj, which must be set.
        /// </summary>
        private MidiActiveNote createNote(MidiTrack track) {
            //try to find an unused element from the pool
            MidiActiveNote note = null;
            for(int i = 0; i < notePool.Count; i++) {
                if(!notePool[i].handle.isPlaying) {
					note = notePool[i];
					notePool.Remove(note);
                    note.handle.clip = null;
					break;
                }
            }
            if(note == null) { 
				note = new MidiActiveNote();
            }

			note.handle.timeSamples = 0;
			// minDistance carries volumeScale; setVolumeScale updates it on live notes.
			note.handle.minDistance = volumeScale;
			track.note_.Add(note);
			note.obj.transform.parent = track.obj.transform;
			note.obj.transform.localPosition = Vector3.zero;
			note.obj.SetActive(true);
            return note;
        }
        /// <summary>
        /// Starts a pooled note on the track at DSP time 'when', with the same volume and pitch
        /// products as setTrackVolume and setTrackPitch.
        /// </summary>
        private void generateNote(MidiTrack track,
                                  AudioClip sample,
                                  float eventVolume,
                                  float pitch,
                                  double when)
        {
			//try to find an unused element from the pool
			MidiActiveNote note = createNote(track);
			note.vol = eventVolume;
			note.pitch = pitch;
            note.handle.volume = eventVolume
                                    * (track.muted_ ? 0 : track.volume_)
                                    * volume_ * fade_ * instrument_[track.instrumentBank_].vol;
            note.handle.pitch = rate_ * pitch_ * track.pitch_ * note.pitch;
            note.handle.clip = sample;
			note.handle.PlayScheduled (when);
        }
		/// <summary>
		/// Same as the scheduled overload, but plays at once.
		/// </summary>
		private void generateNote(MidiTrack track,
								  AudioClip sample,
								  float eventVolume,
								  float pitch)
		{
			//try to find an unused element from the pool
			MidiActiveNote note = createNote(track);
			note.vol = eventVolume;
			note.pitch = pitch;
			note.handle.volume = eventVolume
				* (track.muted_ ? 0 : track.volume_)
				* volume_ * fade_ * instrument_[track.instrumentBank_].vol;
			note.handle.pitch = rate_ * pitch_ * track.pitch_ * note.pitch;
			note.handle.clip = sample;
			note.handle.Play();
		}
		/// <summary>
		/// Plays a bank sample on a track, chosen by index, immediately and outside the event
		/// timeline. oldTick returns the note to the pool once it stops playing.
		/// </summary>
		public void playSound(int audioTrack, int sample, float volume, float pitch)
		{
			MidiTrack track = this.track(audioTrack);
			generateNote(track, instrument_[track.instrumentBank_].sample[sample], volume, pitch);
        }
        public int instrumentCount()
        {
            return instrument_.Count;
        }
        public MidiSampleBank instrument(int index)
        {
            return instrument_[index];
        }
        public MidiState State
        {
            get
            {
                return (state_);
            }
        }

        /// <summary>
        /// Quarter notes per minute with the rate applied. For example, 0.5 s per quarter at rate 2
        /// gives 60 / 0.25 = 240.
        /// </summary>
        [AdvancedInspector.Inspect]
        public float BPM
        {
            get
            {
                return 60 / combinedTempo_;
            }
        }
        /// <summary>
        /// Seconds per quarter note from the file, without the rate.
        /// </summary>
        [AdvancedInspector.Inspect]
        public float MidiTempo
        {
            get
            {
                return midiTempo_;
            }
        }
        [AdvancedInspector.Inspect]
        public float MidiCombinedTempo
        {
            get
            {
                return combinedTempo_;
            }
        }

        [AdvancedInspector.Inspect]
        public float Rate
        {
            get
            {
                return rate_;
            }
        }
        [AdvancedInspector.Inspect]
        public int TicksPerQuarterNote
        {
            get
            {
                return quarter_;
            }
        }

        /// <summary>
        /// Stores the scale and copies it into the minDistance of every live note; new notes pick
        /// it up in createNote.
        /// </summary>
        public void setVolumeScale(float v)
        {
            volumeScale = v;
            for (int j = tracks_.Count, i = 0; i < j; i++)
            {
                MidiTrack track = tracks_[i];
                for (int k = 0; k < track.note_.Count; k++)
                {
                    track.note_[k].handle.minDistance = volumeScale;
                }
            }
        }

        /// <summary>
        /// Ignores a null track. Muting zeroes the track's note volumes. Unmuting while disabled
        /// restarts playback from the one-beat lead-in, which matters because tick stops the file
        /// once every active track is muted.
        /// </summary>
        public void muteTrack(MidiTrack track, bool muted)
        {
            if (track != null)
            {
                track.muted_ = muted;
                setTrackVolume(track, track.volume_);
                if (!muted && state_ == MidiState.DISABLED)
                {
                    this.play(-1.0f);
                }
            }
        }
    }
}
