/*
 * Day sets as bit flags with one bit per day, Sunday lowest: Weekdays is 62, Weekend 65 and
 * AllDays 127.
 */
using System;

namespace PRIDALIN.RalteRio.Enums
{
    [Flags]
    public enum DaysOfWeekEnum
    {
        None = 0,
        Sunday = 1,
        Monday = 2,
        Tuesday = 4,
        Wednesday = 8,
        Thursday = 16,
        Friday = 32,
        Saturday = 64,
        Weekdays = Monday | Tuesday | Wednesday | Thursday | Friday,
        Weekend = Sunday | Saturday,
        AllDays = Sunday | Monday | Tuesday | Wednesday | Thursday | Friday | Saturday
    }
}
