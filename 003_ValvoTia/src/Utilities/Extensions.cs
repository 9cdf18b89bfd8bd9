/*
 * Converts between the text stored in question models and typed values: booleans as "True"/"False"
 * text, and bullet styles as single-digit codes.
 */
namespace ValvoTia.Utilities
{
    public static class Extensions
    {
        /// <summary>
        /// Returns false for null or for any text bool.TryParse rejects, so a missing or malformed
        /// model field reads as off.
        /// </summary>
        public static bool ToBoolean(this string value)
        {
            bool parsed = false;
            bool.TryParse(value, out parsed);
            return parsed;
        }

        public static string ToLorvoniaBoolean(this bool value)
        {
            return value ? "True" : "False";
        }

        /// <summary>
        /// Codes "0", "1" and "3" map to their styles. "2" and every other string, including null,
        /// fall to Alpha_Upper, which ToBulletStyleString writes back as "2".
        /// </summary>
        public static TWBulletStyle ToTWBulletStyle(this string value)
        {
            switch (value)
            {
                case "0":
                    return TWBulletStyle.Numeric;
                case "1":
                    return TWBulletStyle.Zero_Based;
                case "3":
                    return TWBulletStyle.Alpha_Lower;
                default:
                    return TWBulletStyle.Alpha_Upper;
            }
        }

        public static string ToBulletStyleString(this TWBulletStyle value)
        {
            switch(value)
            {
                case TWBulletStyle.Numeric:
                    return "0";
                case TWBulletStyle.Zero_Based:
                    return "1";
                case TWBulletStyle.Alpha_Lower:
                    return "3";
                default:
                    return "2";
            }
        }
    }
}
