/*
 * Plays a recorded message file back to a connection node on its own thread, pacing records by
 * their timestamps through a Waiter and starting over from the beginning at end of file. Play,
 * pause and stop flip flags that the playback loop reads. setSpeed swaps in a new Waiter, which
 * restarts the timing base at the next record.
 */
using System.IO;
using System.Threading;
using static NaviScanCommunication.NaviScanPackages;

namespace NaviModel.OnlineConnection
{
    class Replayer
    {
        NMOnlineConnection _receiver;
        Waiter _waiter;
        bool _running;
        bool _playing;
        /// <summary>
        /// Bytes consumed divided by file length, updated after each delivered record.
        /// </summary>
        public double progress;
        public bool playing { get { return _playing; } }


        public Replayer(NMOnlineConnection receiver)
        {
            _receiver = receiver;
            _waiter = new Waiter(1);
            _running = true;
            _playing = true;
            progress = 0;
        }

        public void playback(string fn)
        {
            _running = true;
            Thread thread = new Thread(() => run(fn));
            thread.Start();
        }

        internal void setSpeed(double speed)
        {
            if (_waiter.speed == speed) return;
            // A fresh Waiter has no reference timestamp yet, so the next waitfor sets a new one
            // instead of converting old offsets at the new rate.
            _waiter = new Waiter(speed);
        }
        public void play() { _playing = true; }
        public void pause() { _playing = false; }

        internal void stop()
        {
            _running = false;
        }

        /// <summary>
        /// Each record is a 12-byte header of three Int32 values (timestamp, payload type and
        /// payload length) followed by that many payload bytes.
        /// </summary>
        private void run(string fn)
        {
            FileStream fs = new FileStream(fn, FileMode.Open, FileAccess.Read);
            BinaryReader br = new BinaryReader(fs);
            long maxLen = fs.Length;
            long totalRead = 0;
            while (_running)
            {
                if (!_playing) { Thread.Sleep(100); continue; }
                // A header that would run past the end of the file, or a payload checked below,
                // sends playback back to the start, so the file repeats until stop is called.
                if (totalRead + 12 > maxLen)
                {
                    // End of file
                    fs.Position = 0;
                    totalRead = 0;
                    continue;
                }
                int timestamp = br.ReadInt32();
                int typeint = br.ReadInt32();
                int length = br.ReadInt32();
                if ((totalRead + length) > maxLen)
                {
                    // End of file
                    fs.Position = 0;
                    totalRead = 0;
                    continue;
                }
                byte[] chunk = br.ReadBytes(length);
                totalRead += 12 + length;
                // Sleeps until the record is due at the current speed, then hands the payload to
                // the receiver.
                _waiter.waitfor(timestamp);
                _receiver.addMessage(chunk, (PayloadType)typeint);
                progress = (double)totalRead / maxLen;
            }
        }

        internal void toggleplay()
        {
            _playing = !_playing;
        }
    }
}
