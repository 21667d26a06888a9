/*
 * Converts angles between degrees and radians in float, computing with Math.PI in double before
 * casting back.
 */
using System;

namespace FenbeRa.Mathematics
{
    public static class Angles
    {
        public static float DegToRad(float angleInDeg)
        {
            return (float)(angleInDeg / 180f * Math.PI);
        }
        public static float RadToDeg(float angleInRad)
        {
            return (float)(angleInRad / Math.PI * 180);
        }
    }
}
