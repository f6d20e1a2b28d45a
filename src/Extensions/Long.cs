/*
 * Formats a byte count with a suffix in powers of 1024, rounded to dp decimals.
 */
using System;
using System.Globalization;

namespace ModDownloader.Extensions {
    public static class Long {
		public static string ToBytes(this long byteCount, int dp) {
            string[] suf = { "B", "KB", "MB", "GB", "TB", "PB", "EB" };
            if (byteCount == 0) {
                return "0" + suf[0];
            }

            long bytes = Math.Abs(byteCount);
            // Picks the power of 1024: 1536 gives a log of about 1.58, so place 1, and 1536/1024 =
            // 1.5 becomes '1.5KB' with dp 1.
            int place = Convert.ToInt32(Math.Floor(Math.Log(bytes, 1024)));
            double num = Math.Round(bytes / Math.Pow(1024, place), dp);

            return (Math.Sign(byteCount) * num).ToString(CultureInfo.InvariantCulture) + suf[place];
        }
	}
}
