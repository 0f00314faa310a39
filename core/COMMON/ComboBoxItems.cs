namespace DORDARIA.COMMON
{
    /// <summary>
    /// One combo entry: Name is shown (through ToString, so no DisplayMemberPath is needed) and
    /// Value is selected.
    /// </summary>
    public class ComboBoxItems
    {
        public ComboBoxItems(string Name, string Value)
        {
            this.Name = Name;
            this.Value = Value;
        }

        public string Name { get; set; }
        public string Value { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
