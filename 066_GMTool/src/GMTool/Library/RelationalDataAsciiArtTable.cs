using System;
using System.Collections.Generic;
using System.Linq;

namespace GMTool.Library
{
    /// <summary>
    /// Provides a pattern for generating ASCII art tables from "row" data (filterable)
    /// </summary>
    public class RelationalDataAsciiArtTable
    {
        /// <summary>
        /// Provides a general pattern to displays tables to the user
        /// </summary>
        /// <param name="columnTitles">Titles of all table columns</param>
        /// <param name="dataTableGenerator">A method which will add rows to a table</param>
        /// <param name="whereClause">Filter method to control whether a row will display in the table</param>
        /// <param name="columnShownDecisions">Methods to decide whether a table should show a column or whether
        /// all values in that column are all the same meaning there is no value in showing the column</param>
        /// <param name="asciiArtMultiColumnGridStyle">Style to use to display a multi column table</param>
        /// <param name="asciiArtSingleColumnGridStyle">Style to use to display a single column table (assuming
        /// at least one table row)</param>
        /// <param name="outputLine">Function to display each line of output</param>
        /// <returns>Successful generation of a table output</returns>
        public static bool Show(
            string[] columnTitles,
            Action<TableBuilder> dataTableGenerator,
            Func<Row, bool> whereClause,
            Func<DataTable, bool>[] columnShownDecisions,
            AsciiArtTableFormatter.GridStyle asciiArtMultiColumnGridStyle,
            AsciiArtTableFormatter.GridStyle asciiArtSingleColumnGridStyle,
            Action<string> outputLine)
        {
            // Titles and decisions are parallel arrays, indexed by the same column number.
            if (columnTitles.Length != columnShownDecisions.Length)
                throw new ArgumentException("Cannot show table: Argument arrays differ in lengths");

            var numColumns = columnShownDecisions.Length;
            var dataTable = new DataTable();
            var tableBuilder = new TableBuilder(numColumns, whereClause, dataTable);

            // Rows arrive through the builder and are filtered by whereClause, so the DataTable
            // holds only rows that passed.
            dataTableGenerator(tableBuilder);

            // Which columns to show in the output (i.e. they vary)
            var masterShownFlags = new bool[numColumns];

            // Generate a list of Constant fields to show as their own text.
            var constantFieldstatements = new List<string>();

            // This is a row count, not a flag. The checks below depend on 0, 1 and more than 1.
            var tableHasData = dataTable.Table.Count;
            for (var i = 0; i < numColumns; i++)
            {
                // Criteria which case we would show the column (e.g. it is never null)
                var showEvenIfValuesInColumnRepeat = columnShownDecisions[i](dataTable);

                // Check the data to see if the column should be shown
                var countUnique = dataTable.Table.DistinctBy(valueStrings => valueStrings.Fields[i]).Count();
                // With zero rows countUnique is 0, so neither test holds and only the decision can
                // show the column.
                var showThisColumnDueToRepeats = countUnique > 1;
                var showThisColumnDueNoVarianceUnlessNoRowsToShow = countUnique == 1;

                // A column shows when its decision demands it, its values differ between rows, or
                // there is exactly one row.
                masterShownFlags[i] = showEvenIfValuesInColumnRepeat || showThisColumnDueToRepeats || tableHasData == 1;

                // Break out constant fields (unless would generate empty table
                if (showThisColumnDueNoVarianceUnlessNoRowsToShow && tableHasData > 1)
                {
                    // Set the master flag to false, which 1) means that if its the only column to show,
                    // no column (or indeed empty table borders) will be shown, and 2) ensures that for
                    // multiple columns no empty column is created for this constant case.
                    masterShownFlags[i] = showEvenIfValuesInColumnRepeat;
                    
                    // Applies only with two or more rows. For 3 rows all with Config "Debug", the
                    // text "All table rows have Config = Debug" replaces the column unless its
                    // decision forces it. A single row keeps its columns.
                    var name = columnTitles[i];
                    var value = dataTable.Table[0].Fields[i];
                    constantFieldstatements.Add($"All table rows have {name} = {value}");
                }
            }

            // An empty table produces this message in place of any grid.
            if (tableHasData == 0) constantFieldstatements.Add("There are no table rows to show");

            var numColumnsShown = masterShownFlags.Count(f => f);
            // No grid at all when there are no rows or every column was hidden.
            var showingTable = tableHasData > 0 && numColumnsShown > 0;

            if (showingTable)
            {
                // Exactly one visible column selects the single-column style.
                AsciiArtTableFormatter.Generate(numColumnsShown == 1 ? 
                        asciiArtSingleColumnGridStyle : asciiArtMultiColumnGridStyle,
                    tableBuilder =>
                    {
                        // Build heading
                        for (var iCol = 0; iCol < numColumns; iCol++)
                        {
                            // The headings skip hidden columns exactly as the cells below do, so
                            // headings and cells stay aligned.
                            if (masterShownFlags[iCol])
                                tableBuilder.Cell(columnTitles[iCol]);
                        }

                        tableBuilder.EndHeading();

                        // Build Table
                        foreach (var rowValues in dataTable.Table)
                        {
                            for (var iCol = 0; iCol < numColumns; iCol++)
                            {
                                if (masterShownFlags[iCol])
                                    tableBuilder.Cell(rowValues.Fields[iCol]);
                            }

                            tableBuilder.End();
                        }
                    }, outputLine);
            }

            // Output the constant field statements
            foreach (var fieldStatement in constantFieldstatements)
                ConsoleWriter.WriteLine(fieldStatement);

            // Always true; bad input surfaces as an exception instead.
            return true;
        }

