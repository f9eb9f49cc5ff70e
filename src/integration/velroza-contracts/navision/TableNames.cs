/*
 * Serializable holder for four table names. Each name is kept in a field that starts with a
 * default value and changes only through its setter.
 */
namespace Selletec.ErpLink.Navision
{
    [System.Serializable()]
    public class TableNames
    {
        /// <summary>
        /// This default is used until the setter runs. The setter accepts any string, including
        /// null, without checking it.
        /// </summary>
        private string _salesHeader = "Sales_Header";
        public string SalesHeader
        {
            get
            {
                return _salesHeader;
            }

            set
            {
                _salesHeader = value;
            }

        }

        private string _salesLine = "Sales_Line";
        public string SalesLine
        {
            get
            {
                return _salesLine;
            }

            set
            {
                _salesLine = value;
            }
        }

        private string _purchaseHeader = "Purchase_Header";
        public string PurchaseHeader
        {
            get
            {
                return _purchaseHeader;
            }

            set
            {
                _purchaseHeader = value;
            }
        }

        private string _purchaseLine = "Purchase_Line";
        public string PurchaseLine
        {
            get
            {
                return _purchaseLine;
            }

            set
            {
                _purchaseLine = value;
            }
        }
    }
}
