using System;

namespace SolbeTec.GoTo
{
    /// <summary>One match of a Go To search: the driver that found it, when it was last used, its score, name and category.</summary>
    public class GoToResult
    {
        public IGoToDriver Driver { get; }
        public DateTime LastUsed { get; }
        public float SimilarityScore { get; }
        public string Name { get; }
        public string Category { get; }

        public GoToResult(IGoToDriver _driver, DateTime _lastUsed, float _similarityScore, string _name, string _category)
        {
            Driver = _driver;
            LastUsed = _lastUsed;
            SimilarityScore = _similarityScore;
            Name = _name;
            Category = _category;
        }
    }
}
