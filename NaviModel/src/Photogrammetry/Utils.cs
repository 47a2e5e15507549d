/*
 * Picks free network ports. getRandomPort draws a number from 1000 to 9998 under a lock on the
 * shared Random. GetPort makes up to 1000 draws, returns the first port not in use, and otherwise
 * logs an error and returns -1.
 */
namespace NaviModel.Photogrammetry
{
    using System;
    using Alvetro;
    using Alvetro.Utils;
    using Alvetro.Common.MGeometry;
    using PhotogrammetryUtils;

    public static class Utils
    {
        private static readonly Random rand = new Random();

        public static int getRandomPort()
        {
            // Random is not thread-safe, so draws are serialized by locking it.
            lock (rand)
            {
                return rand.Next(1000, 9999);
            }
        }

        public static int GetPort()
        {
            int availablePortTryCounter = 1000;
            while (availablePortTryCounter-- > 0)
            {
                 var port = getRandomPort();
                
                 bool isAvailable = !EUtil.IsPortInUse(port);

                if (isAvailable)
                {
                    return port;
                }
            }

            GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() => { GlobalSingleton.LogError("Tried 1000 different ports but seems that all are busy right now. Please try again later"); }));
            
            return -1;
        }
    }
}
