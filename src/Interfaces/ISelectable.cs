namespace EasyFirewall.Interfaces
{
    /// <summary>
    /// An item that can be selected in a list.
    /// </summary>
    public interface ISelectable
    {
        /// <summary>
        /// Whether the item is selected.
        /// </summary>
        bool IsSelected { get; set; }
    }
}
