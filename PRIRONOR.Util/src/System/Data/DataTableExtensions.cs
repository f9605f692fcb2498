/*
 * Reads typed values from DataTable and DataRow cells with a caller default, and formats tables or
 * single columns as text. The table overloads for string, long, int and decimal look up the row
 * and defer to the matching DataRow overload, while the bool and DateTime overloads read the cell
 * themselves. Each reader first tests the boxed cell for an exact type match, then falls back to
 * the cell's text, to parsing that text with the TryParse extension, or to the default.
 */
using System.Collections.Generic;
using System.Text;

/// <summary>
/// DataTableExtensions
/// </summary>
namespace System.Data
{
  public static class DataTableExtensions
  {
    public static bool GetData(this DataTable table, int rowNum, string colName, bool defValue)
    {
      // Starts at false rather than defValue, and false survives only when the cell is null. A
      // DBNull cell is not null, so its empty ToString text goes to TryParse with defValue.
      bool returnValue = false;
      if (table.Rows[rowNum][colName] is bool)
        returnValue = (bool)table.Rows[rowNum][colName];
      else if (table.Rows[rowNum][colName] != null)
        returnValue = table.Rows[rowNum][colName].ToString().TryParse(defValue);
      return returnValue;
    }//Bool

    public static string GetData(this DataTable table, int rowNum, string colName, string defValue)
    {
      return table.Rows[rowNum].GetData(colName, defValue);
    }

    public static string GetData(this DataRow dataRow, string colName, string defValue)
    {
      string returnValue = defValue;
      // A DBNull cell is not null, and DBNull.ToString gives an empty string, so an empty cell
      // returns an empty string rather than defValue.
      if (dataRow[colName] is string)
      {
        returnValue = (string)dataRow[colName];
      }
      else if (dataRow[colName] != null)
      {
        returnValue = dataRow[colName].ToString();
      }
      return returnValue;
    }

    public static DateTime GetData(this DataTable table, int rowNum, string colName, DateTime defValue)
    {
      DateTime returnValue = defValue;
      // Only a boxed DateTime is used; a date stored as text or a DBNull cell returns defValue.
      if (table.Rows[rowNum][colName] is DateTime)
        returnValue = (DateTime)table.Rows[rowNum][colName];
      return returnValue;
    }

    public static long GetData(this DataTable table, int rowNum, string colName, long defValue)
    {
      return table.Rows[rowNum].GetData(colName, defValue);
    }

    public static long GetData(this DataRow dataRow, string colName, long defValue)
    {
      long returnValue = defValue;
      // Boxed values unbox only to their exact type, so long, int and short are tested one by one
      // and widened. Any other cell, including DBNull, is turned to text and parsed.
      if (dataRow[colName] is long)
      {
        returnValue = (long)dataRow[colName];
      }
      else if (dataRow[colName] is int)
      {
        returnValue = (int)dataRow[colName];
      }
      else if (dataRow[colName] is short)
      {
        returnValue = (short)dataRow[colName];
      }
      else
      {
        returnValue = (dataRow[colName]?.ToString() ?? "").TryParse(defValue);
      }
      return returnValue;
    }

    public static int GetData(this DataTable table, int rowNum, string colName, int defValue)
    {
      return table.Rows[rowNum].GetData(colName, defValue);
    }

    public static int GetData(this DataRow dataRow, string colName, int defValue)
    {
      int returnValue = defValue;
      if (dataRow[colName] is int)
      {
        returnValue = (int)dataRow[colName];
      }
      else if (dataRow[colName] is short)
      {
        // A short is turned to text and parsed back rather than cast.
        returnValue = ((short)dataRow[colName]).ToString().TryParse(defValue);
      }
      else
      {
        returnValue = (dataRow[colName]?.ToString() ?? "").TryParse(defValue);
      }
      return returnValue;
    }

    public static decimal GetData(this DataTable table, int rowNum, string colName, decimal defValue)
    {
      return table.Rows[rowNum].GetData(colName, defValue);
    }

