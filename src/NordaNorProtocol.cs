namespace SimHubNordaNor
{
    static class NordaNorProtocol
    {
        public const int VendorId = 0x04D8;
        public const int ProductId = 0xA75C;

        public const byte RequiredFirmwareVersion = 1;

        public const byte CmdReadVersion = 0;
        public const byte CmdSetBrightness = 3;
        public const byte CmdSetSegments = 4;
        public const byte CmdSetBlinkingSlow = 5;
        public const byte CmdSetBlinkingNormal = 6;
        public const byte CmdSetBlinkingFast = 7;

        public const int BankCount = 4;
        public const int DisplaysPerBank = 16;
        /// <summary>
        /// 64 is also the length of every frame array and of each device's last-sent copy.
        /// </summary>
        public const int DisplayCount = BankCount * DisplaysPerBank;

        public const int MaxBrightness = 7;
        public const int DefaultBrightness = 4;

        // The application logical grid: display n sits at bank n/16, position n%16.
        // The byte order per bank is 0..10, 15..11 instead of 0..15.
        static readonly int[] DisplayToByte =
        {
            0,  1,  2,  3,  4,  5,  6,  7,
            8,  9, 10, 15, 14, 13, 12, 11
        };

        // Index of logical display (bank 0-3, display 0-15) inside a frame payload.
        public static int FrameIndex(int bank, int display)
        {
            // Example: bank 1, display 11 gives 16 + 15 = 31. Display must be 0..15 or the table
            // lookup throws; bank is not checked here.
            return bank * DisplaysPerBank + DisplayToByte[display];
        }
    }
}
