// Stand-in for XNA Game Studio 3.1's audio (Microsoft.Xna.Framework.Audio): XACT engine, banks, cues
// and SoundEffect with no sound device. Files are not opened; Cue.Play prints "cue: NAME".
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Audio
{
    public enum AudioStopOptions
    {
        AsAuthored,
        Immediate,
    }

    public class AudioEngine
    {
        internal readonly Dictionary<string, float> CategoryVolumes = new Dictionary<string, float>();

        public AudioEngine(string settingsFile) { }

        public void Update() { }

        /// <summary>
        /// Any name gives a category here, where XNA throws for a category the settings file does
        /// not define.
        /// </summary>
        public AudioCategory GetCategory(string name)
        {
            return new AudioCategory(this, name);
        }
    }

    public struct AudioCategory
    {
        readonly AudioEngine engine;
        readonly string name;

        internal AudioCategory(AudioEngine engine, string name)
        {
            this.engine = engine;
            this.name = name;
        }

        public void SetVolume(float volume)
        {
            if (volume < 0)
                throw new ArgumentOutOfRangeException("volume");
            engine.CategoryVolumes[name] = volume;
        }
    }

    public class WaveBank
    {
        public WaveBank(AudioEngine audioEngine, string streamingWaveBankFilename, int offset, short packetsize) { }
    }

    public class SoundBank
    {
        public SoundBank(AudioEngine audioEngine, string filename) { }

        /// <summary>
        /// Any name gives a cue here, where XNA throws for a cue the sound bank lacks.
        /// </summary>
        public Cue GetCue(string name)
        {
            return new Cue(name);
        }
    }

    public class Cue
    {
        bool played;
        bool stopped;

        internal Cue(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        // An XACT cue plays once: after Play or Stop a new cue must be taken from the sound bank.
        public void Play()
        {
            if (played || stopped)
                throw new InvalidOperationException("The cue \"" + Name + "\" has already been played or stopped.");
            played = true;
            Console.Out.WriteLine("cue: " + Name);
        }

        public void Stop(AudioStopOptions options)
        {
            stopped = true;
        }
    }

    public class SoundEffect : IDisposable
    {
        static float masterVolume = 1;

        public static float MasterVolume
        {
            get { return masterVolume; }
            set
            {
                if (value < 0 || value > 1)
                    throw new ArgumentOutOfRangeException("value");
                masterVolume = value;
            }
        }

        internal bool IsDisposed { get; private set; }

        public void Play()
        {
            if (IsDisposed)
                throw new ObjectDisposedException("SoundEffect");
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
