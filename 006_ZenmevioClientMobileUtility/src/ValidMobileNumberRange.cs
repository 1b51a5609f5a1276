/*
 * Holds a lower and an upper unsigned 64-bit bound; the constructor takes Min first, then Max, and
 * stores them as given.
 */
using System;

namespace Zenmevio.Client.Mobile.Utility
{
    public class ValidMobileNumberRange
    {
        public UInt64 Max = 0;
        public UInt64 Min = 0;

        public ValidMobileNumberRange(UInt64 p_intMin, UInt64 p_intMax)
        {
            Min = p_intMin;
            Max = p_intMax;
        }
    }

}
