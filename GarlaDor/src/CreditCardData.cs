/*
 * Holds a payment card's number, expiry month and year, owner and CVC, all as strings.
 */
namespace GarlaDor
{
    public partial struct CreditCardData
    {
        public string CardNo;
        public string CardMonth;
        public string CardYear;
        public string CardOwner;
        public string CVC;
    }
}
