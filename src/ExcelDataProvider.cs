/*
 * Reads Excel workbooks through EPPlus and exposes their first-row headers and data in three
 * shapes: per-row lists of header/value pairs, a map keyed by the first column, and a cell matrix
 * whose dotted headers are split into layers. The base provider reads from either a byte array or
 * a file path. The list and map providers open a fresh package on each Provide call and yield rows
 * lazily. The matrix instead shares the base provider's cached package. WorkSheetNum selects the
 * sheet for all of them.
 */
using CommonSerializeDefine;
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace XExcel;

public class ExcelDataProvider
{
    private byte[] m_fileData;
    private string m_filePath;
    private ExcelPackage m_package;
    
    /// <summary>
    /// Each read opens a new stream, so the caller must dispose it. The byte array is checked
    /// before the path, and the getter throws if neither was given.
    /// </summary>
    protected Stream Stream
    {
        get
        {
            if (m_fileData != null)
            {
                return new MemoryStream(m_fileData);
            }
            else if (m_filePath != null)
            {
                // FileShare.ReadWrite lets the workbook be read while another process still has it
                // open for writing.
                return new FileStream(m_filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            }
            throw new Exception("Cannot find excel data");
        }
    }
    
    protected ExcelPackage ExcelPackage
    {
        get
        {
            if (m_package == null)
            {
                // The package is created once and kept for the provider's lifetime. It holds its own
                // copy of the workbook, so the stream is closed once it has been read.
                using (var stream = Stream)
                    m_package = new ExcelPackage(stream);
            }
            return m_package;
        }

    }

    public int WorkSheetNum = 0;

    public ExcelDataProvider(string filePath)
    {
        m_filePath = filePath;
    }

    public ExcelDataProvider(byte[] fileData)
    {
        m_fileData = fileData;
    }

    /// <summary>
    /// Reading ExcelPackage here creates the cached package on the first call, and every later
    /// matrix from this provider reuses it.
    /// </summary>
    public ExcelDataMatrix GetDataMatrix()
    {
        return new ExcelDataMatrix
            {Package = this.ExcelPackage, WorkSheetNum = WorkSheetNum};
    }
}

public class ExcelListDataProvider : ExcelDataProvider, IListDataProvider
{
    public ExcelListDataProvider(string filePath) : base(filePath) { }

    /// <summary>
    /// The stream and package open only when enumeration starts. They are disposed when it finishes
    /// or the enumerator is disposed, so rows must be consumed inside one enumeration.
    /// </summary>
    public IEnumerable<IEnumerable<KeyValuePair<string, string>>> Provide()
    {
        using (var stream = this.Stream)
        using (var package = new ExcelPackage(stream))
        {
            var worksheet = package.Workbook.Worksheets[WorkSheetNum];
            int rowCount = worksheet.Dimension.Rows;
            // Row 1 is the header row, so data starts at row 2.
            for (int row = 2; row <= rowCount; row++)
            {
                // ToList copies each row's values so they stay usable after the package is
                // disposed.
                yield return ReadListRow(worksheet, row).ToList();
            }
        }
    }

    public ListDataProvider ToListDataProvider()
    {
        var provider = new ListDataProvider();
        provider.Datas = new List<List<KeyValuePair<string, string>>>();
        foreach (var rowData in Provide())
        {
            provider.Datas.Add(rowData.ToList());
        }
        return provider;
    }

    /// <summary>
    /// Columns with an empty header are skipped. With headers "Name", "", "Age", each row yields
    /// two pairs.
    /// </summary>
    private IEnumerable<KeyValuePair<string, string>> ReadListRow(ExcelWorksheet sheet, int row)
    {
        int colNum = sheet.Dimension.End.Column;
        for (int i = 1; i <= colNum; i++)
        {
            string colName = sheet.Cells[1, i].Text;
            if (string.IsNullOrEmpty(colName))
                continue;
            yield return new KeyValuePair<string, string>(colName, sheet.Cells[row, i].Text);
        }
    }
}

public class ExcelMapDataProvider : ExcelDataProvider, IMapDataProvider
{
    public ExcelMapDataProvider(string filePath) : base(filePath) { }

