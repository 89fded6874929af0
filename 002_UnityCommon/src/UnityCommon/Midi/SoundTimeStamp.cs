/*
 * A point on the sound clock, counted in samples (44100 a second).
 */
namespace UnityCommon.Midi
{
    public struct SoundTimeStamp
    {
        public long stuff;

        public SoundTimeStamp(long samples)
        {
            stuff = samples;
        }

        public SoundTimeStamp getFutureStamp(long samples)
        {
            return new SoundTimeStamp(stuff + samples);
        }

        //samples from this stamp to a later one
        public long timeDifference(SoundTimeStamp later)
        {
            return later.stuff - stuff;
        }
    }
}
