// Stand-in for the reader SDK's Signals module (sounds and LEDs): it only logs what it would signal.
using TORRADOR.Readers.FullPage;
using TORRADOR.Readers.FullPage.LowLevel;

namespace TORRADOR.Readers.Modules
{
    public static class Signals
    {
        private static bool prInitialised;

        public static ErrorCode Initialise(string aReaderDir, string aCfgDir)
        {
            prInitialised = true;
            return ErrorCode.SUCCESS;
        }

        public static ErrorCode SignalEvent(SoundSettings aSoundSettings, LedSettings aLedSettings, Signal aSignal)
        {
            if (!prInitialised)
            {
                return ErrorCode.E_NOT_INITIALISED;
            }
            StandIn.Log("Signal " + aSignal);
            return ErrorCode.SUCCESS;
        }

        public static void Shutdown()
        {
            prInitialised = false;
        }
    }
}
