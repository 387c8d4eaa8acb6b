/*
 * Drives invoices, fiscalisation and the cash register through the vet routes, checking the
 * answers and, where needed, the ERP tables directly. Each test instance registers a device whose
 * uuid goes into the invoice route. The constructor adds the VAT code, the two payment methods and
 * a primary currency only when they are missing, so repeated runs don't duplicate them. Invoice
 * and Line build the JSON body, PostInvoice sends it and returns the key it carried, and Details
 * reads the stored invoice back; the cash-register tests pay printed invoices with signed
 * receipts, summarise the open register and close it with a Z report.
 */
using System;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace VetWebApi.Tests
{
    /// <summary>
    /// Invoices, fiscalisation and the cash register (J28-J35). Each test uses its own document type (IT28, IT29, ...)
    /// and random keys; lines are priced with the VAT code Q9 (25 %) and paid with QG (cash) or QK (card).
    /// </summary>
    public class InvoiceTests
    {
        /// <summary>
        /// Shared by all tests, for invoice keys and receipt subjects.
        /// </summary>
        private static readonly Random Random = new Random();
        /// <summary>
        /// Runs for every test instance, so each test has a freshly registered device.
        /// </summary>
        private readonly string uuid = OwnersTests.RegisterDevice();

        public InvoiceTests()
        {
            // Each insert is guarded by not exists, so this batch can run before every test.
            Db.Execute(Db.Erp, @"insert into tHE_SetTaxType (acVATCode, acName, anVAT) select 'Q9', 'Tests 25 %', 25 where not exists (select 1 from tHE_SetTaxType where acVATCode = 'Q9');
                                 insert into tHE_SetPayMet (acPayMethod, acName) select 'QG', 'Cash (tests)' where not exists (select 1 from tHE_SetPayMet where acPayMethod = 'QG');
                                 insert into tHE_SetPayMet (acPayMethod, acName) select 'QK', 'Card (tests)' where not exists (select 1 from tHE_SetPayMet where acPayMethod = 'QK');
                                 insert into tHE_SetPrimCurrency (adDateValid, acCurrency) select '2000-01-01', 'EUR' where not exists (select 1 from tHE_SetPrimCurrency)");
        }

        internal static JToken Post(string path, object body) => Site.Vet(HttpMethod.Post, path, body);

        internal static JToken Get(string path) => Site.Vet(HttpMethod.Get, path);

        /// <summary>A key as the ERP makes them: year, document type and a 7-digit number.</summary>
        internal static string NewKey(string docType) => DateTime.Now.ToString("yy") + docType + Random.Next(1000000, 5000000);

        /// <summary>Two lines (2 x 10.00 and 1 x 10.50, VAT 25 %) paid 30.50 with payMethod.</summary>
        internal static JObject Invoice(string key, string docType, string payMethod = "QG", DateTime? printed = null, DateTime? date = null) =>
            JObject.FromObject(new
            {
                move = new { acKey = key, acDocType = docType, adDate = date ?? DateTime.Now, acReceiver = "CUST-INV", acPayMethod = payMethod, anForPay = 30.5m, anVAT = 6.1m, anValue = 24.4m, adDateTimePrint = printed, anRoundHead = 2, anRoundItem = 2 },
                moveItems = new[] { Line(1, "IT-A", 2, 10m), Line(2, "IT-B", 1, 10.5m) },
                moveCashItems = new[] { new { acPayMethod = payMethod, anAmount = 30.5m } },
                lnkAnimalBillingMoveItems = new object[0],
            });

        /// <summary>
        /// Prices include the VAT: 2 × 10 + 1 × 10.5 = 30.5 gross, and 30.5 / 1.25 = 24.4 net plus
        /// 6.1 VAT, which are the totals Invoice puts on the move.
        /// </summary>
        private static object Line(int no, string ident, decimal qty, decimal price) =>
            new { moveItem = new { anNo = no, acIdent = ident, acName = "Item " + ident, anQty = qty, acUM = "kos", anPrice = price, anRebate = 0m, acVATCode = "Q9", insuranceItem = "F" } };

        /// <summary>
        /// The key comes from the sent JSON, not from the answer; a failed post fails the test with
        /// the route's error text.
        /// </summary>
        internal string PostInvoice(JObject invoice)
        {
            var posted = Post("api/invoice/" + uuid, invoice);
            Assert.True((bool)posted["success"], (string)posted["error"]);
            return (string)invoice["move"]["acKey"];
        }

        private static JToken Details(string key) => Get("api/invoice/details/" + key)["results"];

        [Fact]
        public void AnInvoiceIsPostedAndReadBackWithItsLinesAndPayment()
        {
            var treatment = NewKey("TR28");
            // The treatment is posted first so the invoice can link to its line.
            Assert.True((bool)Post("api/treatment/insert", TreatmentTests.Treatment(treatment, "IT28-OWNER", "billed", 1))["success"]);
            var invoice = Invoice(NewKey("IT28"), "IT28");
            invoice["lnkAnimalBillingMoveItems"] = JArray.FromObject(new[] { new { acKey = treatment, anNo = 1, anSubNo = 1, acLnkKey = (string)invoice["move"]["acKey"], anLnkNo = 2 } });
            var key = PostInvoice(invoice);
            var details = Details(key);
            Assert.Equal(treatment + " 1 1 2", string.Join(",", details["lnkAnimalBillingMoveItems"].Select(l => l["acKey"] + " " + l["anNo"] + " " + l["anSubNo"] + " " + l["anLnkNo"])));
            Assert.Equal("billed", (string)details["treatmentData"]["treatmentHeadRoom"]["acNote"]);
            // The serial number read back comes from the linked treatment's billing data.
            Assert.Equal("T9-DRUG:LOT-1", string.Join(",", details["treatmentData"]["animals"].Single()["billing"].SelectMany(b => b["serialNoByAnNo"]).Select(n => n["acIdent"] + ":" + n["acSerialNo"])));
            Assert.Equal(30.5m, (decimal)details["move"]["anForPay"]);
            // The clerk is the user the request logged in as.
            Assert.Equal(Db.User, (string)details["move"]["acClerkName"]);
            Assert.Equal(2, (int)details["move"]["anRoundItem"]);
            var lines = details["moveItems"].Select(i => i["moveItem"]).OrderBy(i => (int)i["anNo"]).ToList();
            // Per line, gross is 20 and 10.5. The VAT is gross × 25 / 125, giving 4 and 2.1. The
            // unit price without VAT is 10 / 1.25 = 8 and 10.5 / 1.25 = 8.4.
            Assert.Equal(new[] { 20m, 10.5m }, lines.Select(i => (decimal)i["anForPay"]));
            Assert.Equal(new[] { 4m, 2.1m }, lines.Select(i => (decimal)i["anVatAmount"]));
            Assert.Equal(new[] { 8m, 8.4m }, lines.Select(i => (decimal)i["anPriceExlVAT"]));
            Assert.Equal(25m, (decimal)lines[0]["anVAT"]);
            Assert.Equal("QG:30.5", string.Join(",", details["moveCashItems"].Select(c => c["acPayMethod"] + ":" + (decimal)c["anAmount"])));

            // An invoice that bills no treatment may come without the link list.
            var plain = Invoice(NewKey("IT28"), "IT28");
            // Removes the property itself, not just its items.
            plain.Remove("lnkAnimalBillingMoveItems");
            Assert.Equal(30.5m, (decimal)Details(PostInvoice(plain))["move"]["anForPay"]);
        }

        [Fact]
        public void AnInvoiceWithoutLinesIsRefusedWithTheProceduresError()
        {
            var invoice = Invoice(NewKey("IT28"), "IT28");
            // The invoice keeps its header and payment but has an empty line list.
            invoice["moveItems"] = new JArray();
            var posted = Post("api/invoice/" + uuid, invoice);
            Assert.False((bool)posted["success"]);
            // The error names the document key, and the table check shows that no move row was
            // left behind.
            Assert.Equal("Document " + invoice["move"]["acKey"] + " has no items.", (string)posted["error"]);
            Assert.Empty(Db.Query<int>(Db.Erp, "select anQId from tHE_Move where acKey = @key", new { key = (string)invoice["move"]["acKey"] }));
        }

        [Fact]
        public void FiscalResultsFillOnlyEmptyFieldsSetTheStatusAndKeepAFiscalisedInvoiceUnchanged()
        {
            var key = PostInvoice(Invoice(NewKey("IT29"), "IT29"));
            // The first fiscal record carries number 0 and ZIK-1, but no JIR.
            var fiscal = new { acKey = key, acWorkPlace = "WP29", anFiscalDevice = 1, anFiscalNumber = 0, acZIK = "ZIK-1", acDocType = "IT29", acYearInv = 2024 };
            Assert.True((bool)Post("api/invoice/movefiscal", fiscal)["success"]);
            var put = Site.Vet(HttpMethod.Put, "api/invoice/move/fiscal", new { acKey = key, acWorkPlace = "WP29", anFiscalDevice = 1, anFiscalNumber = 41, acZIK = "ZIK-2", acJIR = "JIR-1", acDocType = "IT29", acYearInv = 2024 });
            Assert.True((bool)put["success"], (string)put["error"]);
            var stored = Details(key)["moveFiscalization"].Single();
            // Fiscal number 0 was replaced by 41 and the missing JIR was filled in, while the ZIK
            // sent first stayed.
            Assert.Equal("41 ZIK-1 JIR-1", stored["anFiscalNumber"] + " " + stored["acZIK"] + " " + stored["acJIR"]);
            // The maximum fiscal number for IT29 is the 41 just stored.
            Assert.Equal(41, (int)Get("api/invoice/maxfiscalnumber/IT29")["results"]);

            Site.Vet(HttpMethod.Put, "api/invoice/move/fiscal/request", new { acKey = key, adDateTime = DateTime.Now, acRequest = "<r/>", acResponse = "<ok/>", acStatus = 1 });
            // A request with status 1 sets the move's acFiscStatus to 4.
            Assert.Equal("4", Db.Query<string>(Db.Erp, "select acFiscStatus from tHE_Move where acKey = @key", new { key }).Single());
            Assert.Equal(new[] { 1 }, Db.Query<int>(Db.Erp, "select acStatus from tHE_MoveFiscalisationRequest where acKey = @key", new { key }));

            // Posting the same key again still answers success but changes nothing.
            var again = Invoice(key, "IT29");
            again["move"]["acReceiver"] = "OTHER";
            PostInvoice(again);
            Assert.Equal("CUST-INV", (string)Details(key)["move"]["acReceiver"]);
        }

        [Fact]
        public void ABusinessPremiseBecomesTheWorkplaceOfItsDocumentTypeAndAnUnknownTypeIsRefused()
        {
            Db.Execute(Db.Erp, "insert into tPA_SetDocType (acDocType, acName) select 'IT30', 'Invoices (tests)' where not exists (select 1 from tPA_SetDocType where acDocType = 'IT30')");
            // The fiscal device is sent as the text 2.
            var premise = new { acWorkPlace = "WP30", adStartDate = new DateTime(2024, 1, 1), acDesc = "Clinic", anFiscalDevice = "2", acDocType = "IT30" };
            var posted = Post("api/invoice/businesspremise", premise);
            Assert.True((bool)posted["success"], (string)posted["error"]);
            var read = Get("api/invoice/businesspremise?acDocType=IT30")["results"].Single();
            Assert.Equal("WP30 Clinic 2", read["acWorkPlace"] + " " + read["acDesc"] + " " + read["anFiscalDevice"]);
            // IX30 is not a document type, so the premise is refused with that code named in the
            // message.
            var refused = Post("api/invoice/businesspremise", new { acWorkPlace = "WP30", acDocType = "IX30" });
            Assert.False((bool)refused["success"]);
            Assert.Equal("Document type IX30 does not exist.", (string)refused["error"]);
        }

        [Fact]
        public void APrintedCopyIsRecordedOnceForTheCurrentUser()
        {
            var key = PostInvoice(Invoice(NewKey("IT31"), "IT31"));
            var copy = new { acKey = key, adTime = new DateTime(2024, 5, 1, 10, 0, 0) };
            Assert.True((bool)Post("api/invoice/copy", copy)["success"]);
            // The second, identical copy still succeeds but leaves a single print row.
            Assert.True((bool)Post("api/invoice/copy", copy)["success"]);
            var print = Details(key)["moveFiscalPrints"].Single();
            // The print row carries the numeric id of the logged-in user.
            Assert.Equal(Db.Query<int>(Db.Erp, "select anUserId from tPA_User where acUserId = @user", new { user = Db.User }).Single(), (int)print["anUserId"]);
        }

        [Fact]
        public void InvoicesOfTheLastMonthAreListedByDocumentTypeAndUnfiscalisedOnesApart()
        {
            var key = PostInvoice(Invoice(NewKey("IT32"), "IT32"));
            // Dated 40 days back, so it falls outside the by-type list but is still unfiscalised.
            var old = PostInvoice(Invoice(NewKey("IT32"), "IT32", date: DateTime.Now.AddDays(-40)));
            var other = PostInvoice(Invoice(NewKey("IU32"), "IU32"));
            Func<JToken, string> keys = body => string.Join(",", body["results"].Select(i => (string)i["move"]["acKey"]).OrderBy(k => k));
            // Only the current IT32 invoice is listed: the old one falls outside the list and IU32
            // is another type.
            Assert.Equal(key, keys(Get("api/invoice/IT32")));
            Assert.Equal(string.Join(",", new[] { key, other }.OrderBy(k => k)), keys(Post("api/invoice/getbydoctypes", new[] { "IT32", "IU32" })));
            Assert.Equal(string.Join(",", new[] { key, old }.OrderBy(k => k)), keys(Get("api/invoice/unfiscalized/IT32")));
            // A fiscal request for key removes it from the unfiscalised list.
            Site.Vet(HttpMethod.Put, "api/invoice/move/fiscal/request", new { acKey = key, adDateTime = DateTime.Now, acStatus = 1 });
            Assert.Equal(old, keys(Get("api/invoice/unfiscalized/IT32")));
        }

        [Fact]
        public void NewPaymentTypesReplaceTheInvoicesPaymentsAndAnUnknownInvoiceIsAnError()
        {
            var key = PostInvoice(Invoice(NewKey("IT33"), "IT33"));
            var payments = new[] { new { acKey = key, acPayMethod = "QK", anAmount = 10m }, new { acKey = key, acPayMethod = "QG", anAmount = 20.5m } };
            // The two new payments replace the invoice's single QG payment of 30.5 and are
            // numbered 1 and 2 in the order sent.
            var posted = Post("api/invoice/paymenttype/1", payments);
            Assert.True((bool)posted["success"], (string)posted["error"]);
            Assert.Equal("1:QK:10,2:QG:20.5", string.Join(",", Details(key)["moveCashItems"].OrderBy(c => (int)c["anNo"]).Select(c => c["anNo"] + ":" + c["acPayMethod"] + ":" + (decimal)c["anAmount"])));
            // A payment for a key with no invoice fails, with that key named in the message.
            var unknown = Post("api/invoice/paymenttype/1", new[] { new { acKey = "NO-SUCH-KEY", acPayMethod = "QG", anAmount = 1m } });
            Assert.False((bool)unknown["success"]);
            Assert.Contains("NO-SUCH-KEY does not exist", (string)unknown["error"]);
        }

        /// <summary>
        /// Queried again on each use; it is the numeric id of the logged-in user.
        /// </summary>
        private static int VetId => Db.Query<int>(Db.Erp, "select anUserId from tPA_User where acUserId = @user", new { user = Db.User }).Single();

        /// <summary>The cash-register document type the lists use: that of the vet's (first) device's invoice document type.</summary>
        private static string CashDocType()
        {
            // The first device row the vet inserted; each test instance registers one, so at least
            // one exists.
            var mobile = Db.Query<string>(Db.Erp, "select top 1 acDocTypeMobileInv from tVT_LinkMobileDevices where anUserIns = @vet", new { vet = VetId }).First();
            // Adds the type only when it is missing; an existing row keeps its own cash-register
            // type, which the next query answers.
            Db.Execute(Db.Erp, "insert into tPA_SetDocType (acDocType, acName, acDocTypeCashReg) select @mobile, 'Mobile invoices (tests)', 'ITCR' where not exists (select 1 from tPA_SetDocType where acDocType = @mobile)", new { mobile });
            return Db.Query<string>(Db.Erp, "select acDocTypeCashReg from tPA_SetDocType where acDocType = @mobile", new { mobile }).First();
        }

        /// <summary>A signed cash-register receipt of the subject paying the invoices (30.50 each) in cash.</summary>
        private static string PostReceipt(string subject, params string[] invoices)
        {
            var key = NewKey("ITCR");
            // One receipt item per invoice, numbered from 1 and each paying 30.5 in cash; the
            // receipt's value is 30.5 times the number of items.
            var posted = Post("api/cashregister", new
            {
                cashRegister = new { acKey = key, acSubject = subject, acDocType = CashDocType(), anValue = 30.5m * invoices.Length, adDate = DateTime.Now, acNote = "tests", acSignature = new byte[] { 1, 2, 3 } },
                cashRegItems = invoices.Select((invoice, i) => new { acKey = key, acLnkKey = invoice, anNo = i + 1, acName = "Cash", acPayMethod = "QG", anAmount = 30.5 }),
            });
            Assert.True((bool)posted["success"], (string)posted["error"]);
            return key;
        }

        /// <summary>
        /// Name and amount pairs, sorted so that the order of the answer doesn't matter.
        /// </summary>
        private static string Report(JToken items) => string.Join(",", items.Select(i => i["name"] + ":" + (decimal)i["anAmount"]).OrderBy(i => i));

        [Fact]
        public void ASignedReceiptIsListedBySubjectDocumentTypeAndClerkWithItsInvoicesAndTotals()
        {
            var invoice = PostInvoice(Invoice(NewKey("IT34"), "IT34", printed: DateTime.Now));
            // The random subject makes this receipt the only one found for it.
            var subject = "C34-" + Random.Next(100000);
            var receipt = PostReceipt(subject, invoice);
            var bySubject = Get("api/cashregister?acSubject=" + subject)["results"].Single();
            // The signature bytes 1, 2, 3 come back as their Base64 text AQID.
            Assert.Equal(receipt + " AQID", bySubject["cashRegister"]["acKey"] + " " + bySubject["cashRegister"]["acSignature"]);
            Assert.Equal("QG:30.5", string.Join(",", bySubject["cashRegItems"].Select(i => i["acPayMethod"] + ":" + (decimal)i["anAmount"])));
            Assert.Contains(Get("api/cashregister/vet?acDocType=" + CashDocType())["results"], r => (string)r["cashRegister"]["acKey"] == receipt);
            var byClerk = Get("api/cashregister/" + VetId)["results"].Single(r => (string)r["cashRegister"]["acKey"] == receipt);
            Assert.Equal(invoice, (string)byClerk["linkCashRegInvoices"].Single()["acKey"]);
            // The report names the payment method by its tHE_SetPayMet name.
            Assert.Equal("Cash (tests):30.5", Report(byClerk["closeCashRegisterWrapper"]["reportByPaymentType"]));
        }

        [Fact]
        public void TheOpenCashRegisterSumsTheClerksPrintedReceiptsUntilAZReportClosesThem()
        {
            var first = NewKey("IT35");
            // Keys are yy, four type characters and seven digits, so Substring(6) is the number
            // and the second key is the next number. For example, yyIT351234567 is followed by
            // yyIT351234568, and the random range keeps the number at seven digits.
            var second = first.Substring(0, 6) + (long.Parse(first.Substring(6)) + 1);
            // Both invoices are printed now; the first is paid in cash and the second by card.
            PostInvoice(Invoice(first, "IT35", "QG", DateTime.Now));
            PostInvoice(Invoice(second, "IT35", "QK", DateTime.Now));
            // Summarises the open IT35 register with the second key's number as anKeyNum, in the
            // view type asked for.
            Func<string, JToken> open = type => Post("api/invoice/cashreg/open/", new { acDocType = "IT35", anKeyNum = second.Substring(6), acUserId = Db.User, type });
            // The overview lists both printed invoices.
            Assert.Equal(first + "," + second, string.Join(",", open("OVERVIEW")["results"]["posMoveReceipt"].Select(r => (string)r["acKey"]).OrderBy(k => k)));
            Assert.Equal("Card (tests):30.5,Cash (tests):30.5", Report(open("PAYMENT_METHOD")["results"]["reportByPaymentType"]));
            // The VAT of both invoices, 6.1 + 6.1 = 12.2, under the Q9 tax label.
            Assert.Equal("Q9 - 25%:12.2", Report(open("TAX")["results"]["reportByTax"]));
            Assert.Equal(2, open("PAYMENT_METHOD_AND_TAX")["results"]["reportByPaymentTypeAndInvoice"].Count());
            // DAILY comes back as an error message rather than a report.
            Assert.Equal("Case: DAILY is not supported for cash register invoices.", (string)open("DAILY")["error"]);
            // While the register is open, an invoice is found by its own key.
            Assert.Equal(first, (string)Get("api/invoice/cashreg/open/" + first)["results"]["acKey"]);

            // One receipt per invoice, each with its own random subject.
            var receipts = new[] { PostReceipt("C35-" + Random.Next(100000), first), PostReceipt("C35-" + Random.Next(100000), second) };
            // Closes IT35 at the second invoice's key, with the vet's numeric id as subject.
            var close = new { acDocType = "IT35", adDate = DateTime.Now, acKey = second, acSubject = VetId.ToString() };
            var closed = Post("api/cashregister/close", close);
            Assert.True((bool)closed["success"], (string)closed["error"]);
            // After the close the first invoice is no longer open, so results is null.
            Assert.Null(Get("api/invoice/cashreg/open/" + first)["results"]);
            // The Z report closed both receipts: one closure with their summed value, their count and both receipts' items.
            var closure = Get("api/cashregister/closure/" + VetId)["results"].Single(c => ((string)c["cashRegister"]["acKey"]).Contains(receipts[0]));
            // 61 = 30.5 × 2 receipts, over 2 invoices.
            Assert.Equal("61:2", (double)closure["cashRegister"]["anValue"] + ":" + closure["cashRegister"]["invoicesQuantity"]);
            Assert.Equal(receipts.OrderBy(k => k), closure["cashRegItems"].Select(i => (string)i["acKey"]).OrderBy(k => k));
            Assert.Equal(receipts.OrderBy(k => k), closure["subItems"].Select(r => (string)r["cashRegister"]["acKey"]).OrderBy(k => k));
            // The second receipt reports its invoice's card payment, not the QG written on the
            // receipt's item.
            Assert.Equal("Card (tests):30.5", Report(Get("api/cashregister/report/" + receipts[1])["results"]["reportByPaymentType"]));
            // The closure's acDoc1 gives the tax report, again the VAT of both invoices.
            Assert.Equal("Q9 - 25%:12.2", Report(Get("api/cashregister/report/bysubjects/" + closure["cashRegister"]["acDoc1"])["results"]["reportByTax"]));
            // Closing the same register again is refused.
            Assert.False((bool)Post("api/cashregister/close", close)["success"]);
        }
    }
}
