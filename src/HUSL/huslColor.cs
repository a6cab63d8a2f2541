/*
 * Converts between Unity colors and HUSL, a CIE LUV form in which S is a percentage of the largest
 * chroma still inside the sRGB gamut at that lightness and hue. The constructor goes sRGB to
 * linear, to XYZ through MInv, then to LUV and polar form. ToRGB reverses this through LToY and M.
 * Both directions use the same gamut-bound loop over the rows of M, so the static constructor must
 * fill M and MInv before either runs.
 */
using UnityEngine;

namespace HUSL
{
    //simple struct to hold the data
    public struct HuslColor
    {
        public float L;
        public float S;
        public float H;

        /// <summary>
        /// L runs 0 to 100, H 0 to 360 degrees and S 0 to 100. For example, white (1,1,1) stays 1
        /// when linearized and gives Y = 0.2126 + 0.7152 + 0.0722 = 1, so L = 100 and the L &gt;
        /// 99.999 branch sets S to 0.
        /// </summary>
        public HuslColor(Color color)
        {
            Vector3 xyz = MInv.MultiplyVector(new Vector3(ToLinear(color.r), ToLinear(color.g), ToLinear(color.b)));

            // For pure black the denominator is zero and u and v come out NaN, but the L == 0
            // return below keeps them from reaching H and S.
            float u = 4 * xyz.x / (xyz.x + 15 * xyz.y + 3 * xyz.z);
            float v = 9 * xyz.y / (xyz.x + 15 * xyz.y + 3 * xyz.z);

            L = YToL(xyz.y);

            if (L == 0)
            {
                H = 0.0f;
                S = 0.0f;
                return;
            }

            float a = 13 * L * (u - RefU);
            float b = 13 * L * (v - RefV);

            float mag = Mathf.Pow(Mathf.Pow(a, 2.0f) + Mathf.Pow(b, 2.0f), 0.5f);
            float theta = Mathf.Atan2(b, a);

            H = theta * 180.0f / Mathf.PI;

            if (H < 0.0f)
            {
                H = 360.0f + H;
            }

            // H is already set at this point, so near-white and near-black colors keep their
            // computed hue while S is forced to 0.
            if (L > 99.999f)
            {
                S = 0.0f;
                L = 100.0f;
                return;
            }
            if (L < 0.001f)
            {
                S = 0.0f;
                L = 0.0f;
                return;
            }

            //the following calculates the max s
            float L_Y = Mathf.Pow(L + 16.0f, 3.0f) / 1560896.0f;
            // L_Y is the Y for this lightness, since 116³ = 1560896. The linear segment L / Kappa
            // is used at or below the LUV threshold.
            float high = L_Y > Epsilon ? L_Y : L / Kappa;
            float max = float.MaxValue;

            // For each channel (one row of M, read across c0, c1 and c2) and each limit i = 0 and
            // 1, d is the distance along the hue ray at which that channel reaches the limit. The
            // smallest non-negative d is the gamut edge.
            for(int row=0;row<3;row++)
            {
                float m = c0[row];
                float ma = c1[row];
                float mb = c2[row];

                for (int i= 0; i<2; i++)
                {
                    float t20 = (284517 * m - 94839 * mb) * high;
                    float t22 = (838422 * mb + 769860 * ma + 731718 * m) * L * high - 769860 * i * L;
                    float t23 = (632260 * mb - 126452 * ma) * high + 126452 * i;

                    float d = t22 / t23 / (Mathf.Sin(theta) - t20 / t23 * Mathf.Cos(theta));
                    if (d >= 0)
                    {
                        max = Mathf.Min(max, d);
                    }
                }
            }
            // S is chroma as a percentage of that edge, so a color on the gamut boundary gets 100.
            S = (mag / max) * 100.0f;
        }

        /// <summary>
        /// Static field initializers run before this body, so c0–c2 and r0–r2 already hold their
        /// values when M and MInv are filled.
        /// </summary>
        static HuslColor()
        {
            M.SetColumn(0, c0);
            M.SetColumn(1, c1);
            M.SetColumn(2, c2);

            MInv.SetRow(0, r0);
            MInv.SetRow(1, r1);
            MInv.SetRow(2, r2);
        }

        /// <summary>
        /// These are the columns of M, the XYZ to linear sRGB matrix. Indexing all three by row
        /// gives one channel's coefficients.
        /// </summary>
        static Vector4 c0 = new Vector4(3.240970f,-0.969243636280f,0.055630080f, 0f);
        static Vector4 c1 = new Vector4(-1.5373832f,1.8759675f,-0.203976960f, 0f);
        static Vector4 c2 = new Vector4(-0.498610760f,0.041555060f,1.056971500f, 0f);

        public static Matrix4x4 M = new Matrix4x4();
        

