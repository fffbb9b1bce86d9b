/*
 * Receives table cells row by row, with each row closed explicitly.
 */
namespace GMTool.Library;

public abstract class AbstractTableBuilder
{
    public abstract AbstractTableBuilder Cell(string s, int span = 1);
    public abstract void End();
    public abstract void EndHeading();
}
