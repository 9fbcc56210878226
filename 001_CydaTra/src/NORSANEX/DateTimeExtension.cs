/*
 * Reads the value as Unix seconds and returns local machine time.
 */
using System;

namespace NORSANEX
{
    public static class DateTimeExtension
    {
        public static DateTime FromUnixTimestamp(this long timestamp) => DateTimeOffset.FromUnixTimeSeconds(timestamp).LocalDateTime;
    }
}
