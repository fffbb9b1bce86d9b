using System;
using System.Collections.Generic;

namespace SolbeTec.GMDebug.Debugger.Types
{
    /// <summary>
    /// Grid cache built one column at a time; the top level shows one GridNode pointer per column,
    /// and that pointer's array2DRowIndex is the column index.
    /// </summary>
    class DSGrid : DSStructure
    {
        private int GridIndex;
        private Column[] Columns;
        private Variable[] ColPointers; // one pointer variable per column

        private class Column
        {
            public Variable[] ColVars;
            public int TimeStamp;

            public Column(Int32 length)
            {
                ColVars = new Variable[length];
            }
        };

        public int Width { get; private set; }
        public int Height { get; private set; }

        /// <summary>
        /// Size 0xffffffff becomes -1, which makes IsNullStructure true; Columns and ColPointers
        /// stay null.
        /// </summary>
        public DSGrid(Int32 _gridIndex) : base(_gridIndex, eDSType.eDS_Grid, 0xffffffff)
        {
            GridIndex = _gridIndex;
        }

        public DSGrid(UInt32 _width, UInt32 _height, Int32 _gridIndex) : base(_gridIndex, eDSType.eDS_Grid, 0)
        {
            Width = (int)_width;
            Height = (int)_height;
            GridIndex = _gridIndex;

            Columns = new Column[_width];

            ColPointers = new Variable[_width];

            // these still get accessed through the code path of GML arrays, so we have to actually make them an array because its... well abusable otherwise, and we don't know what we'll get if we just have an object with this here. might get a series of arrays..? unclear
            for (UInt32 i = 0; i < _width; ++i)
            {
                Variable menuGroupVar = new Variable(string.Format("[{0}]", i));
                menuGroupVar.stringvalue = null;
                menuGroupVar.type = eVariableKind.GridNode;
                menuGroupVar.value = _gridIndex;
                menuGroupVar.array2DRowIndex = (int)i;
                ColPointers[i] = menuGroupVar;
            }
        }

        /// <summary>
        /// x must be within Width. Replaces the whole column and stamps it with the current tick;
        /// an empty list leaves the stamp at 0.
        /// </summary>
        public void AddColumn(int x, List<RValue> rvals)
        {
            Columns[x] = new Column(rvals.Count);
            Column column = Columns[x];


            for (int y = 0; y < rvals.Count; y++)
            {
                Variable val = new Variable(String.Format("[{0}]", y));
                val.SetValue(rvals[y]);
                val.dsPos = y;
                column.ColVars[y] = val;

                column.TimeStamp = GMDebugger.UpdateTick;
            }
        }

        public override string DisplayValue()
        {
            return string.Format("[{0} (width={1} height={2})]", DSStructure.DSNames[(Int32)Type], Width, Height);
        }

        public Variable[] GetGridVars(VarModel _varModel, ref bool _bNeedsUpdate)
        {
            Variable var = _varModel.var;

            if (var.array2DRowIndex >= 0) // row
            {
                if (Columns[var.array2DRowIndex] != null)
                {
                    // A stale column is still returned, with _bNeedsUpdate set so the caller
                    // refetches it.
                    _bNeedsUpdate = (Columns[var.array2DRowIndex].TimeStamp != GMDebugger.UpdateTick);
                    return Columns[var.array2DRowIndex].ColVars;
                }
                return null;
            }
            else // top list itself
            {
                return ColPointers;
            }
        }
    }
}
