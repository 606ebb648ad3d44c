using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace CraftStudioCommon.Xna
{
    public static class XNAExtensions
    {
        // This is from http://forum.unity3d.com/threads/73265-How-do-I-get-the-correct-Euler-angles-for-this-quaternion/page3.

        // A small epsilon.
        public static float Epsilon = 1e-08f;

        /// <summary>
        /// Component-wise comparison within Epsilon; q and -q are the same rotation but do not
        /// compare equal here.
        /// </summary>
        public static bool Equals(ref Quaternion a, ref Quaternion b)
        {
            return Math.Abs(a.X - b.X) < Epsilon && Math.Abs(a.Y - b.Y) < Epsilon && Math.Abs(a.Z - b.Z) < Epsilon && Math.Abs(a.W - b.W) < Epsilon;
        }

        /// <summary>
        /// Returns pitch, yaw and roll in degrees as X, Y and Z, in the argument order of
        /// CreateFromYawPitchRoll.
        /// </summary>
        public static Vector3 ToEulerAngles(this Quaternion q)
        {
            // if the input quaternion is normalized, this is exactly one. Otherwise, this acts as a correction factor for the quaternion's not-normalizedness
            float unit = (q.X * q.X) + (q.Y * q.Y) + (q.Z * q.Z) + (q.W * q.W);

            // this will have a magnitude of 0.5 or greater if and only if this is a singularity case
            float test = q.X * q.W - q.Y * q.Z;

            Vector3 v;
    
            // Scaling by unit keeps the pole test right for quaternions that are not normalized.
            if (test > 0.4999999f * unit) // singularity at north pole
            {
                v.X = MathHelper.PiOver2;
                // At a pole yaw and roll cannot be told apart, so the whole turn goes into Y and Z
                // is set to 0.
                v.Y = 2f * (float)Math.Atan2(q.Y, q.W);
                v.Z = 0;
            }
            else if (test < -0.4999999f * unit) // singularity at south pole
            {
                v.X = -MathHelper.PiOver2;
                v.Y = 2f * (float)Math.Atan2(q.Y, q.W);
                v.Z = 0;
            }
            else // no singularity - this is the majority of cases
            {
                float a = 2f * (q.X * q.Z + q.Y * q.W);
                float b = 1f - 2f * (q.Y * q.Y + q.X * q.X);
                
                float c = 2f * (q.X * q.Y + q.Z * q.W);
                float d = 1f - 2f * (q.Z * q.Z + q.X * q.X);
                
                v.X = (float)Math.Asin(2f * test);
                v.Y = (float)Math.Atan2(a, b);
                v.Z = (float)Math.Atan2(c, d);
            }

            // all the math so far has been done in radians. Before returning, we convert to degrees...
            Quaternion inverseQuat = -q;
            Quaternion quat2;
            // Rebuilds the quaternion from the angles to check which of q or -q they produce.
            Quaternion.CreateFromYawPitchRoll(v.Y, v.X, v.Z, out quat2);

            // When the angles rebuild -q, a full-turn shift of one angle flips the sign of the
            // quaternion, since a 2π shift negates it.
            if (Equals(ref inverseQuat, ref quat2))
            {
                // X doesn't satisfy equality, try shifting X by a full turn
                v.X = (v.X < 0) ? MathHelper.TwoPi + v.X : v.X - MathHelper.TwoPi;

                Quaternion.CreateFromYawPitchRoll(v.Y, v.X, v.Z, out quat2);

                if (Equals(ref inverseQuat, ref quat2))
                {
                    // X doesn't satisfy equality, try shifting Y by a full turn
                    v.Y = (v.Y < 0) ? MathHelper.TwoPi + v.Y : v.Y - MathHelper.TwoPi;
                }
            }

            // Conversion happens only after the sign check, which needs radians.
            v.X = MathHelper.ToDegrees(v.X);
            v.Y = MathHelper.ToDegrees(v.Y);
            v.Z = MathHelper.ToDegrees(v.Z);

            return v;
        }
    }
}
