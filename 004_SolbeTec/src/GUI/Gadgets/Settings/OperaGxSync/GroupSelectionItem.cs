/*
 * A name-and-Id selection entry whose DisplayedName appends the Id in parentheses when ShowGuid is
 * set, as in "Main (42)". IsEmpty holds only when both Name and Id are null or empty.
 */
namespace SolbeTec.GUI.Gadgets.Settings.OperaGxSync
{
    public sealed record GroupSelectionItem : ISelectionItem
    {
        public GroupSelectionItem(string Name, string Id)
        {
            this.Name = Name;
            this.Id = Id;
        }

        public string Name { get; init; }
        public string Id { get; init; }

        public string DisplayedName => ShowGuid ? $"{Name} ({Id})" : Name;

        public bool IsEmpty => string.IsNullOrEmpty(Id) && string.IsNullOrEmpty(Name);

        public bool ShowGuid { get; set; }
    }
}
