namespace ObriNo.Core.UI
{
    /// <summary>
    /// An item offered in a list for the user to pick, with its id and the name shown.
    /// </summary>
    public class SelectionItem<T>
    {
        public int Id { get; set; }

        public T Item { get; set; }

        public string Name { get; set; }
    }
}