        /// <summary>
        /// Information about the Table to be produced (well, after its been filtered) stored by the
        /// TableBuilder passed into Show
        /// </summary>
        public class DataTable
        {
            /// <summary>
            /// The rows in the Table
            /// </summary>
            public List<Row> Table = new List<Row>();
        }

        /// <summary>
        /// Contains an array of data (columnar) which corresponds to a single table row.
        /// </summary>
        public struct Row
        {
            /// <summary>
            /// Container for columns
            /// </summary>
            public readonly string[] Fields;

            /// <summary>
            /// Create a field by adding the provided columns
            /// </summary>
            /// <param name="fields">A column for every columnTitle in the request.</param>
            public Row(string[] fields)
            {
                // The array is stored as given, not copied.
                Fields = fields;
            }
        }
        
        /// <summary>
        /// Enables the calling methods to build up the final data table
        /// </summary>
        public class TableBuilder
        {
            private readonly int numColumns;
            private readonly Func<Row, bool> whereClause;
            private readonly DataTable dataTable;
            
            internal TableBuilder(int numColumns, Func<Row, bool> whereClause, DataTable dataTable)
            {
                this.numColumns = numColumns;
                this.whereClause = whereClause;
                this.dataTable = dataTable;
            }
            
            /// <summary>
            /// Method to add a row to the output table
            /// </summary>
            /// <param name="rowValues">Array of strings matching the columnTitles array passed into show must
            /// contain only non-null strings</param>
            public void Add(string[] rowValues)
            {
                // Check Row is OK
                if (rowValues.Length != numColumns)
                    throw new Exception(
                        $"The dataset generator has supplied a row of incorrect length: {rowValues.Length} " +
                        $"seen {numColumns} expected");
                
                // Nulls are rejected before filtering, so whereClause never sees a null field.
                for (var iCol = 0; iCol < numColumns; iCol++)
                    if (rowValues[iCol] == null) throw new Exception(
                        $"The dataset generator has supplied a null string value");

                // Report
                if (!whereClause(new Row(rowValues))) return;
                
                // Only rows the filter accepts are kept, in the order they were added.
                dataTable.Table.Add(new Row(rowValues));
            }
        }
    }
}
