using System;

namespace SimHubNordaNor
{
    // One complete picture for the 64 logical displays: which segments are lit and
    // whether each display blinks. Segment bytes sit in the full 64-byte layout the
    // report sends.
    sealed class NordaNorFrame
    {
        /// <summary>
        /// All four arrays are indexed by FrameIndex, not by logical display number. Zero means
        /// unlit or not blinking.
        /// </summary>
        public readonly byte[] Segments = new byte[NordaNorProtocol.DisplayCount];
        public readonly byte[] BlinkSlow = new byte[NordaNorProtocol.DisplayCount];
        public readonly byte[] BlinkNormal = new byte[NordaNorProtocol.DisplayCount];
        public readonly byte[] BlinkFast = new byte[NordaNorProtocol.DisplayCount];

        public static NordaNorFrame Blank()
        {
            return new NordaNorFrame();
        }

        // One fully lit display on an otherwise blank device.
        public static NordaNorFrame Test(int bank, int display)
        {
            var frame = new NordaNorFrame();
            frame.Segments[NordaNorProtocol.FrameIndex(bank, display)] = NordaNorFont.AllOn;
            return frame;
        }

        // Copy of this frame with every position of one bank lit and not blinking.
        public NordaNorFrame WithBankLit(int bank)
        {
            // All four arrays are copied, so the source frame is never changed.
            var frame = new NordaNorFrame();
            Array.Copy(Segments, frame.Segments, Segments.Length);
            Array.Copy(BlinkSlow, frame.BlinkSlow, BlinkSlow.Length);
            Array.Copy(BlinkNormal, frame.BlinkNormal, BlinkNormal.Length);
            Array.Copy(BlinkFast, frame.BlinkFast, BlinkFast.Length);
            // FrameIndex only reorders bytes within a bank, so this contiguous range covers
            // exactly one bank in any order.
            int first = bank * NordaNorProtocol.DisplaysPerBank;
            for (int i = first; i < first + NordaNorProtocol.DisplaysPerBank; i++)
            {
                frame.Segments[i] = NordaNorFont.AllOn;
                // Blinking is cleared so the lit bank stays steadily on.
                frame.BlinkSlow[i] = frame.BlinkNormal[i] = frame.BlinkFast[i] = 0;
            }
            return frame;
        }
    }
}
