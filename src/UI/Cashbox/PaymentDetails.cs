namespace UI.Cashbox
{
    /// <summary>
    /// Sum and phone of the last QIWI payment, read by the QiwiPopup.
    /// </summary>
    public class PaymentDetails
    {
        public int Sum { get; set; }
        public string PhoneNumber { get; set; }
    }
}
