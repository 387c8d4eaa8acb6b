/*
 * Wraps a sequence of payment methods. The nested PaymentMethod type carries a method code, a name
 * and a fiscal group, plus anQId.
 */
using System.Collections.Generic;

namespace VetWebApi.Models
{
    public class InvoiceCodeBooked
    {
        public IEnumerable<PaymentMethod> PaymentMethods { get; set; }

        public class PaymentMethod : BaseOfflineObject
        {
            public string acPayMethod { get; set; }
            public string acName { get; set; }
            public string acFiscalGroup { get; set; }
        }
    }
}
