/*
 * Register closure shapes. CashReg is one closure with an amount, a date, signature bytes and a
 * receipt count. CashRegWrapper bundles a closure with its item lines, linked invoices and close
 * report. Through subItems, of its own type, it nests further wrappers, so closures can form a
 * tree.
 */
using System.ComponentModel.DataAnnotations;
using System;
using System.Collections.Generic;

namespace VetWebApi.Models.Register
{
    public class CashReg
    {
        public int anQId { get; set; }
        [MaxLength(13)]
        public string acKey { get; set; }
        [MaxLength(30)]
        public string acSubject { get; set; }
        public string acDocType { get; set; }
        public decimal anValue { get; set; }
        public string acNote { get; set; }
        public DateTime adDate { get; set; }
        /// <summary>
        /// Raw bytes, null when no signature is set.
        /// </summary>
        public byte[] acSignature { get; set; }
        public string acDoc1 { get; set; }
        public DateTime adTimeIns { get; set; }
        /// <summary>
        /// Number of receipts in a closure (the closure list only).
        /// </summary>
        public int invoicesQuantity { get; set; }

    }

    public class CashRegWrapper
    {
        /// <summary>
        /// The only constructor takes the closure, so a wrapper cannot be built without an
        /// argument, though null is not rejected; the lists stay null until they are set.
        /// </summary>
        public CashRegWrapper(CashReg cashRegister)
        {
            this.cashRegister = cashRegister;
        }
        public CashReg cashRegister { get; set; }
        public IEnumerable<Models.Register.CashRegItem> cashRegItems { get; set; }
        public IEnumerable<Models.Register.LinkCashRegInvoice> linkCashRegInvoices { get; set; }
        public VetWebApi.Models.Bill.CloseCashRegisterWrapper closeCashRegisterWrapper { get; set; }
        /// <summary>
        /// Each sub item is itself a CashRegWrapper and can carry its own sub items; nothing here
        /// limits the depth.
        /// </summary>
        public IEnumerable<CashRegWrapper> subItems { get; set; }
    }
}
