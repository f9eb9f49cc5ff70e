/*
 * Holds the key of a sales line, which is required and fixed once the object is built, plus a
 * purchase order number and line number that can be set later.
 */
using System;

namespace Selletec.ErpLink.Navision
{    
    public class ProductInfo
    {        
        public PrimaryKeyInfo SalesLineKey { get; private set; }
        public string PurchaseOrderNo { get; set; }
        public string PurchaseLineNo { get; set; }

        public ProductInfo(PrimaryKeyInfo salesLineKey)
        {
            // The key is checked for null here, so SalesLineKey is never null on a built instance.
            if (salesLineKey == null) throw new ArgumentNullException("salesLineKey");

            SalesLineKey = salesLineKey;
        }        
    }
}
