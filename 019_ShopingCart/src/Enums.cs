namespace ShopingCart.Controls.ListHelpers
{
/// <summary>
/// Explicit values let a view be named by number; Migrate has no branch in the page control.
/// </summary>
public enum WebPartView
{
    None = 0x000,
    Products = 0x001,
    Cart = 0x002,
    History = 0x003,
    Product = 0x004,
    PayPalReview = 0x005,
    PayPalError = 0x006,
    Order = 0x007,
    Migrate = 0x008,
    NewProduct = 0x009
}
}

namespace ShopingCart
{
    public enum PermissionLevel
    {
        None,
        Admin
    }

    /// <summary>
    /// The Date values sort by date, the others in ascending or descending order.
    /// </summary>
    public enum OrderBy
    {
        None = 0,
        Asc = 1,
        Desc = 2,
        AscDate = 3,
        DescDate = 4
    }
}
