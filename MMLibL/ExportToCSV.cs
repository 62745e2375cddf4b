using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using MMLibD;
using MMLibM;

namespace MMLibL;

/// <summary>
/// Writes a report as a CSV file: every value wrapped in the qualifier (doubled inside a value),
/// values split by the delimiter, one line per DataRow. The last argument of Start is silentInd
/// for the failure log.
/// </summary>
public class ExportToCSV
{
    private const string myClass = "ExportToCSV";
    private StreamWriter writer;
    private string delimiter;
    private string qualifier;
    private bool silentInd;
    // Setup Options saves the delimiter and the qualifier by these names; any other value is used as it is.
    private static readonly Dictionary<string, string> names = new Dictionary<string, string> {
        ["Tilde"] = "~", ["Comma"] = ",", ["Semicolon"] = ";", ["Tab"] = "\t", ["Space"] = " ",
        ["Double"] = "\"", ["Single"] = "'", ["None"] = "" };

    public bool Start(string exportFileType, string fileDirectoryAndName, bool silentInd)
    { return Start(exportFileType, fileDirectoryAndName, ",", "\"", silentInd); }

    public bool Start(string exportFileType, string fileDirectoryAndName, string delimiter, string qualifier, bool silentInd)
    {
        this.delimiter = names.GetValueOrDefault(delimiter, delimiter);
        this.qualifier = names.GetValueOrDefault(qualifier, qualifier);
        this.silentInd = silentInd;
        try
        {
            writer = new StreamWriter(fileDirectoryAndName, false);
            return true;
        }
        catch (Exception ex)
        { return Failed("Start", ex); }
    }

    /// <summary>
    /// Writes the first columnCount values; a null value is written empty.
    /// </summary>
    public bool DataRow(int columnCount, IEnumerable<string> values)
    {
        try
        {
            writer.WriteLine(string.Join(delimiter, values.Take(columnCount).Select(v => qualifier + (qualifier == "" ? v : v?.Replace(qualifier, qualifier + qualifier)) + qualifier)));
            return true;
        }
        catch (Exception ex)
        { return Failed("DataRow", ex); }
    }

    public void End()
    {
        writer?.Close();
        writer = null;
    }

    private bool Failed(string subLocation, Exception ex)
    {
        LogMessage.Log(new LogMessageModel() { Location = myClass, SubLocation = subLocation, Message = ex.Message, SilentInd = silentInd });
        return false;
    }
} // class ExportToCSV
