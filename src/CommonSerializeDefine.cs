/*
 * Declares three row shapes that sheet readers hand out: ordered header/value pairs, the same
 * pairs keyed by a string, and a 1-based cell matrix with dotted column headers. It also gives a
 * simple holder for each shape. The two provider classes only expose public Datas collections that
 * a caller fills first. CellDataProvider takes its sizes and header parts in the constructor, then
 * its cells through AddLast, one row per call.
 */
using System.Collections.Generic;
using System.Linq;

namespace CommonSerializeDefine;

public interface IListDataProvider
{
    IEnumerable<IEnumerable<KeyValuePair<string, string>>> Provide();
}

public interface IMapDataProvider
{
    IEnumerable<KeyValuePair<string, IEnumerable<KeyValuePair<string, string>>>> Provide();
}

public interface IDataMatrix
{
    string this[int row, int col] { get; }
    int Columns { get; }
    int Rows { get; }
    string GetColName(int col, int layer);
    bool GetIsFinalColLayer(int col, int offsetLayer);
}

public class ListDataProvider : IListDataProvider
{
    public List<List<KeyValuePair<string, string>>> Datas;

    public IEnumerable<IEnumerable<KeyValuePair<string, string>>> Provide()
    {
        // Hands out the stored list itself, not a copy.
        return Datas;
    }
}

public class MapDataProvider : IMapDataProvider
{
    public Dictionary<string, List<KeyValuePair<string, string>>> Datas;

    public IEnumerable<KeyValuePair<string, IEnumerable<KeyValuePair<string, string>>>> Provide()
    {
        // Select throws at once if Datas is null; otherwise each call wraps the entries lazily, in
        // the order the dictionary enumerates them.
        return Datas.Select(entry =>
            new KeyValuePair<string, IEnumerable<KeyValuePair<string, string>>>(entry.Key, entry.Value));
    }
}

/// <summary>
/// An in-memory copy of a data matrix. Rows and columns are 1-based, and the layers of a column's
/// dotted header are offset by 2, as in the matrix it was copied from.
/// </summary>
public class CellDataProvider : IDataMatrix
{
    private int m_columns;
    private int m_rows;
    private List<string[]> m_colNames;
    private List<List<string>> m_datas = new List<List<string>>();

    public CellDataProvider(int columns, int rows, List<string[]> colNames)
    {
        m_columns = columns;
        m_rows = rows;
        m_colNames = colNames;
    }

    /// <summary>
    /// Rows must come in order, since row r of the indexer is the r-th call here; Rows keeps the
    /// constructor's count however many rows are added.
    /// </summary>
    public void AddLast(List<string> row)
    {
        m_datas.Add(row);
    }

    public string this[int row, int col]
    {
        get { return m_datas[row - 1][col - 1]; }
    }

    public int Columns => m_columns;

    public int Rows => m_rows;

    public string GetColName(int col, int layer)
    {
        return m_colNames[col - 1][layer - 2];
    }

    /// <summary>
    /// Compares against the number of stored header parts, so for item.name.en the tests find
    /// offset layer 3 final, while GetColName reaches the last part, en, with layer 4.
    /// </summary>
    public bool GetIsFinalColLayer(int col, int offsetLayer)
    {
        return offsetLayer == m_colNames[col - 1].Length;
    }
}
