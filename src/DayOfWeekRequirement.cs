/*
 * Compares the projected server time with a weekly target: the weekday named by CounterName, at
 * the hour given by Value. Delta returns the signed seconds from now to that target. Check applies
 * CheckType to now versus the target, and CheckPossible always returns true.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class DayOfWeekRequirement : Requirement
{
  /// <summary>
  /// Added to milliseconds times 10000 (100-nanosecond ticks), so a timestamp counted from this
  /// epoch becomes a DateTime.
  /// </summary>
  public const double EPOCH_1970_1_1 = 621355968000000000;

  public DayOfWeekRequirement()
  {

  }

  public static double Delta(Requirement req)
  {
    Dictionary<string, int> dayNameToInt = new Dictionary<string, int>();
    dayNameToInt["Sunday"] = 0;
    dayNameToInt["Monday"] = 1;
    dayNameToInt["Tuesday"] = 2;
    dayNameToInt["Wednesday"] = 3;
    dayNameToInt["Thursday"] = 4;
    dayNameToInt["Friday"] = 5;
    dayNameToInt["Saturday"] = 6;

    double timestamp = ServiceLocator.time.projectedServerTimeInMilliseconds;
    double timestampMultipleOfHour = Math.Floor(timestamp / 3600000) * 3600000;
    DateTime tdate = new DateTime((long)((timestamp * 10000) + EPOCH_1970_1_1));
    DateTime tdateMultipleOfHour = new DateTime((long)((timestampMultipleOfHour * 10000) + EPOCH_1970_1_1));

    // The target is the current time floored to a whole hour, moved by the weekday difference and
    // then by Value minus the current hour, which keeps it in the current Sunday-started week.
    // Wednesday 14:25 with Friday and Value 9 gives Friday 09:00, and Delta is positive while that
    // moment is ahead. A CounterName outside the seven day names throws from the dictionary
    // lookup.
    tdateMultipleOfHour = tdateMultipleOfHour.AddDays(dayNameToInt[req.CounterName] - (int)tdate.DayOfWeek);
    tdateMultipleOfHour = tdateMultipleOfHour.AddHours(req.Value - tdate.Hour);

    return (tdateMultipleOfHour - tdate).TotalSeconds;
  }

  public static bool Check(Requirement req)
  {
    bool success = false;

    Dictionary<string, int> dayNameToInt = new Dictionary<string, int>();
    dayNameToInt["Sunday"] = 0;
    dayNameToInt["Monday"] = 1;
    dayNameToInt["Tuesday"] = 2;
    dayNameToInt["Wednesday"] = 3;
    dayNameToInt["Thursday"] = 4;
    dayNameToInt["Friday"] = 5;
    dayNameToInt["Saturday"] = 6;

    double timestamp = ServiceLocator.time.projectedServerTimeInMilliseconds;
    double timestampMultipleOfHour = Math.Floor(timestamp / 3600000) * 3600000;
    DateTime tdate = new DateTime((long)((timestamp * 10000) + EPOCH_1970_1_1));
    DateTime tdateMultipleOfHour = new DateTime((long)((timestampMultipleOfHour * 10000) + EPOCH_1970_1_1));

    tdateMultipleOfHour = tdateMultipleOfHour.AddDays(dayNameToInt[req.CounterName] - (int)tdate.DayOfWeek);
    tdateMultipleOfHour = tdateMultipleOfHour.AddHours(req.Value - tdate.Hour);

    switch(req.CheckType)
    {
      case ">":
        success = tdate > tdateMultipleOfHour;
        break;
      
      case "<":
        success = tdate < tdateMultipleOfHour;
        break;

      case CHECK_TYPE_EQ:
        success = tdate == tdateMultipleOfHour;
        break;

      case CHECK_TYPE_GTE:
        success = tdate >= tdateMultipleOfHour;
        break;

      case CHECK_TYPE_LTE:
        success = tdate <= tdateMultipleOfHour;
        break;
    }

    return success;
  }

  public static bool CheckPossible(Requirement req)
  {
    return true;
  }

  public static string GetLocalizedString(Requirement req)
  {
    return JB.Loc("requirement_undefined");
  }
}
