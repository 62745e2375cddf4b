using System;
using System.Linq;

namespace MMLibD;

public static class Stringing
{
    /// <summary>
    /// Trims and turns every run of white space into one blank: " a  b " gives "a b".
    /// </summary>
    public static string PrepGeneralString(string text)
    {
        return string.Join(" ", text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
    }

    /// <summary>
    /// A general string that starts with a capital: "daily  run" gives "Daily run".
    /// </summary>
    public static string PrepNameString(string text)
    {
        string name = PrepGeneralString(text);
        return name == "" ? name : char.ToUpper(name[0]) + name.Substring(1);
    }

    /// <summary>
    /// Every word starts with a capital and the rest stays as typed: "mary  mcDonald" gives
    /// "Mary McDonald".
    /// </summary>
    public static string PrepPersonNameString(string text)
    {
        return string.Join(" ", PrepGeneralString(text).Split(' ').Select(PrepNameString));
    }

    /// <summary>
    /// Keeps only the digits, as an email-to-text gateway wants them: "555-123-4567" gives
    /// "5551234567".
    /// </summary>
    public static string MassagePhoneNumber(string phone)
    {
        return new string(phone.Where(char.IsDigit).ToArray());
    }
}
