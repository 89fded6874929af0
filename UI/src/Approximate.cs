/*
 * Approximates a float square root by treating its IEEE 754 bits as an int and halving the
 * exponent field.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public class Approximate
{
    [StructLayout(LayoutKind.Explicit, Size = 4)]
    private struct FloatIntUnion
    {
        [FieldOffset(0)]
        public float f;

        [FieldOffset(0)]
        public int tmp;
    }

    public static float Sqrt(float z)
    {
        // Zero is returned directly because the bit steps would not yield zero.
        if (z == 0) return 0;
        FloatIntUnion u;
        u.tmp = 0;
        u.f = z;
        // Example: 4.0f has bits 0x40800000; the three steps give 0x40000000, which is exactly
        // 2.0f.
        u.tmp -= 1 << 23; /* Subtract 2^m. */
        u.tmp >>= 1; /* Divide by 2. */
        u.tmp += 1 << 29; /* Add ((b + 1) / 2) * 2^m. */
        return u.f;
    }
}