    /// <summary>
    /// Column 1 holds the key. Rows whose key cell is empty are skipped entirely.
    /// </summary>
    public IEnumerable<KeyValuePair<string, IEnumerable<KeyValuePair<string , string>>>> Provide()
    {
        using (var stream = this.Stream)
        using (var package = new ExcelPackage(stream))
        {
            var worksheet = package.Workbook.Worksheets[WorkSheetNum];
            int rowCount = worksheet.Dimension.Rows;
            for (int row = 2; row <= rowCount; row++)
            {
                string id = worksheet.Cells[row, 1].Text;
                if (string.IsNullOrEmpty(id))
                    continue;
                yield return new KeyValuePair<string, IEnumerable<KeyValuePair<string, string>>>(worksheet.Cells[row, 1].Text, ReadMapRow(worksheet, row).ToList());
            }
        }
    }

    public MapDataProvider ToMapDataProvider()
    {
        var provider = new MapDataProvider();
        provider.Datas = new Dictionary<string, List<KeyValuePair<string, string>>>();
        foreach (var entry in Provide())
        {
            // Dictionary.Add throws ArgumentException if two rows share the same id.
            provider.Datas.Add(entry.Key, entry.Value.ToList());
        }
        return provider;
    }

    /// <summary>
    /// Starts at column 2 because column 1 is already used as the map key.
    /// </summary>
    private IEnumerable<KeyValuePair<string, string>> ReadMapRow(ExcelWorksheet sheet, int row)
    {
        int colNum = sheet.Dimension.Columns;
        for (int i = 2; i <= colNum; i++)
        {
            string colName = sheet.Cells[1, i].Text;
            if (string.IsNullOrEmpty(colName))
                continue;
            yield return new KeyValuePair<string, string>(colName, sheet.Cells[row, i].Text);
        }
    }
}

/// <summary>
/// The ColNames cache lives in the struct instance where it was first read. A copy taken before
/// that read builds its own cache.
/// </summary>
public struct ExcelDataMatrix : IDataMatrix
{
    public ExcelPackage Package;
    public int WorkSheetNum;

    private List<string[]> m_colNames;

    public List<string[]> ColNames
    {
        get
        {
            if (m_colNames == null)
            {
                m_colNames = new List<string[]>();
                for (int i = 1; i <= Columns; i++)
                {
                    // A header such as "a.b.c" becomes the layers ["a", "b", "c"].
                    m_colNames.Add(Sheet.Cells[1, i].Text.Split('.'));
                }
            }
            return m_colNames;
        }
    }

    public ExcelWorksheet Sheet
    {
        get
        {
            return Package.Workbook.Worksheets[WorkSheetNum];
        }
    }

    /// <summary>
    /// Data rows are numbered from 1 and shifted past the header, so this[1, c] reads sheet row 2.
    /// </summary>
    public string this[int row, int col]
    {
        // excel 行列均从1开始
        get { return Sheet.Cells[row + 1, col].Text; }
    }

    public int Columns => Sheet.Dimension.End.Column;

    /// <summary>
    /// The header row is excluded from the count.
    /// </summary>
    public int Rows => Sheet.Dimension.Rows - 1;

    public string GetColName(int col, int layer)
    {
        // Layer 2 maps to array index 0. For header "a.b", GetColName(col, 3) returns "b".
        return ColNames[col - 1][layer - 2];
    }

    public bool GetIsFinalColLayer(int col, int offsetLayer)
    {
        // Returns true when offsetLayer equals the number of dotted parts, meaning the deepest
        // layer of that header has been reached.
        return offsetLayer == ColNames[col - 1].Length;
    }

    /// <summary>
    /// The header arrays are copied so the returned provider does not share the cached arrays. The
    /// 0-based loops feed the 1-based indexer, so row 0 reads sheet row 2.
    /// </summary>
    public CellDataProvider ToCellDataProvider()
    {
        var colNames = new List<string[]>();
        foreach (var names in ColNames)
        {
            string[] colName = new string[names.Length];
            for (int i = 0; i < names.Length; i ++)
            {
                colName[i] = names[i];
            }
            colNames.Add(colName);
        }
        var cell = new CellDataProvider(this.Columns, this.Rows, colNames);
        for (int row = 0; row < this.Rows; row++)
        {
            List<string> colDatas = new List<string>();
            for (int col = 0; col < this.Columns; col++)
            {
                colDatas.Add(this[row + 1, col + 1]);
            }
            cell.AddLast(colDatas);
        }
        return cell;
    }
}
