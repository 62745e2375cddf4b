/*
 * Tests for ScheduleForecaster.Forecast, which fills a list of run dates for a workflow between a
 * start and an end, as seen from a given now, and returns a step span. The tests also check the
 * precedence rules in Functions.DeriveJobStatus. The calendar test contrasts the monthly keyword,
 * which counts from the start day, with month intervals, which chain from the previous run.
 */
using System;
using System.Collections.Generic;
using BeldaTec;
using Xunit;

namespace Tests;

public class ScheduleTests
{
    /// <summary>
    /// Returns the list that Forecast fills by ref, and passes its span out.
    /// </summary>
    private static List<DateTime> Forecast(UserAutomationWorkflowModel workflow, DateTime now, DateTime start, DateTime end, out TimeSpan span)
    {
        List<DateTime> dates = new List<DateTime>();
        span = new ScheduleForecaster().Forecast(workflow, now, start, end, ref dates);
        return dates;
    }

    [Fact]
    public void DailyListsTheRunsFromNowToTheEnd()
    {
        DateTime start = new DateTime(2026, 1, 1, 10, 0, 0);
        List<DateTime> dates = Forecast(new UserAutomationWorkflowModel { FrequencyKeyword = "daily" },
            new DateTime(2026, 1, 3, 9, 0, 0), start, start.AddDays(5), out TimeSpan span);
        Assert.Equal(TimeSpan.FromDays(1), span);
        Assert.Equal(new[] { 2, 3, 4, 5 }, dates.GetRange(0, 4).ConvertAll(d => (d - start).Days));
    }

    [Fact]
    public void CalendarStepsCountFromTheStartDay()
    {
        DateTime start = new DateTime(2026, 1, 31, 8, 0, 0);
        List<DateTime> monthly = Forecast(new UserAutomationWorkflowModel { FrequencyKeyword = "monthly" }, start, start, new DateTime(2026, 3, 31, 8, 0, 0), out _);
        // Stepping from Jan 31 clamps to Feb 28 and then returns to Mar 31.
        Assert.Equal(new[] { start, new DateTime(2026, 2, 28, 8, 0, 0), new DateTime(2026, 3, 31, 8, 0, 0) }, monthly.GetRange(0, 3));
        UserAutomationWorkflowModel interval = new UserAutomationWorkflowModel { FrequencyKeyword = "oninterval", IntervalMonths = 1, IntervalDays = 1 };
        List<DateTime> stepped = Forecast(interval, start, start, new DateTime(2026, 6, 1), out TimeSpan span);
        Assert.Equal(TimeSpan.FromDays(1), span);
        // Jan 31 plus one month clamps to Feb 28, and one more day gives Mar 1. Each later run
        // adds a month and a day to the previous run. The span is the day part.
        Assert.Equal(new[] { new DateTime(2026, 3, 1, 8, 0, 0), new DateTime(2026, 4, 2, 8, 0, 0), new DateTime(2026, 5, 3, 8, 0, 0) }, stepped.GetRange(0, 3));
        interval.IntervalDays = 0;
        List<DateTime> months = Forecast(interval, start, start, new DateTime(2026, 4, 1), out _);
        // Without days, each step chains from the previous run, so Feb 28 is followed by Mar 28
        // rather than Mar 31.
        Assert.Equal(new[] { new DateTime(2026, 2, 28, 8, 0, 0), new DateTime(2026, 3, 28, 8, 0, 0) }, months.GetRange(0, 2));
    }

    [Fact]
    public void NothingIsForecastForAStoppedWorkflowOrAfterTheEnd()
    {
        DateTime start = new DateTime(2026, 1, 1);
        Assert.Empty(Forecast(new UserAutomationWorkflowModel { FrequencyKeyword = "hourly", DisabledInd = true }, start, start, start.AddDays(1), out TimeSpan span));
        Assert.Equal(TimeSpan.Zero, span);
        // Now lies after the end, so the list stays empty.
        Assert.Empty(Forecast(new UserAutomationWorkflowModel { FrequencyKeyword = "weekly" }, start.AddDays(2), start, start.AddDays(1), out _));
    }

    [Fact]
    public void JobStatusFollowsItsPrecedence()
    {
        // With every flag set, the first flag wins.
        Assert.Equal("Build Failed", Functions.DeriveJobStatus(true, true, true, true, true));
        Assert.Equal("Suspended", Functions.DeriveJobStatus(false, false, true, true, true));
        Assert.Equal("Disabled", Functions.DeriveJobStatus(false, false, true, false, true));
        // With no flag set, the status is an empty string.
        Assert.Equal("", Functions.DeriveJobStatus(false, false, false, false, false));
    }
}
