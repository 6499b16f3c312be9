namespace ShopingCart.ControlTemplates
{
    /// <summary>
    /// Chooses how a product control renders its item in each page context.
    /// </summary>
    public enum ProductView
    {
        None,
        Products,
        Cart,
        Details,
        History,
        Review,
        NewProduct,
    }
}
