namespace ShopingCart
{
    /// <summary>
    /// Receives an error message to report.
    /// </summary>
    public delegate void SetError(string error);
}
