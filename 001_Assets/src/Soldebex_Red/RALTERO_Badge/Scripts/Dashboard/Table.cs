/*
 * Base table that finds its cells by child name. Cell N is the TableCell on child tableCellN under
 * NewsfeedGrid, so indices 0 to NumberOfCells - 1 must match the scene hierarchy. Each lookup
 * walks the transforms again.
 */
using UnityEngine;

public class Table : MonoBehaviour
{
    public int NumberOfCells;

    public TableCell GetTableCell(int cellIndex)
    {
        string cellName = "tableCell" + cellIndex.ToString();
        TableCell tableCell = transform.Find("NewsfeedGrid").Find(cellName).GetComponent<TableCell>();
        return tableCell;
    }

    public void SetTableCellText(int cellIndex, string tableCellText)
    {
        TableCell tableCell = GetTableCell(cellIndex);
        tableCell.tableCellLabel.SetCellText(tableCellText);
        tableCell.tableCellLabel.ResetCellScroll();
    }

    public void ResetTableCell(int cellIndex)
    {
        TableCell tableCell = GetTableCell(cellIndex);
        tableCell.tableCellLabel.ResetCellScroll();
    }
}
