namespace UI.Cashbox
{
    /// <summary>
    /// Deposit tab; the values index the cashbox's per-tab arrays.
    /// </summary>
    public enum PaymentType
    {
        CreditCard = 0,
        QIWI = 1,
        Mobile = 2
    }
}
