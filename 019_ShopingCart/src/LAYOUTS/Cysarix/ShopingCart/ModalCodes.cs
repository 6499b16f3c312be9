namespace ShopingCart.LAYOUTS.Cysarix.ShopingCart
{
    /// <summary>
    /// Returns a model as an untyped object.
    /// </summary>
    public delegate object StrBaseModelCode();
}
