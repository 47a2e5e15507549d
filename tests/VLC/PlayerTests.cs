/*
 * Runs VLC.Player and LibVLC against real media: a one-second silent WAV written on the fly, and a
 * file URL that does not exist. WaitForState polls the player until it reaches one of the given
 * states or about five seconds pass. The tests then check the state and the reported lengths,
 * including after Kill.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using VLC;
using Xunit;

namespace Tests.VLCTests
{
    /// <summary>VLC.Player on Debian's libvlc (headless: dummy interface, under Xvfb).</summary>
    [Collection("WinForms")]
    public class PlayerTests
    {
        /// <summary>A one-second 8 kHz 8-bit mono WAV file of silence.</summary>
        private static string WriteWav()
        {
            var path = Path.Combine(Path.GetTempPath(), "vlc_test_" + Guid.NewGuid().ToString("N") + ".wav");
            const int samples = 8000;
            using (var w = new BinaryWriter(File.Create(path)))
            {
                // Standard RIFF/WAVE header, where the RIFF size counts the 36 header bytes after
                // it plus the data size, here 36 + 8000.
                w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + samples); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                // fmt chunk of 16 bytes: PCM (1), mono (1), 8000 Hz, byte rate 8000 × 1 channel ×
                // 1 byte = 8000, block align 1, 8 bits per sample.
                w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(8000); w.Write((short)1); w.Write((short)8);
                w.Write(Encoding.ASCII.GetBytes("data")); w.Write(samples);
                // 128 is the zero level of unsigned 8-bit PCM, so every sample is silence.
                for (int i = 0; i < samples; i++) w.Write((byte)128);
            }
            return path;
        }

        private static Player.state WaitForState(Player p, params Player.state[] states)
        {
            // At most 100 polls of 50 ms, about five seconds; the current state is returned even
            // if none of the wanted ones was reached.
            for (int i = 0; i < 100 && Array.IndexOf(states, p.getState()) < 0; i++)
                Thread.Sleep(50);
            return p.getState();
        }

        [Fact]
        public void LocalFilePlaysAndReportsItsLength()
        {
            Assert.True(LibVLC.isAvailable(), LibVLC.loadErrorMsg);
            var file = WriteWav();
            // 8000 samples at 8000 Hz give 1000 ms, compared to whole milliseconds.
            Assert.Equal(1000, LibVLC.getDuration(file).TotalMilliseconds, 0);

            var player = new Player();
            player.InitVLC();
            player.loadFile(file);
            // A one-second file may already have ended by the first poll, so either state passes.
            Assert.Contains(WaitForState(player, Player.state.PLAYING, Player.state.ENDED), new[] { Player.state.PLAYING, Player.state.ENDED });
            player.stop();
            player.Kill();
            File.Delete(file);
        }

        [Fact]
        public void StreamThatCannotOpenEndsWithoutLength()
        {
            var missing = Path.Combine(Path.GetTempPath(), "no_such_stream_" + Guid.NewGuid().ToString("N") + ".mp4");
            var player = new Player();
            player.InitVLC();
            // A file URI to a path that does not exist, with no extra options.
            player.PlayUrl(new Uri(missing).AbsoluteUri, new string[0]);
            // libvlc 3 ends the input it could not open; its length stays unknown (-1 ms).
            Assert.Equal(Player.state.ENDED, WaitForState(player, Player.state.ENDED, Player.state.ERROR));
            Assert.True(player.Duration.TotalMilliseconds < 0);
            player.Kill();
            // With the player gone the control answers with its "no player" values.
            Assert.Equal(Player.state.ERROR, player.getState());
            Assert.Equal(-1, player.Time);
            Assert.True(LibVLC.getDuration(missing).TotalMilliseconds < 0);
        }
    }
}
