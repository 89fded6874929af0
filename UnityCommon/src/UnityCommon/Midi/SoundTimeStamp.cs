/*
 * A point on the sound clock, counted in samples (44100 a second).
 */
namespace UnityCommon.Midi
{
    public struct SoundTimeStamp
    {
        public long samples;

        public SoundTimeStamp(long samples)
        {
            this.samples = samples;
        }

        public SoundTimeStamp getFutureStamp(long samples)
        {
            return new SoundTimeStamp(this.samples + samples);
        }

        //samples from this stamp to a later one
        public long timeDifference(SoundTimeStamp later)
        {
            return later.samples - this.samples;
        }
    }
}
