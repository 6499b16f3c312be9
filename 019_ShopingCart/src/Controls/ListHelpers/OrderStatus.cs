namespace ShopingCart.Controls.ListHelpers
{
    /// <summary>
    /// The stages an order moves through, from Initialize to Completed.
    /// </summary>
    public enum OrderStatus
    {
        None,
        Initialize,
        Saved,
        InProcess,
        Completed
    }
}
