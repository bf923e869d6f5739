// Stand-in for Excel's interop types (Microsoft.Office.Interop.Excel), declaring only what
// MYSQL.ExplortEXcel and MYSQL.ExplortEXcel_SaveFileName use. Excel is a host program and is not
// rebuilt: nothing here implements these interfaces, and under Mono there is no COM, so the
// export's cast to Excel.Application of what stubs/win32.c's CoCreateInstance hands back throws
// and ends in its own catch. These types only let the code build.
namespace Microsoft.Office.Interop.Excel
{
    public interface Application
    {
        Workbooks Workbooks { get; }
        void Quit();
    }

    public interface Workbooks
    {
        Workbook Add(object Template = null);
    }

    public interface Workbook
    {
        Sheets Worksheets { get; }
        bool Saved { get; set; }
        void SaveCopyAs(object Filename);
    }

    public interface Sheets
    {
        dynamic this[object Index] { get; }
    }

    public interface Worksheet
    {
        Range Cells { get; }
        Range Columns { get; }
        Range Rows { get; }
    }

    public interface Range
    {
        dynamic this[object RowIndex, object ColumnIndex = null] { get; set; }
        Range EntireColumn { get; }
        dynamic RowHeight { get; set; }
        dynamic HorizontalAlignment { get; set; }
        dynamic Font { get; }
        dynamic AutoFit();
    }

    public enum XlWBATemplate
    {
        xlWBATWorksheet = -4167
    }

    public enum XlHAlign
    {
        xlHAlignCenter = -4108
    }
}