        /// <summary>
        /// These are the rows of MInv, the linear sRGB to XYZ matrix. r1 sums to 1, so white maps
        /// to Y = 1.
        /// </summary>
        static Vector4 r0 = new Vector4(0.41239079926595f,0.357584339383878f,0.1804807884018343f, 0f);
        static Vector4 r1 = new Vector4(0.21263900587151f,0.715168678767756f,0.07219231536073371f, 0f);
        static Vector4 r2 = new Vector4(0.019330818715591f,0.119194779794626f,0.9505321522496607f, 0f);

        public static Matrix4x4 MInv = new Matrix4x4();

        // D65 standard referent
        public static float RefX = 0.9504559f;
        public static float RefY = 1.0f;
        public static float RefZ = 1.0890578f;

        public static float RefU = 0.19783000664283f;
        public static float RefV = 0.46831999493879f;

        // CIE LUV constants
        public static float Kappa = 903.2962962f;
        public static float Epsilon = 0.0088564516f;

        /// <summary>
        /// This is the sRGB decoding curve: linear at or below 0.04045 and a power curve above it.
        /// For example, 0.5 becomes about 0.214.
        /// </summary>
        public static float ToLinear(float c)
        {
            if (c > 0.04045f)
            {
                return Mathf.Pow((c + 0.055f) / 1.055f, 2.4f);
            }
            else
            {
                return c / 12.92f;
            }
        }

        public static float FromLinear(float c)
        {
            if(c <= 0.0031308f)
            {
                return 12.92f * c;
            }
            else
            {
                return 1.055f * Mathf.Pow(c, 1f / 2.4f) - 0.055f;
            }
        }
        

        /// <summary>
        /// Y = Epsilon gives L = 8 in either branch, which is why LToY switches at L = 8.
        /// </summary>
        public static float YToL(float Y)
        {
            if (Y <= Epsilon)
            {
                return (Y / RefY) * Kappa;
            }
            else
            {
                return 116f * Mathf.Pow(Y / RefY, 1f / 3f) - 16.0f;
            }
        }

        public static float LToY(float L)
        {
            if (L <= 8)
            {
                return RefY * L / Kappa;
            }
            else
            {
                float temp = ((L + 16) / 116);
                return RefY * (temp * temp * temp);
            }
        }


        static Vector3 vec = new Vector3();

        /// <summary>
        /// When it clamps L or S, this writes the fields of the struct instance it is called on.
        /// </summary>
        public Color ToRGB()
        {
            if (L > 99.999f)
            {
                S = 0.0f;
                L = 100.0f;
            }
            if (L < 0.001f)
            {
                S = 0.0f;
                L = 0.0f;
            }

            float hrad = (H / 360.0f) * Mathf.PI * 2.0f;

            //the following calculates the max s
            float L_Y = Mathf.Pow(L + 16.0f, 3.0f) / 1560896.0f;
            float high = L_Y > Epsilon ? L_Y : L / Kappa;
            float max = float.MaxValue;

            for (int row = 0; row < 3; row++)
            {
                float m = c0[row];
                float ma = c1[row];
                float mb = c2[row];

                for (int i = 0; i < 2; i++)
                {
                    float t20 = (284517 * m - 94839 * mb) * high;
                    float t22 = (838422 * mb + 769860 * ma + 731718 * m) * L * high - 769860 * i * L;
                    float t23 = (632260 * mb - 126452 * ma) * high + 126452 * i;

                    float d = t22 / t23 / (Mathf.Sin(hrad) - t20 / t23 * Mathf.Cos(hrad));
                    if (d >= 0)
                    {
                        max = Mathf.Min(max, d);
                    }
                }
            }
            //mult by s while not using the temp
            float temp3 = (max / 100.0f) * S;

            //now compute u and v from hrad/mag...
            float uu = Mathf.Cos(hrad) * temp3;
            float vv = Mathf.Sin(hrad) * temp3;

            // Black returns here, before the divisions by 13 * L below.
            if (L == 0)
            {
                return Color.black;
            }

            float temp = uu / (13.0f * L) + RefU;
            float temp2 = vv / (13.0f * L) + RefV;
            vec.y = LToY(L);
            // Solves u = 4X/(X+15Y+3Z) and v = 9Y/(X+15Y+3Z) for X and Z, given Y and the absolute
            // u and v held in temp and temp2.
            vec.x = 0.0f - ((9f * vec.y * temp) / ((temp - 4) * temp2 - temp * temp2));
            vec.z = (9f * vec.y - (15f * temp2 * vec.y) - (temp2 * vec.x)) / (3f * temp2);

            Vector3 res = M.MultiplyVector(vec);
            return new Color(FromLinear(res.x), FromLinear(res.y), FromLinear(res.z));
        }
        
    }
}
