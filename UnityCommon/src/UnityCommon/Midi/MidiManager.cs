/*
 * Plays a MIDI song through one MidiFile component that is added to this GameObject and reused.
 * Load reads the song, disables every track, then starts or pauses playback and fires OnLoad.
 * Scene objects claim tracks through AddAudioTrackInstance, which activates or duplicates a track,
 * loads its instruments and reseeks playback. RemoveTrackInstance releases a track and stops
 * playback once no instances remain. Both share the activeTracks list, which updateLoopMarkers
 * reads to rebalance instrument volumes and to set loop bounds and skip points. Load must run
 * before the track methods, since they use midi directly.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityCommon.Singleton;
using UnityCommon.Debugging;

namespace UnityCommon.Midi
{
	public class MidiManager : SingletonBehaviour<MidiManager>
	{
        public delegate void OnLoadHandler();
        /// <summary>
        /// Starting from an empty delegate lets onLoad() and onUnload() be invoked without a null
        /// check, even with no subscribers.
        /// </summary>
        OnLoadHandler onLoad = delegate { };

        public delegate void OnUnloadHandler();
        OnUnloadHandler onUnload = delegate { };

        public event OnLoadHandler OnLoad
        {
            add { onLoad += value; }
            remove { onLoad -= value; }
        }

        public event OnUnloadHandler OnUnload
        {
            add { onUnload += value; }
            remove { onUnload -= value; }
        }

        MidiFile		midi;
		bool			isLoaded;
		List<MidiTrackInfo> activeTracks = new List<MidiTrackInfo>();
		
		public MidiFile Midi
		{
			get
			{
				return this.midi;
			}
		}
		
		public bool IsLoaded
		{
			get
			{
				return this.isLoaded;
			}
		}
		
		public void Load( TextAsset midiFile, float startTime = -1f, bool autoPlay = true )
		{
			// Unloading first fires OnUnload and deletes the previous song's active data before
			// the new file is read into the same component.
			this.Unload();

			if ( this.midi == null )
			{
				this.midi = this.gameObject.AddComponent<MidiFile>();
			}
			
			this.midi.readMidi( midiFile );
			
			int n = this.midi.tracks();
			// Every track starts disabled; it only becomes active through activateTrack.
			for ( int i = 0; i < n; ++i )
			{
				this.midi.track( i ).setDisabled();
			}
			
			if ( autoPlay )
			{
				this.midi.play( startTime );
				this.midi.tick();
			}
			else
			{
				this.midi.pause();
			}
			
			this.isLoaded = true;
            onLoad();
		}
		
		public void Unload()
		{
			// The guard makes Unload do nothing, and fire no event, if called twice or before any
			// Load.
			if ( this.midi != null && this.isLoaded )
			{
                // Handlers run before deleteActive, so they still see the loaded song.
                onUnload();
                this.midi.deleteActive();
				this.isLoaded = false;
			}
		}

        /// <summary>
        /// Unloading here lets OnUnload subscribers hear about it before the base singleton
        /// teardown runs.
        /// </summary>
        protected override void OnDestroy()
        {
            this.Unload();

            base.OnDestroy();
        }

        public void SetVolumeScale(float v)
        {
            // If no MidiFile exists yet, the call is silently ignored.
            if (midi)
            {
                this.midi.setVolumeScale(v);
            }
        }

        public void SetVolume( float v )
        {
            if (midi)
            {
                this.midi.setVolume(v);
            }
        }
		
		public void RemoveTrackInstance( MidiTrack track )
		{
			if ( track != null )
			{
				this.midi.releaseTrack( track );
			}
			
			// Only the first entry for this track is removed. The break is required because
			// removing from a list inside its foreach throws on the next iteration.
			foreach ( MidiTrackInfo info in this.activeTracks )
			{
				if ( info.track == track )
				{
					this.activeTracks.Remove( info );
					break;
				}
			}
			
			// Recomputed so loop bounds and instrument volumes reflect only the remaining tracks.
			this.updateLoopMarkers();

            if(activeTracks.Count == 0)
            {
                midi.stop();
            }
		}
		
		public MidiTrack AddAudioTrackInstance( GameObject obj, MidiNoteTrackConfig config, bool isMuted, float volume )
		{
			MidiTrack track = this.activateTrack( config.TrackName, obj, isMuted, volume );
			
			track.instrumentBank_ = this.midi.findInstrument( track.name() );

			// A result of -1 means no bank exists for this track name, so one is allocated at the
			// track's index and filled with the configured note-to-instrument pairs.
			if ( track.instrumentBank_ == -1 )
			{
				int instrumentBankIndex = this.midi.findTrack( track );
				
				this.midi.allocateNewInstrumentBank( instrumentBankIndex, track.name() );
				for ( int i = 0; i < config.notes.Length; ++i )
				{
					this.midi.loadInstrument( track, config.notes[i].note, config.notes[i].instrument );
				}
			}
			
			this.updateLoopMarkers();
			
			//seek to start of track
			float startTime = 0.0f;
			// Counts audible tracks (active and unmuted); startTime ends as the loopStart of the
			// last such track in list order.
			int totalActiveTracks = 0;
			for ( int j = 0; j < activeTracks.Count; ++j )
			{
				if ( activeTracks[j].track.status() == MidiState.ACTIVE && activeTracks[j].track.muted_ == false )
				{
					++totalActiveTracks;
					
					startTime = activeTracks[j].track.loopStart();
				}
			}
			
			if ( midi.State != MidiState.PAUSED )
			{
				// If the new track is the only audible one, playback restarts at startTime - 1, so
				// a loopStart of 8 plays from 7. Otherwise only the new track is seeked, leaving
				// the others running.
				if ( totalActiveTracks == 1 )
				{
					midi.stop();
					midi.play( startTime - 1 );
				}
				else
				{
					this.midi.seekTrack( track );
				}
			}
			
            return track;
		}
		
		public MidiTrack AddAnimTrackInstance( GameObject obj, MidiAnimTrackConfig config )
		{
			return AddAnimTrackInstance( config.TrackName );
		}
		
		public MidiTrack AddAnimTrackInstance( string trackName )
		{
			int trackIndex = this.midi.findTrack( trackName );
			
			// A track found at any index, the first included, is returned; a missing name gives null.
			if ( trackIndex >= 0 )
			{
				return this.midi.track( trackIndex );
			}
			
			return null;
		}
		
		MidiTrack activateTrack( string name, GameObject obj, bool isMuted, float volume )
		{
			Dbg.Assert( this.midi != null );
			
			int index = this.midi.findTrack( name );
			Dbg.Assert( index >= 0, "midi error: track " + name + " not found" );
			
			MidiTrack track = this.midi.track( index );
			
			// A track already playing for another object is duplicated, so each object gets its
			// own mute state, volume and obj.
			if ( track.status() == MidiState.ACTIVE )
			{
				//duplicate track so we have different instance
				index = this.midi.duplicateTrack( track );
				
				track = this.midi.track( index );
				track.instrumentBank_ = -1;
			}
			
			track.muted_ = isMuted;
			track.volume_ = volume;
			track.setActive();
			track.obj = obj;
			
			// The stored index is the duplicate's index when a copy was made.
			this.activeTracks.Add( new MidiTrackInfo( obj, track, index ) );
			return track;
		}
		
		void updateLoopMarkers()
		{
			// Seeding with reversed bounds lets the loop take the minimum start and maximum end.
			// If no track is audible, the seeds survive and are reset to the whole song below.
			float loopStart = this.midi.lastEvent();
			float loopEnd = this.midi.firstEvent();
			
			//update instrument volumes based on how many tracks are playing them
			List<int> instrumentUsageCount = new List<int>();
			for ( int i = 0; i < this.midi.instrumentCount(); ++i )
			{
				instrumentUsageCount.Add( 0 );
			}
			
			foreach ( MidiTrackInfo info in this.activeTracks )
			{
				if ( info.track.status() == MidiState.ACTIVE && info.track.muted_ == false )
				{
					++instrumentUsageCount[info.track.instrument()];
					
					if ( loopStart > info.track.loopStart() )
					{
						loopStart = info.track.loopStart();
					}
					if ( loopEnd < info.track.loopEnd() )
					{
						loopEnd = info.track.loopEnd();
					}
				}
			}
			
			for ( int i = 0; i < this.midi.instrumentCount(); ++i )
			{
				// Usage is capped at 20, and the volume is 4/(3+count): 0 uses gives about 1.33, 1
				// gives 1.0, 3 gives about 0.67, and 20 or more gives about 0.17.
				if ( instrumentUsageCount[i] > 20 )
				{
					instrumentUsageCount[i] = 20;
				}
				this.midi.instrument( i ).vol = 4.0f / ( 3 + instrumentUsageCount[i] );
			}
			
			if ( loopStart == this.midi.lastEvent() )
			{
				loopStart = this.midi.firstEvent();
			}
			
			if ( loopEnd == this.midi.firstEvent() )
			{
				loopEnd = this.midi.lastEvent();
			}
			
			//setup skip points
			this.midi.setLoopStart( loopStart );
			this.midi.setLoopEnd( loopEnd );
			this.midi.clearSkipPoints();
			
			//create skip points for unused sections
			float sectionStart;
			// Walks from loopStart to loopEnd. Each step extends over audible tracks covering
			// loopMark; an uncovered mark gets a skip point to the next track start. For tracks
			// spanning [0,4) and [8,12), mark 0 goes to 4, mark 4 adds skip 4→8, and mark 8 goes
			// to 12.
			for ( float loopMark = loopStart; loopMark < loopEnd; loopMark = sectionStart )
			{
				sectionStart = loopMark;
				for ( int i = 0; i < this.activeTracks.Count; ++i )
				{
					if ( this.activeTracks[i].track.status() == MidiState.ACTIVE && this.activeTracks[i].track.muted_ == false &&
						this.activeTracks[i].track.loopStart() <= loopMark && this.activeTracks[i].track.loopEnd() > sectionStart )
					{
						sectionStart = this.activeTracks[i].track.loopEnd();
					}
				}
				
				if ( sectionStart == loopMark )
				{
					sectionStart = loopEnd;
					for ( int i = 0; i < this.activeTracks.Count; ++i )
					{
						if ( this.activeTracks[i].track.status() == MidiState.ACTIVE && this.activeTracks[i].track.muted_ == false &&
							this.activeTracks[i].track.loopStart() < sectionStart && this.activeTracks[i].track.loopStart() > loopMark )
						{
							sectionStart = this.activeTracks[i].track.loopStart();
						}
					}
					this.midi.addSkipPoint( loopMark, sectionStart );
				}
			}
		}
		
		/// <summary>
		/// Muting changes the set of audible tracks, so the markers are recomputed; a volume change
		/// does not affect them and skips that step.
		/// </summary>
		public void muteTrack( MidiTrack track, bool muted )
		{
			if ( this.Midi != null && track != null )
			{
				this.Midi.muteTrack( track, muted );
				this.updateLoopMarkers();
			}
		}
		
		public void volumeTrack( MidiTrack track, float volume )
		{
			if ( this.Midi != null && track != null )
			{
				this.Midi.setTrackVolume( track, volume );
			}
		}

        public void Play()
        {
            // When nothing is loaded, Play and Stop log an error instead of throwing. Stop calls
            // pause on the MidiFile, not stop.
            if (midi != null && isLoaded)
            {
                midi.play();
            }
            else
            {
                UnityEngine.SOLVEDEXDebug.LogError("ERROR: Attempting to start a non-existant midi.");
            }
        }

        public void Stop()
        {
            if (midi != null && isLoaded)
            {
                midi.pause();
            }
            else
            {
                UnityEngine.SOLVEDEXDebug.LogError("ERROR: Attempting to stop a non-existant midi.");
            }
        }
	}
}
