using System;
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;

using MMLibD;
using MMLibM;

namespace MMLibL;

/// <summary>
/// Builds a report workbook with ClosedXML, one row per call from the top of one sheet: Title and
/// Subtitle write a row of their own, Merge and HeadingFont act on the row last written. The last
/// argument of Start is silentInd for the failure log.
/// </summary>
public class ExportFunctions
{
    private const string myClass = "ExportFunctions";
    private XLWorkbook workbook;
    private IXLWorksheet worksheet;
    private int row;
    private bool silentInd;

    /// <summary>
    /// convertToCSV comes back true when no workbook could be made, so the caller may write CSV.
    /// </summary>
    public bool Start(string exportFileType, out bool convertToCSV, bool silentInd)
    {
        this.silentInd = silentInd;
        convertToCSV = false;
        try
        {
            workbook = new XLWorkbook();
            worksheet = workbook.AddWorksheet("Sheet1");
            row = 0;
            return true;
        }
        catch (Exception ex)
        {
            convertToCSV = true;
            return Failed("Start", ex);
        }
    }

    public bool Title(string title, int rowHeight, int fontSize)
    { return TextRow("Title", title, rowHeight, fontSize); }

    public bool Subtitle(string subtitle, int rowHeight, int fontSize)
    { return TextRow("Subtitle", subtitle, rowHeight, fontSize); }

    public bool Merge(int fromColumn, int toColumn)
    {
        try
        {
            worksheet.Range(row, fromColumn, row, toColumn).Merge();
            return true;
        }
        catch (Exception ex)
        { return Failed("Merge", ex); }
    }

    public bool HeadingFont()
    {
        try
        {
            worksheet.Row(row).Style.Font.Bold = true;
            return true;
        }
        catch (Exception ex)
        { return Failed("HeadingFont", ex); }
    }

    /// <summary>
    /// Writes the first columnCount values as text; a null value leaves its cell empty.
    /// </summary>
    public bool DataRow(int columnCount, IEnumerable<string> values)
    {
        try
        {
            row++;
            int column = 1;
            foreach (string value in values.Take(columnCount))
                worksheet.Cell(row, column++).Value = value ?? "";
            return true;
        }
        catch (Exception ex)
        { return Failed("DataRow", ex); }
    }

    public bool Save(string fileDirectoryAndName)
    {
        try
        {
            workbook.SaveAs(fileDirectoryAndName);
            return true;
        }
        catch (Exception ex)
        { return Failed("Save", ex); }
    }

    /// <summary>
    /// saveInd true saves the workbook again to the file Save wrote; then the workbook is released.
    /// </summary>
    public bool End(bool saveInd)
    {
        try
        {
            if (saveInd)
                workbook.Save();
            return true;
        }
        catch (Exception ex)
        { return Failed("End", ex); }
        finally
        {
            workbook?.Dispose();
            workbook = null;
            worksheet = null;
        }
    }

    private bool TextRow(string subLocation, string text, int rowHeight, int fontSize)
    {
        try
        {
            row++;
            worksheet.Cell(row, 1).Value = text;
            worksheet.Cell(row, 1).Style.Font.Bold = true;
            worksheet.Cell(row, 1).Style.Font.FontSize = fontSize;
            worksheet.Row(row).Height = rowHeight;
            return true;
        }
        catch (Exception ex)
        { return Failed(subLocation, ex); }
    }

    private bool Failed(string subLocation, Exception ex)
    {
        LogMessage.Log(new LogMessageModel() { Location = myClass, SubLocation = subLocation, Message = ex.Message, SilentInd = silentInd });
        return false;
    }
} // class ExportFunctions
