// Stand-in for the MMControl audio library: the wave-in recorder of the device. There is no
// microphone here, so a recording is silence. RecordFor returns at once; when the asked time
// has passed, or Stop is called earlier, the recorder writes a PCM WAV of the time recorded
// (the asked length, or the time until Stop) to the stream, closes the stream and raises
// DoneRecording.
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace MMControl
{
    public class Recorder
    {
        private const int SampleRate = 8000;
        private const short BitsPerSample = 16;
        private const short Channels = 1;

        private readonly object _sync = new object();
        private Stream _stream;
        private int _seconds;
        private DateTime _start;
        private Timer _timer;
        private bool _recording;

        public event WaveFinishedHandler DoneRecording;

        public bool Recording
        {
            get
            {
                lock (_sync)
                {
                    return _recording;
                }
            }
        }

        public void RecordFor(Stream stream, int seconds, SoundFormats format)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            lock (_sync)
            {
                if (_recording)
                {
                    throw new InvalidOperationException("Already recording.");
                }
                _stream = stream;
                _seconds = Math.Max(0, seconds);
                _start = DateTime.UtcNow;
                _recording = true;
                _timer = new Timer(delegate { Finish(false); }, null, _seconds * 1000, Timeout.Infinite);
            }
        }

        public void Stop()
        {
            Finish(true);
        }

        private void Finish(bool stopped)
        {
            Stream stream;
            long ms = _seconds * 1000L;
            lock (_sync)
            {
                if (!_recording)
                {
                    return;
                }
                _recording = false;
                _timer.Dispose();
                if (stopped)
                {
                    ms = Math.Min(ms, (long)(DateTime.UtcNow - _start).TotalMilliseconds);
                }
                stream = _stream;
                _stream = null;
            }
            try
            {
                WriteSilence(stream, ms);
            }
            catch (IOException)
            {
                // The file could not be written; the recording still ends.
            }
            catch (ObjectDisposedException)
            {
            }
            WaveFinishedHandler handler = DoneRecording;
            if (handler != null)
            {
                handler(this);
            }
        }

        private static void WriteSilence(Stream stream, long ms)
        {
            int blockAlign = Channels * BitsPerSample / 8;
            int dataLength = (int)(SampleRate * ms / 1000) * blockAlign;
            using (BinaryWriter w = new BinaryWriter(stream, Encoding.ASCII))
            {
                w.Write(Encoding.ASCII.GetBytes("RIFF"));
                w.Write(36 + dataLength);
                w.Write(Encoding.ASCII.GetBytes("WAVE"));
                w.Write(Encoding.ASCII.GetBytes("fmt "));
                w.Write(16);
                w.Write((short)1);
                w.Write(Channels);
                w.Write(SampleRate);
                w.Write(SampleRate * blockAlign);
                w.Write((short)blockAlign);
                w.Write(BitsPerSample);
                w.Write(Encoding.ASCII.GetBytes("data"));
                w.Write(dataLength);
                w.Write(new byte[dataLength]);
            }
        }
    }
}