    public static decimal GetData(this DataRow dataRow, string colName, decimal defValue)
    {
      decimal returnValue = defValue;
      if (dataRow[colName] is decimal)
      {
        returnValue = (decimal)dataRow[colName];
      }
      else if (dataRow[colName] is double)
      {
        // A double is cast explicitly, and a NaN, infinite or out-of-range double throws
        // OverflowException. Other types, such as float, take the text path.
        returnValue = (decimal)(double)dataRow[colName];
      }
      else
      {
        returnValue = (dataRow[colName]?.ToString() ?? "").TryParse(defValue);
      }
      return returnValue;
    }

    /// <summary>
    /// Similar to SQL Server output for results query
    /// </summary>
    /// <param name="table"></param>
    /// <param name="IncludeColumnHeaders"></param>
    /// <param name="rowNum"></param>
    /// <param name="colName"></param>
    /// <param name="maxRows"></param>
    /// <returns></returns>
    public static string GetDataTABSeparated(this DataTable table, bool IncludeColumnHeaders
      , int? rowNum = null, string colName = null, int maxRows = 0)
    {
      if (table == null) return null;

      StringBuilder sbFinal = new StringBuilder();
      var OriginalStartCol = 0;
      var StartCol = OriginalStartCol;
      var EndCol = table.Columns.Count - 1;
      // A column name limits the output to that one column, and an unknown name makes the method
      // return null.
      if (!string.IsNullOrWhiteSpace(colName))
      {
        var colNum = table.Columns.IndexOf(colName);
        if (colNum >= 0)
        {
          StartCol = colNum;
          EndCol = colNum;
        }
        else
          return null;
      }

      if (IncludeColumnHeaders && table.Columns.Count > 0)
      {
        for (int i = StartCol; i <= EndCol; i++)
        {
          sbFinal.Append(table.Columns[i].ColumnName);
          if (i < EndCol)
            sbFinal.Append("\t");
        }

        sbFinal.AppendLine();
      }

      // rowNum limits the output to that single row; otherwise all rows are written. maxRows caps
      // the count: with 10 rows and maxRows 3, EndRow = Math.Min(9, 0 + 3 - 1) = 2, so rows 0 to 2
      // are written.
      var StartRow = rowNum ?? 0;
      var EndRow = rowNum ?? table.Rows.Count - 1;
      if (maxRows > 0)
        EndRow = Math.Min(EndRow, StartRow + maxRows - 1);

      for (int i = StartRow; i <= EndRow; i++)
      {
        for (int j = StartCol; j <= EndCol; j++)
        {
          sbFinal.Append(table.Rows[i][j]);
          if (j < EndCol)
            sbFinal.Append("\t");
        }

        // Line breaks go only between rows, and the AppendLine after the loop ends the text with
        // one newline after the last row.
        if (i < EndRow)
          sbFinal.AppendLine();
      }
      sbFinal.AppendLine();

      return sbFinal.ToString();
    }

    public static List<string> GetDataColumn(this DataTable table, string colName, int maxRows = 0)
    {
      if (table == null) return null;

      if (string.IsNullOrWhiteSpace(colName)) return null;

      var colNum = table.Columns.IndexOf(colName);
      if (colNum < 0) return null;

      var list = new List<string>();

      // EndCol holds the last row index read: with 3 rows and maxRows 5 it is Math.Min(2, 4) = 2.
      var EndCol = table.Rows.Count - 1;
      if (maxRows > 0)
        EndCol = Math.Min(EndCol, maxRows - 1);

      for (int i = 0; i <= EndCol; i++)
      {
        list.Add(table.Rows[i][colNum].ToString());
      }

      return list;
    }

    /// <summary>
    /// Get error(s) in data table
    /// </summary>
    /// <returns></returns>
    public static string GetErrorText(this DataTable table)
    {
      // HasErrors is checked first, so a table without errors returns null without calling
      // GetErrors.
      if (!table.HasErrors)
        return null;
      var dr = table.GetErrors();
      // Each error row is written with its RowError text.
      if (dr == null || dr.Length == 0) return null;

      var sb = new StringBuilder();
      foreach (DataRow d in dr)
      {
        sb.AppendLine(d.RowError);
      }
      return sb.ToString();
    }//GetErrorText
  }//class
}//ns
