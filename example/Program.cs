/*
 * Prints one worksheet of a workbook in three ways, each through its own provider over the same
 * path and sheet: a matrix with 1-based rows and columns under the first part of each header, a
 * list of header=value rows, and rows keyed by their id.
 */
using System;
using System.Linq;
using XExcel;

if (args.Length < 1)
{
    Console.WriteLine("usage: Example <book.xlsx> [sheet number, 0 is the first]");
    return 1;
}
string path = args[0];
// A sheet argument that is not a number makes int.Parse throw a FormatException.
int sheet = args.Length > 1 ? int.Parse(args[1]) : 0;

var matrix = new ExcelDataProvider(path) { WorkSheetNum = sheet }.GetDataMatrix();
var cells = matrix.ToCellDataProvider();
Console.WriteLine($"Matrix: {cells.Rows} rows, {cells.Columns} columns");
Console.WriteLine(string.Join(" | ", Enumerable.Range(1, cells.Columns).Select(col => cells.GetColName(col, 2))));
for (int row = 1; row <= cells.Rows; row++)
{
    Console.WriteLine(string.Join(" | ", Enumerable.Range(1, cells.Columns).Select(col => cells[row, col])));
}

Console.WriteLine("List:");
foreach (var rowData in new ExcelListDataProvider(path) { WorkSheetNum = sheet }.ToListDataProvider().Provide())
{
    Console.WriteLine(string.Join(", ", rowData.Select(pair => $"{pair.Key}={pair.Value}")));
}

Console.WriteLine("Map:");
foreach (var entry in new ExcelMapDataProvider(path) { WorkSheetNum = sheet }.ToMapDataProvider().Provide())
{
    Console.WriteLine($"{entry.Key}: " + string.Join(", ", entry.Value.Select(pair => $"{pair.Key}={pair.Value}")));
}
return 0;
