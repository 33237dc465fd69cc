/*
 * Finds the TableCellLabel on its TableCellLabel child and caches it, in Start and also on demand
 * from the property, so callers get the label even before Start has run.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TableCell : MonoBehaviour
{
    private TableCellLabel _tableCellLabel;

    void Start()
    {
        SetTableCellLabel();
    }

    private void SetTableCellLabel()
    {
        if (_tableCellLabel == null)
        {
            _tableCellLabel = gameObject.transform.Find("TableCellLabel").GetComponent<TableCellLabel>();
        }
    }

    public TableCellLabel tableCellLabel
    {
        get
        {
            SetTableCellLabel();
            return _tableCellLabel;
        }
    }
}
