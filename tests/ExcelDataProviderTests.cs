/*
 * Builds small workbooks in temporary files with EPPlus and checks what the three sheet readers
 * make of them: the cell matrix, its in-memory copy, header/value rows and rows keyed by id. The
 * Items sheet holds the edge cases reused across tests: a dotted header, a column with an empty
 * header and a row with an empty id. Each test writes its own file, so no state is shared between
 * them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OfficeOpenXml;
using XExcel;
using Xunit;

namespace XExcel.Tests;

public class ExcelDataProviderTests
{
    // Writes a workbook into a temporary folder: each sheet is given as rows of cell texts, the
    // first row being its header.
    private static string WriteBook(params string[][][] sheets)
    {
        // A fresh Guid name keeps each written workbook in its own file.
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
        using (var package = new ExcelPackage())
        {
            for (int s = 0; s < sheets.Length; s++)
            {
                var sheet = package.Workbook.Worksheets.Add("Sheet" + (s + 1));
                for (int row = 0; row < sheets[s].Length; row++)
                    for (int col = 0; col < sheets[s][row].Length; col++)
                        sheet.Cells[row + 1, col + 1].Value = sheets[s][row][col];
            }
            package.SaveAs(new FileInfo(path));
        }
        return path;
    }

    private static readonly string[][] Items =
    {
        new[] { "id", "item.name.en", "", "price" },
        new[] { "1", "Apple", "note", "3" },
        new[] { "", "Nothing", "", "0" },
        new[] { "2", "Pear", "", "5" },
    };

    // Column A is left empty, so the used range starts at column B.
    private static readonly string[][] FromColumnB =
    {
        new[] { null, "a", "b" },
        new[] { null, "1", "2" },
    };

    private static string Pairs(IEnumerable<KeyValuePair<string, string>> row)
    {
        return string.Join(",", row.Select(pair => pair.Key + "=" + pair.Value));
    }

    [Fact]
    public void MatrixReadsFromPathAndBytesAndOtherSheet()
    {
        // The first sheet has one data row, so with the default sheet 0 cell [1,1] is that row's
        // text, which shows the header row is not counted.
        string path = WriteBook(new[] { new[] { "x" }, new[] { "first" } }, Items);
        foreach (var provider in new[] { new ExcelDataProvider(path), new ExcelDataProvider(File.ReadAllBytes(path)) })
        {
            Assert.Equal("first", provider.GetDataMatrix()[1, 1]);
            // The same provider object is pointed at the second sheet and read again, both for the
            // path and for the bytes.
            provider.WorkSheetNum = 1;
            var matrix = provider.GetDataMatrix();
            Assert.Equal(3, matrix.Rows);
            // Four columns: the column with the empty header is still counted in the matrix.
            Assert.Equal(4, matrix.Columns);
            Assert.Equal("Apple", matrix[1, 2]);
            Assert.Equal("5", matrix[3, 4]);
            // Layers start at 2, so item.name.en yields item at layer 2 and en at layer 4.
            Assert.Equal("item", matrix.GetColName(2, 2));
            Assert.Equal("en", matrix.GetColName(2, 4));
            Assert.True(matrix.GetIsFinalColLayer(2, 3));
            Assert.False(matrix.GetIsFinalColLayer(2, 2));
        }
        // Though column A is empty, the test expects three columns, counting up to column C.
        Assert.Equal(3, new ExcelDataProvider(WriteBook(FromColumnB)).GetDataMatrix().Columns);
    }

    [Fact]
    public void CellDataProviderAnswersAsTheMatrix()
    {
        var provider = new ExcelDataProvider(WriteBook(Items));
        var matrix = provider.GetDataMatrix();
        var cells = matrix.ToCellDataProvider();
        Assert.Equal(matrix.Rows, cells.Rows);
        Assert.Equal(matrix.Columns, cells.Columns);
        for (int col = 1; col <= matrix.Columns; col++)
        {
            Assert.Equal(matrix.GetColName(col, 2), cells.GetColName(col, 2));
            // Offset layer 1 is final only for single-part headers, so this compares each column's
            // part count between the two.
            Assert.Equal(matrix.GetIsFinalColLayer(col, 1), cells.GetIsFinalColLayer(col, 1));
            for (int row = 1; row <= matrix.Rows; row++)
                Assert.Equal(matrix[row, col], cells[row, col]);
        }
        Assert.Equal("Pear", cells[3, 2]);
        Assert.Equal("name", cells.GetColName(2, 3));
        Assert.True(cells.GetIsFinalColLayer(2, 3));
    }

    [Fact]
    public void ListGivesDataRowsWithoutEmptyHeaderColumn()
    {
        var provider = new ExcelListDataProvider(WriteBook(Items));
        string[] expected =
        {
            "id=1,item.name.en=Apple,price=3",
            "id=,item.name.en=Nothing,price=0",
            "id=2,item.name.en=Pear,price=5",
        };
        Assert.Equal(expected, provider.Provide().ToList().Select(Pairs));
        var list = provider.ToListDataProvider();
        Assert.Equal(3, list.Datas.Count);
        Assert.Equal(expected, list.Provide().Select(Pairs));
        Assert.Equal("a=1,b=2", Pairs(new ExcelListDataProvider(WriteBook(FromColumnB)).Provide().Single()));
    }

    [Fact]
    public void MapKeysRowsByIdAndSkipsEmptyId()
    {
        var provider = new ExcelMapDataProvider(WriteBook(Items));
        // The id column becomes the key and is not repeated in the pairs, and the row with a blank
        // id is missing.
        var expected = new[] { "1:item.name.en=Apple,price=3", "2:item.name.en=Pear,price=5" };
        Assert.Equal(expected, provider.Provide().ToList().Select(entry => entry.Key + ":" + Pairs(entry.Value)));
        var map = provider.ToMapDataProvider();
        Assert.Equal("item.name.en=Pear,price=5", Pairs(map.Datas["2"]));
        Assert.Equal(expected, map.Provide().Select(entry => entry.Key + ":" + Pairs(entry.Value)));
    }

    [Fact]
    public void MapThrowsOnRepeatedId()
    {
        string path = WriteBook(new[] { new[] { "id", "a" }, new[] { "1", "x" }, new[] { "1", "y" } });
        // Two rows with id 1 make building the map throw ArgumentException rather than keep either
        // row.
        Assert.Throws<ArgumentException>(() => new ExcelMapDataProvider(path).ToMapDataProvider());
    }

    [Fact]
    public void ProviderWithoutPathOrDataThrows()
    {
        // Assert.Throws matches the exact type, so this requires a plain Exception, not a
        // subclass, when neither a path nor bytes are given.
        var error = Assert.Throws<Exception>(() => new ExcelDataProvider((string)null).GetDataMatrix());
        Assert.Equal("Cannot find excel data", error.Message);
    }
}
