/*
 * Builds standard MIDI files in memory and checks how they are parsed and played. Smf writes one
 * track's bytes with delta-time encoding, and Smf.File joins tracks under a header into a
 * TextAsset. The parsing tests feed that asset to MidiFile.readMidi directly. The playback tests
 * load it through MidiManager, bind track instances to GameObjects, and advance engine frames
 * until AudioSettings.dspTime reaches chosen moments. At each moment they check which clips are
 * sounding and at what volume or pitch. Each test starts from Engine.Reset(), so clips, logs and
 * DSP time never carry over from a previous test.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityCommon.Midi;
using UnityEngine;
using Xunit;

/// <summary>Writes one track of a small standard MIDI file (division 480 ticks a quarter).</summary>
sealed class Smf
{
    /// <summary>
    /// The track's event bytes without the chunk header; last is the tick of the previous event, so
    /// At can take absolute ticks and store only the difference, and callers must pass ticks in
    /// non-decreasing order.
    /// </summary>
    readonly List<byte> data = new List<byte>();
    int last;

    public Smf At(int tick, params int[] bytes)
    {
        int d = tick - last;
        last = tick;
        // The variable-length delta is built from the low 7 bits upward, with 0x80 set on every
        // byte but the last: 480 = 3·128 + 96 gives 0x60 first, then 0x83 inserted in front,
        // written 0x83 0x60.
        var vlq = new List<byte> { (byte)(d & 0x7F) };
        for (d >>= 7; d > 0; d >>= 7) vlq.Insert(0, (byte)(0x80 | (d & 0x7F)));
        data.AddRange(vlq);
        data.AddRange(bytes.Select(b => (byte)b));
        return this;
    }

    /// <summary>
    /// The length goes out as a single byte, so bodies must stay under 128 characters; the test
    /// with a 130-byte body writes its length bytes by hand instead.
    /// </summary>
    public Smf Meta(int tick, int type, string body) =>
        At(tick, new[] { 0xFF, type, body.Length }.Concat(body.Select(c => (int)c)).ToArray());
    public Smf Name(string name) => Meta(0, 0x03, name);
    /// <summary>
    /// The microseconds per quarter become three big-endian bytes carried as chars, for example
    /// 500000 = 0x07A120 gives 0x07, 0xA1, 0x20, which Meta then writes back out as bytes.
    /// </summary>
    public Smf Tempo(int usPerQuarter) => Meta(0, 0x51, new string(new[] { (char)(usPerQuarter >> 16), (char)((usPerQuarter >> 8) & 0xFF), (char)(usPerQuarter & 0xFF) }));
    public Smf Mark(int tick, char c) => Meta(tick, 0x06, c.ToString());
    public Smf On(int tick, int note, int velocity = 100) => At(tick, 0x90, note, velocity);
    public Smf Off(int tick, int note) => At(tick, 0x80, note, 0);

    /// <summary>
    /// Appends the end-of-track meta event at the last tick used, with a zero delta, so each Smf
    /// should be written into a file only once. The chunk is then the ASCII tag, a 4-byte
    /// big-endian length and the data.
    /// </summary>
    byte[] Chunk()
    {
        At(last, 0xFF, 0x2F, 0x00);
        return Encoding.ASCII.GetBytes("MTrk").Concat(Be(data.Count, 4)).Concat(data).ToArray();
    }

    /// <summary>
    /// Writes the n lowest bytes of v from most to least significant, for example Be(480, 2) gives
    /// 0x01 0xE0.
    /// </summary>
    static byte[] Be(int v, int n) => Enumerable.Range(0, n).Select(i => (byte)(v >> (8 * (n - 1 - i)))).ToArray();

    /// <summary>
    /// The header chunk always has length 6, then the format, the track count and a division of 480
    /// ticks a quarter, each as 2 big-endian bytes.
    /// </summary>
    public static TextAsset File(int format, params Smf[] tracks) =>
        new TextAsset(Encoding.ASCII.GetBytes("MThd").Concat(Be(6, 4)).Concat(Be(format, 2)).Concat(Be(tracks.Length, 2))
            .Concat(Be(480, 2)).Concat(tracks.SelectMany(t => t.Chunk())).ToArray()) { name = "song" };
}

[Collection("Engine")]
public class MidiTests
{
    /// <summary>
    /// 88200 samples at 44100 Hz in one channel give each clip its length, longer than any note
    /// these tests play.
    /// </summary>
    readonly AudioClip c4, d4, e4; // two seconds each

    public MidiTests()
    {
        // xUnit makes a new instance for each test, so every test begins from a reset engine
        // before its clips are created.
        Engine.Reset();
        c4 = AudioClip.Create("C4", 88200, 1, 44100, false);
        d4 = AudioClip.Create("D4", 88200, 1, 44100, false);
        e4 = AudioClip.Create("E4", 88200, 1, 44100, false);
    }

    /// <summary>
    /// 500000 microseconds a quarter is 120 beats a minute, and the tests turn ticks into seconds
    /// from it: 480 ticks are 0.5 s.
    /// </summary>
    static Smf Conductor() => new Smf().Name("Conductor").Tempo(500000); // 0.5 s a quarter

    // Piano loops over two quarters: C4 for the first, D4 for the second.
    static TextAsset Song() => Smf.File(1, Conductor(),
        new Smf().Name("Piano").Mark(0, '[').On(0, 60).Off(400, 60).On(480, 62).Off(880, 62).Mark(960, ']'));

    /// <summary>
    /// Maps notes 60, 62 and 64 to the C4, D4 and E4 clips, so a sounding clip's name shows which
    /// note played.
    /// </summary>
    MidiNoteTrackConfig Config(string name) => new MidiNoteTrackConfig
    {
        TrackName = name,
        notes = new[] { (60, c4), (62, d4), (64, e4) }.Select(n => new MidiNoteTrackConfig.NoteSample { note = n.Item1, instrument = n.Item2 }).ToArray()
    };

    static MidiManager Loaded(TextAsset song, bool autoPlay = true)
    {
        MidiManager manager = new GameObject("midi").AddComponent<MidiManager>();
        manager.Load(song, -1f, autoPlay);
        return manager;
    }

    /// <summary>
    /// Fails the test if DSP time has not reached t within 400 engine frames, rather than looping
    /// forever.
    /// </summary>
    static void RunTo(double t) => Assert.True(Engine.RunUntil(() => AudioSettings.dspTime >= t, 400));

    // Names of the clips the track is sounding right now (started, not yet ended).
    static string Sounding(MidiTrack track) =>
        string.Join(",", track.note_.Where(n => n.handle.isPlaying && n.handle.time > 0f).Select(n => n.handle.clip.name));

    [Fact]
    public void ReadMidiGivesTracksEventsTempoAndLoopBounds()
    {
        // Piano's loop markers sit at ticks 480 and 1440, which is 1 and 3 quarters; Bass has no
        // markers and ends at 1920 ticks, which is 4 quarters.
        var piano = new Smf().Name("Piano").Mark(480, '[').On(480, 60)
            .At(960, 62, 80)        // running status: note-on D4 ...
            .At(960, 60, 0)         // ... then C4 off as a velocity-0 note-on, written after it at the same tick
            .Off(1440, 62).Mark(1440, ']');
        var bass = new Smf().Name("Bass").On(0, 36).Off(1920, 36);
        MidiFile midi = new GameObject("m").AddComponent<MidiFile>();

        midi.readMidi(Smf.File(1, Conductor(), piano, bass));

        Assert.Equal(3, midi.tracks());
        Assert.Equal(new[] { "Conductor", "Piano", "Bass" }, Enumerable.Range(0, 3).Select(i => midi.track(i).name()));
        // Event times are in quarters, so times 480 gives ticks. Note-ons are expected one tick
        // late and note-offs one tick early: the on at 480 reads as 481, the off at 960 as 959.
        // That puts the velocity-0 note-on, stored as type 8, ahead of the D4 on written before it
        // at the same tick.
        Assert.Equal(new[] { (481f, 9, 60, 100), (959f, 8, 60, 0), (961f, 9, 62, 80), (1439f, 8, 62, 0) },
            midi.track(1).events_.Select(e => (e.time * 480f, e.type, e.param1, e.param2)));
        Assert.Equal(0.5f, midi.MidiTempo);
        // BPM is 60 divided by the 0.5 s quarter, that is 120.
        Assert.Equal(120f, midi.BPM);
        Assert.Equal((0f, 4f), (midi.firstEvent(), midi.lastEvent()));
        Assert.Equal((1f, 3f), (midi.loopStart(), midi.loopEnd()));
        Assert.Equal((1f, 3f), (midi.track(2).loopStart(), midi.track(2).loopEnd())); // no markers: the file's

        // A header that is not MThd leaves the same MidiFile with no tracks at all, and the
        // failure is only logged.
        midi.readMidi(new TextAsset(Encoding.ASCII.GetBytes("RIFF....WAVE")) { name = "wave" });
        Assert.Equal(0, midi.tracks());
        Assert.Contains(Engine.Logs, l => l.StartsWith("Log: bad midi header in wave"));
    }

    [Fact]
    public void LoadDisablesTracksPlaysOrPausesAndFiresEvents()
    {
        MidiManager manager = new GameObject("midi").AddComponent<MidiManager>();
        int loads = 0, unloads = 0;
        manager.OnLoad += () => loads++;
        manager.OnUnload += () => unloads++;
        // Play and Stop before any Load each log one error and change nothing else.
        manager.Play();
        manager.Stop();
        Assert.Equal(2, Engine.Logs.Count(l => l.StartsWith("Error: ERROR: Attempting to")));

        manager.Load(Song(), -1f, false);
        Assert.True(manager.IsLoaded);
        Assert.All(Enumerable.Range(0, manager.Midi.tracks()), i => Assert.Equal(MidiState.DISABLED, manager.Midi.track(i).status()));
        Assert.Equal(MidiState.PAUSED, manager.Midi.State);
        // Loading again while a song is loaded first unloads it, which is why loads is 2 but
        // unloads is only 1 here.
        manager.Load(Song());
        Assert.NotEqual(MidiState.PAUSED, manager.Midi.State);
        Assert.Equal((2, 1), (loads, unloads));

        manager.Unload();
        // A second Unload with nothing loaded raises no event, so unloads stays 2.
        manager.Unload();
        Assert.Equal(2, unloads);
        Assert.False(manager.IsLoaded);
        Assert.Equal(0, manager.Midi.tracks());
    }

    [Fact]
    public void AudioTrackInstancePlaysItsNotesOnScheduleAndLoops()
    {
        MidiManager manager = Loaded(Song());
        GameObject first = new GameObject("first");
        double t0 = AudioSettings.dspTime;
        // Binding a config to a GameObject activates the file's track of the same name and makes
        // the file active as well; the track's sample bank takes its name, samples and volume from
        // the config.
        MidiTrack track = manager.AddAudioTrackInstance(first, Config("Piano"), false, 1f);

        Assert.Equal((MidiState.ACTIVE, first), (track.status(), track.obj));
        MidiSampleBank bank = manager.Midi.instrument(track.instrument());
        Assert.Equal(("Piano", c4, 1f), (bank.name, bank.sample[60], bank.vol));
        Assert.Equal((0f, 2f), (manager.Midi.loopStart(), manager.Midi.loopEnd()));
        Assert.Equal(MidiState.ACTIVE, manager.Midi.State);

        // Play starts one quarter before the loop; each note sounds MIDI_DELAY (0.5 s) after its event.
        RunTo(t0 + 0.95);
        Assert.Equal("", Sounding(track));
        Assert.Equal(c4, track.note_.Single().handle.clip); // scheduled, not started
        RunTo(t0 + 1.1);
        Assert.Equal("C4", Sounding(track));
        // The playing C4's position must equal the time since t0 + 1.0 to within 10 ms, which
        // shows it started on schedule.
        Assert.InRange(track.note_[0].handle.time, AudioSettings.dspTime - t0 - 1.0 - 0.01, AudioSettings.dspTime - t0 - 1.0);
        RunTo(t0 + 1.45);
        Assert.Equal("", Sounding(track)); // C4 ended at its note-off (t0 + 1.4)
        RunTo(t0 + 1.6);
        Assert.Equal("D4", Sounding(track));
        RunTo(t0 + 2.1);
        Assert.Equal("C4", Sounding(track)); // looped back

        // A second instance of the same track name adds a new track sharing the first's
        // instrument, so the file now has Conductor and two Piano tracks. The shared bank volume
        // drops from 1 to 4/5.
        MidiTrack second = manager.AddAudioTrackInstance(new GameObject("second"), Config("Piano"), false, 1f);
        Assert.NotSame(track, second);
        Assert.Equal(("Piano", track.instrument(), 3), (second.name(), second.instrument(), manager.Midi.tracks()));
        Assert.Equal(4f / 5f, bank.vol);
        Assert.DoesNotContain(Engine.Logs, l => l.StartsWith("Exception") || l.StartsWith("Assert"));
    }

    [Fact]
    public void PlaybackJumpsOverSkipPoints()
    {
        // A loops over quarter 0..1, B over 2..3: the gap 1..2 is skipped.
        MidiManager manager = Loaded(Smf.File(1, Conductor(),
            new Smf().Name("A").Mark(0, '[').On(0, 60).Off(400, 60).Mark(480, ']').On(720, 62).Off(800, 62),
            new Smf().Name("B").Mark(960, '[').On(960, 64).Off(1360, 64).Mark(1440, ']')));
        double t0 = AudioSettings.dspTime;
        MidiTrack a = manager.AddAudioTrackInstance(new GameObject("a"), Config("A"), false, 1f);
        MidiTrack b = manager.AddAudioTrackInstance(new GameObject("b"), Config("B"), false, 1f);
        Assert.Equal((0f, 3f), (manager.Midi.loopStart(), manager.Midi.loopEnd()));

        RunTo(t0 + 1.1);
        Assert.Equal(("C4", ""), (Sounding(a), Sounding(b)));
        RunTo(t0 + 1.6);
        Assert.Equal(("", "E4"), (Sounding(a), Sounding(b))); // A's D4 at 1.5 q never plays
        RunTo(t0 + 2.1);
        Assert.Equal(("C4", ""), (Sounding(a), Sounding(b)));
    }

    [Fact]
    public void RemoveMuteVolumeAndMixReachTheNotes()
    {
        MidiManager manager = Loaded(Song());
        double t0 = AudioSettings.dspTime;
        GameObject first = new GameObject("first");
        MidiTrack one = manager.AddAudioTrackInstance(first, Config("Piano"), false, 1f);
        MidiTrack two = manager.AddAudioTrackInstance(new GameObject("second"), Config("Piano"), false, 0.5f);
        RunTo(t0 + 1.1);
        AudioSource note = one.note_.First(n => n.handle.clip == c4).handle;
        // The track instance's volume multiplies in: 0.8 × 0.5 = 0.4. Unmuting restores it, and
        // the manager's volume of 0.5 then gives 0.8 × 0.5 × 0.5 = 0.2.
        Assert.Equal(0.8f, note.volume, 4); // velocity 100, bank 4/(3+2)

        manager.volumeTrack(one, 0.5f);
        Assert.Equal(0.4f, note.volume, 4);
        manager.muteTrack(one, true);
        Assert.Equal(0f, note.volume);
        manager.muteTrack(one, false);
        manager.SetVolume(0.5f);
        Assert.Equal(0.2f, note.volume, 4);
        manager.SetVolumeScale(2f);
        // The volume scale reaches the playing source as its minDistance, not its volume.
        Assert.Equal(2f, note.minDistance);
        manager.Midi.setPitch(1.5f);
        Assert.Equal(1.5f, note.pitch);
        // The fade starts from the current 0.2, so a reading between 0.01 and 0.19 at t0 + 1.3
        // shows it is under way. By t0 + 1.7 even the second instance's newly started D4 begins
        // silent.
        manager.Midi.setFade(0f, 2f); // to silence in half a second
        RunTo(t0 + 1.3);
        Assert.InRange(note.volume, 0.01f, 0.19f);
        RunTo(t0 + 1.7);
        Assert.Equal(0f, two.note_.First(n => n.handle.clip == d4).handle.volume);

        // An anim instance for a name already bound returns that same track; a name no track has
        // gives null.
        Assert.Same(one, manager.AddAnimTrackInstance(null, new MidiAnimTrackConfig { TrackName = "Piano" }));
        Assert.Null(manager.AddAnimTrackInstance("Drums"));

        // Removing one instance stops its notes and disables the track. The file stays active
        // while another instance remains; removing the last marks that track deleted and disables
        // the file.
        manager.RemoveTrackInstance(one);
        Assert.Equal((MidiState.DISABLED, 0), (one.status(), one.note_.Count));
        Assert.Equal(MidiState.ACTIVE, manager.Midi.State);
        manager.RemoveTrackInstance(two);
        Assert.Equal((MidiState.DELETED, MidiState.DISABLED), (two.status(), manager.Midi.State));
        Assert.DoesNotContain(first.GetComponentsInChildren<AudioSource>(), s => s.isPlaying);
    }

    [Fact]
    public void FileWithoutTempoPlaysAtTheDefault120Bpm()
    {
        // The only track carries no tempo event, yet its C4 still sounds at t0 + 1.0, the same
        // timing as a file at 120 BPM.
        MidiManager manager = Loaded(Smf.File(1, new Smf().Name("Piano").On(0, 60).Off(400, 60)));
        double t0 = AudioSettings.dspTime;
        MidiTrack track = manager.AddAudioTrackInstance(new GameObject("p"), Config("Piano"), false, 1f);
        Assert.Equal(0.5f, manager.Midi.MidiTempo);
        RunTo(t0 + 1.1);
        Assert.Equal("C4", Sounding(track));
    }

    [Fact]
    public void SysexEventIsSkippedWhole()
    {
        MidiFile midi = new GameObject("m").AddComponent<MidiFile>();
        // The F0 event's length byte 5 covers its whole body, including the closing F7, so only
        // the note-on and note-off remain as types 9 and 8.
        midi.readMidi(Smf.File(1, new Smf().Name("Piano").At(0, 0xF0, 5, 0x7E, 0x7F, 0x09, 0x01, 0xF7).On(0, 60).Off(480, 60)));
        Assert.Equal(new[] { 9, 8 }, midi.track(0).events_.Select(e => e.type));
    }

    [Fact]
    public void MetaAndSysexLengthsOver127AreReadAsVariableLength()
    {
        MidiFile midi = new GameObject("m").AddComponent<MidiFile>();
        int[] body = Enumerable.Repeat((int)'c', 130).ToArray(); // length 130 is written 0x81 0x02
        // 130 = 1·128 + 2, hence 0x81 0x02. The meta and the sysex event must both be skipped by
        // that length for the track name and the notes after them to read correctly.
        midi.readMidi(Smf.File(1, new Smf().At(0, new[] { 0xFF, 0x02, 0x81, 0x02 }.Concat(body).ToArray())
            .At(0, new[] { 0xF0, 0x81, 0x02 }.Concat(body).ToArray()).Name("Piano").On(0, 60).Off(480, 60)));
        Assert.Equal("Piano", midi.track(0).name());
        Assert.Equal(new[] { (1f, 9), (479f, 8) }, midi.track(0).events_.Select(e => (e.time * 480f, e.type)));
    }

    [Fact]
    public void ANoteStartedByASeekGetsTheFilesPitch()
    {
        MidiManager manager = Loaded(Song());
        double t0 = AudioSettings.dspTime;
        manager.AddAudioTrackInstance(new GameObject("first"), Config("Piano"), false, 1f);
        RunTo(t0 + 1.1);
        manager.Midi.setPitch(1.5f);
        // The second instance joins a song already playing, so its first note is started by
        // seeking to the current position rather than by its own event.
        MidiTrack second = manager.AddAudioTrackInstance(new GameObject("second"), Config("Piano"), false, 1f);
        Assert.Equal(1.5f, second.note_.Single().handle.pitch);
    }

    [Fact]
    public void NewNotesSoundAtRateTimesFileTrackAndNotePitch()
    {
        MidiManager manager = Loaded(Song());
        MidiTrack track = manager.AddAudioTrackInstance(new GameObject("p"), Config("Piano"), false, 1f);
        manager.Midi.setPlayRate(2f);
        manager.Midi.setTrackPitch(track, 1.5f);
        Assert.True(Engine.RunUntil(() => track.note_.Count > 0, 400));
        // The new note's pitch is the play rate 2 times the track pitch 1.5, that is 3. The note
        // played directly adds the 2 passed to playSound as a further factor: 2 × 1.5 × 2 = 6.
        Assert.Equal(3f, track.note_[0].handle.pitch);
        manager.Midi.playSound(track.trackindex, 64, 1f, 2f);
        Assert.Equal(6f, track.note_.Last().handle.pitch);
    }

    [Fact]
    public void Format0SpreadsChannelsOverTracks()
    {
        MidiFile midi = new GameObject("m").AddComponent<MidiFile>();
        // In format 0 the single track is split into 16 tracks, one per channel. The events with
        // status 0x92 and 0x82 are channel 2, so track 2 holds just the E4 on and off, and it
        // takes the loop markers from 0 to 960 ticks, which is 0 to 2 quarters.
        midi.readMidi(Smf.File(0, Conductor().Mark(0, '[').On(0, 60).At(0, 0x92, 64, 90).Off(480, 60).At(480, 0x82, 64, 0).Mark(960, ']')));
        Assert.Equal(16, midi.tracks());
        Assert.Equal(new[] { 64, 64 }, midi.track(2).events_.Select(e => e.param1));
        Assert.Equal((0f, 2f), (midi.track(2).loopStart(), midi.track(2).loopEnd()));
    }

    [Fact]
    public void NoteOffEndsOnlyItsOwnNote()
    {
        // A chord: C4 held for two quarters, E4 released after one.
        MidiManager manager = Loaded(Smf.File(1, Conductor(),
            new Smf().Name("Piano").Mark(0, '[').On(0, 60).On(0, 64).Off(480, 64).Off(960, 60).Mark(1440, ']')));
        double t0 = AudioSettings.dspTime;
        MidiTrack track = manager.AddAudioTrackInstance(new GameObject("p"), Config("Piano"), false, 1f);
        // Both chord notes start at t0 + 1.0. E4's off at 480 ticks ends it at about t0 + 1.5,
        // while C4 holds until its own off at 960 ticks, at t0 + 2.0.
        RunTo(t0 + 1.2);
        Assert.Equal("C4,E4", Sounding(track));
        RunTo(t0 + 1.7);
        Assert.Equal("C4", Sounding(track));
    }

    [Fact]
    public void StoppedNotesGoBackToThePool()
    {
        MidiManager manager = Loaded(Song());
        double t0 = AudioSettings.dspTime;
        GameObject piano = new GameObject("p");
        MidiTrack track = manager.AddAudioTrackInstance(piano, Config("Piano"), false, 1f);
        RunTo(t0 + 1.1);
        // Stop takes every note source off the track's GameObject.
        manager.Stop();
        Assert.Empty(piano.GetComponentsInChildren<AudioSource>());
        manager.Play();
        RunTo(t0 + 2.3);
        Assert.Equal("C4", Sounding(track));
        // Counting inactive sources on both the track's object and the manager's object finds
        // exactly 2 after a stop and a restart, so stopped sources are reused rather than new ones
        // being made.
        Assert.Equal(2, piano.GetComponentsInChildren<AudioSource>(true).Length
            + manager.gameObject.GetComponentsInChildren<AudioSource>(true).Length); // reused, not made anew
        // Stopping a track's sounds takes even its inactive sources off its GameObject.
        manager.Midi.stopTrackSounds(track);
        Assert.Empty(piano.GetComponentsInChildren<AudioSource>(true));
    }
}
