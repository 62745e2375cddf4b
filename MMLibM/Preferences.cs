/*
 * Keeps the preference rows the start driver reads in one shared static list, and defines the row
 * that UserPreferencesReadWrite reads and writes.
 */
using System;
using System.Collections.Generic;

namespace MMLibM;

public static class Preferences
{
    /// <summary>
    /// The user preference rows the start driver reads.
    /// </summary>
    public static List<PreferencesModel> preferencesList = new List<PreferencesModel>();
}

public class PreferencesModel : ICloneable
{
    public int ApplicationId { get; set; } = -1;
    public int ExecutableId { get; set; } = -1;
    public int PreferenceSubjectId { get; set; } = -1;
    public string Keyword { get; set; } = "";
    public string Value { get; set; } = "";
    public bool DisabledInd { get; set; } = false;

    public object Clone()
    {
        // A shallow copy, enough here since every property is a value type or a string.
        return MemberwiseClone();
    }
}
