using System;
using System.Collections.Generic;
using SolbeTec.GUI;

namespace SolbeTec.GoTo
{
    /// <summary>
    /// A source of the Go To window's results (no file declares it; written from its drivers and the window): each
    /// search starts with OnNewSearch, FindResults gives the matches of the query, GetSearchResultGadget the row
    /// shown for one, and UserSelectedResult opens what the user picked.
    /// </summary>
    public interface IGoToDriver : IDisposable
    {
        string DriverName { get; }

        string DriverDescription { get; }

        void OnNewSearch();

        IEnumerable<GoToResult> FindResults(string _query);

        GUIBase GetSearchResultGadget(GoToResult _result);

        void UserSelectedResult(GoToResult _searchResult);
    }

    /// <summary>The row gadget of a result: its name and category cells and their tooltips.</summary>
    public interface IDriverGadget
    {
        GUIBase NameCell { get; }

        string NameTooltip { get; }

        GUIBase CategoryCell { get; }

        string CategoryTooltip { get; }
    }
}
