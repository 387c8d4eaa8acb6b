/*
 * Exposes HTTP endpoints for invoices, fiscalization moves, business premises, cash-register
 * receipts and payment types. Each action creates its own InvoiceRepository from the calling
 * user's SQL connection string and makes one repository call. Results go back in a ReturnClass in
 * one of two ways: success and error come from a bool result and an out message, or query results
 * are packed through CreateResult or CreateResults from the base controller. Every action catches
 * exceptions, turns them into error text with success false, and still returns Ok, so failures
 * reach clients as HTTP 200.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Description;
using RtfPipe;
using VetWebApi.Attributes;
using VetWebApi.Models;
using VetWebApi.Models.Bill;
using VetWebApi.Repository.Invoice;

namespace VetWebApi.Controllers.Invoice
{
    /// <summary>
    /// The controller keeps no fields of its own, so repository objects and connection strings
    /// never outlive a single request.
    /// </summary>
    public class InvoiceController : BaseController
    {

        [HttpPost]
        [ResponseType(typeof(InvoiceWrapper))]
        [IncludeInApiExplorer]
        [Route("api/invoice/{uuid}")]
        public async Task<IHttpActionResult> Post(string uuid, [FromBody]InvoiceWrapper invoice)
        {
            // The same ReturnClass envelope is returned on every path, whether the repository
            // succeeds, reports an error or throws.
            var returnClass = new ReturnClass();
            try
            {
                // Starts empty and is filled through the out parameter of Insert; on an exception
                // it is ignored and the exception message is used instead.
                var err = "";

                var invoiceRepository = new InvoiceRepository(this.GetSqlConnectionStringFromUser());
                // The repository supplies this flag, which Insert then takes back as an argument;
                // the payment-type action reads and passes it the same way.
                bool unicode = invoiceRepository.getIsUnicode();
                // The uuid comes from the route and the invoice from the body; Insert's bool
                // decides success and its out text becomes the error.
                bool result = invoiceRepository.Insert(invoice, uuid, out err, unicode);
                returnClass.success = result;
                returnClass.error = err;
            }
            catch (Exception e)
            {
                // The catch keeps the request from failing at the HTTP level; only the exception
                // message is returned, not the exception itself.
                returnClass.error = e.Message;
                returnClass.success = false;
            }


            return Ok(returnClass);
        }


        [HttpPost]
        [ResponseType(typeof(MoveFiscalPrint))]
        [IncludeInApiExplorer]
        [Route("api/invoice/copy")]
        public async Task<IHttpActionResult> Post([FromBody]MoveFiscalPrint moveFiscalPrint)
        {
            var returnClass = new ReturnClass();
            try
            {


                var invoiceRepository = new InvoiceRepository(this.GetSqlConnectionStringFromUser());
                // InsertInvoiceCopy returns nothing, so this action has no repository result to
                // copy into the envelope; only an exception changes it.
                invoiceRepository.InsertInvoiceCopy(moveFiscalPrint);

            }
            catch (Exception e)
            {
                returnClass.error = e.Message;
                returnClass.success = false;
            }


            return Ok(returnClass);
        }

        [HttpPost]
        [ResponseType(typeof(PantheonBusinessPremise))]
        [IncludeInApiExplorer]
        [Route("api/invoice/businesspremise")]
        public async Task<IHttpActionResult> Post([FromBody] PantheonBusinessPremise businessPremise)
        {
            var returnClass = new ReturnClass();
            var err = "";
            try
            {
                var invoiceRepository = new InvoiceRepository(this.GetSqlConnectionStringFromUser());
                // Uses the same bool-plus-out-message pattern as the invoice insert: the
                // repository decides success and supplies any error text.
                returnClass.success = invoiceRepository.InsertBusinesPremise(businessPremise, out err);
                returnClass.error = err;


            }
            catch (Exception e)
            {
                returnClass.error = e.Message;
                returnClass.success = false;
            }

            return Ok(returnClass);
        }


        [HttpPost]
        [ResponseType(typeof(MoveFiscal))]
        [IncludeInApiExplorer]
        [Route("api/invoice/movefiscal")]
        public async Task<IHttpActionResult> Post([FromBody] MoveFiscal invoice)
        {
            var returnClass = new ReturnClass();
            var err = "";
            try
            {
                var invoiceRepository = new InvoiceRepository(this.GetSqlConnectionStringFromUser());
                // Inserts a fiscalization record for a move; the repository's bool and message are
                // copied into the envelope unchanged.
                returnClass.success = invoiceRepository.InsertMoveFiscalization(invoice, out err);
                returnClass.error = err;

            }
            catch (Exception e)
            {
                returnClass.error = e.Message;
                returnClass.success = false;
            }

            return Ok(returnClass);
        }

        [HttpGet]
        [ResponseType(typeof(PantheonBusinessPremise))]
        [IncludeInApiExplorer]
        [Route("api/invoice/businesspremise")]
        public async Task<IHttpActionResult> Get(string acDocType)
        {
            var returnClass = new ReturnClass();
            var err = "";
            try
            {
                var invoiceRepository = new InvoiceRepository(this.GetSqlConnectionStringFromUser());
                // The doc type is bound as the @acDocType parameter through the anonymous object,
                // not concatenated into the SQL. The join keeps only fiscal work places whose
                // acWorkPlace matches the document-type setting row for that doc type.
                var result = invoiceRepository.GenericSelect<PantheonBusinessPremise>("SELECT a.* FROM vHE_FiscalWorkPlace a\r\n                                                                                join dbo.tPA_SetDocType b on a.acWorkPlace = b.acWorkPlace\r\n                                                                                where b.acDocType = @acDocType",
                                                                                                                 new {acDocType = acDocType });
                // Success is set before CreateResult runs, so an empty match still reports success
                // with an empty err.
                returnClass.success = true;
                returnClass.error = err;
                CreateResult(result, result.GetType(), ref returnClass);



            }
            catch (Exception e)
            {
                returnClass.error = e.Message;
                returnClass.success = false;
            }

            return Ok(returnClass);
        }

        /// <summary>
        /// This action has no HTTP verb attribute, so Web API infers PUT from the "Put" prefix of
        /// the method name.
        /// </summary>
        [ResponseType(typeof(MoveFiscal))]
        [IncludeInApiExplorer]
        [Route("api/invoice/move/fiscal")]
        public async Task<IHttpActionResult> Put([FromBody] MoveFiscal invoice)
        {
            var returnClass = new ReturnClass();
            var err = "";
            try
            {
                var invoiceRepository = new InvoiceRepository(this.GetSqlConnectionStringFromUser());
                // Updates an existing fiscalization record through the same bool-and-message
                // contract as InsertMoveFiscalization.
                returnClass.success = invoiceRepository.UpdateMoveFiscalization(invoice, out err);
                returnClass.error = err;

            }
            catch (Exception e)
            {
                returnClass.error = e.Message;
                returnClass.success = false;
            }

            return Ok(returnClass);
        }


        /// <summary>
        /// PUT is again inferred from the method-name prefix. The route differs from the fiscal
        /// update only by the trailing /request segment.
        /// </summary>
        [ResponseType(typeof(MoveFiscalisationRequest))]
        [IncludeInApiExplorer]
        [Route("api/invoice/move/fiscal/request")]
        public async Task<IHttpActionResult> PutMoveFiscalRequest([FromBody] MoveFiscalisationRequest request)
        {
            var returnClass = new ReturnClass();
            try
            {
                var invoiceRepository = new InvoiceRepository(this.GetSqlConnectionStringFromUser());
                // Like the copy action, this call returns nothing, so only an exception changes
                // the envelope.
                invoiceRepository.insertMoveFiscalRequest(request);

            }
            catch (Exception e)
            {
                returnClass.error = e.Message;
                returnClass.success = false;
            }

            return Ok(returnClass);
        }


        [HttpGet]
        [ResponseType(typeof(List<InvoiceWrapper>))]
        [IncludeInApiExplorer]
        [Route("api/invoice/{acDocType}")]
        [Stopwatch]
        public async Task<IHttpActionResult> GetAllInvoices(string acDocType)
        {
            var returnClass = new ReturnClass();
            try
            {
                var invoiceRepository = new InvoiceRepository(this.GetSqlConnectionStringFromUser());
                // The single route value is wrapped in a one-item list, so that GetByDocTypes and
                // this action share getInvoices. For example, GET api/invoice/XYZ calls
                // getInvoices with ["XYZ"].
                var invoiceTypes = new List<string>();
                invoiceTypes.Add(acDocType);
                var invoices = invoiceRepository.getInvoices(invoiceTypes);

                // CreateResults is the list variant of CreateResult; the runtime type of the
                // collection is passed so the base controller can describe the payload.
                CreateResults(invoices, invoices.GetType(), ref returnClass);
            }
            catch (Exception e)
            {
                returnClass.error = e.Message;
                returnClass.success = false;
            }

            return Ok(returnClass);
        }

        /// <summary>
        /// POST is used so that a list of doc types can travel in the body; the action itself only
        /// reads data.
        /// </summary>
        [HttpPost]
        [ResponseType(typeof(List<InvoiceWrapper>))]
        [IncludeInApiExplorer]
        [Route("api/invoice/getbydoctypes")]
        [Stopwatch]
        public async Task<IHttpActionResult> GetByDocTypes([FromBody] IEnumerable<string> docTypes)
        {
            var returnClass = new ReturnClass();
            try
            {
                var invoiceRepository = new InvoiceRepository(this.GetSqlConnectionStringFromUser());
                // The body collection is passed straight to the repository. A missing body binds
                // as null, and the repository decides how that is handled.
                var invoices = invoiceRepository.getInvoices(docTypes);

                CreateResults(invoices, invoices.GetType(), ref returnClass);
            }
            catch (Exception e)
            {
                returnClass.error = e.Message;
                returnClass.success = false;
            }

            return Ok(returnClass);
        }

        [HttpGet]
        [ResponseType(typeof(List<InvoiceWrapper>))]
        [IncludeInApiExplorer]
        [Route("api/invoice/unfiscalized/{acDocType}")]
        [Stopwatch]
        public async Task<IHttpActionResult> GetAllUnfiscalizedInvoices(string acDocType)
        {
            var returnClass = new ReturnClass();
            try
            {
                var invoiceRepository = new InvoiceRepository(this.GetSqlConnectionStringFromUser());
                // Takes a single doc type from the route, unlike the list-based getInvoices.
                var invoices = invoiceRepository.getUnfiscalizedInvoices(acDocType);

                CreateResults(invoices, invoices.GetType(), ref returnClass);
            }
            catch (Exception e)
            {
                returnClass.error = e.Message;
                returnClass.success = false;
            }

            return Ok(returnClass);
        }


        [HttpGet]
        [ResponseType(typeof(InvoiceWrapper))]
        [IncludeInApiExplorer]
        [Route("api/invoice/details/{acKey}")]
        [Stopwatch]
        public async Task<IHttpActionResult> GetInvoiceDetailsByAcKey(string acKey)
        {
            var returnClass = new ReturnClass();
            try
            {
                var invoiceRepository = new InvoiceRepository(this.GetSqlConnectionStringFromUser());
                // acKey from the route identifies one invoice. If the repository returns null,
                // result.GetType() throws, and the catch reports that message with success false.
                var result = invoiceRepository.getInvoiceByAcKey(acKey);
                CreateResult(result, result.GetType(), ref returnClass);
            }
            catch (Exception e)
            {
                returnClass.error = e.Message;
                returnClass.success = false;
            }

            return Ok(returnClass);
        }

        [HttpPost]
        [ResponseType(typeof(PosMoveReceipt))]
        [IncludeInApiExplorer]
        [Route("api/invoice/cashreg/open/")]
        [Stopwatch]
        public async Task<IHttpActionResult> Post([FromBody] PosMoveReceipt receipt)
        {
            ReturnClass returnClass = new ReturnClass();
            try
            {
                var invoiceRepository = new InvoiceRepository(this.GetSqlConnectionStringFromUser());
                // The receipt's fields are passed positionally, so the argument order must match
                // getInvoicesForCashRegOpen's parameter order.
                var result = invoiceRepository.getInvoicesForCashRegOpen(receipt.acDocType, receipt.anKeyNum, receipt.adDate, receipt.acUserId, receipt.type);
                CreateResult(result, result.GetType(), ref returnClass);
            }
            catch (Exception e)
            {
                returnClass.error = e.Message;
                returnClass.success = false;
            }

            return Ok(returnClass);
        }

        [HttpGet]
        [ResponseType(typeof(bool))]
        [IncludeInApiExplorer]
        [Route("api/invoice/cashreg/open/{acKey}")]
        [Stopwatch]
        public async Task<IHttpActionResult> getInvoiceForCashRegIfExists(string acKey)
        {
            ReturnClass returnClass = new ReturnClass();
            try
            {
                var invoiceRepository = new InvoiceRepository(this.GetSqlConnectionStringFromUser());
                // A bool result always has a runtime type, so GetType here cannot fail on null.
                var result = invoiceRepository.checkIfInvoiceInCashReg(acKey);
                CreateResult(result, result.GetType(), ref returnClass);
            }
            catch (Exception e)
            {
                returnClass.error = e.Message;
                returnClass.success = false;
            }

            return Ok(returnClass);
        }

        [HttpPost]
        [ResponseType(typeof(IEnumerable<MoveCash>))]
        [IncludeInApiExplorer]
        [Route("api/invoice/paymenttype/{anClerk}")]
        public async Task<IHttpActionResult> Post(string anClerk, [FromBody] IEnumerable<MoveCash> paymentTypes)
        {

            var returnClass = new ReturnClass();
            try
            {
                // Filled by UpdatePaymentType through the out parameter, as in the invoice insert.
                var err = "";

                var invoiceRepository = new InvoiceRepository(this.GetSqlConnectionStringFromUser());
                bool unicode = invoiceRepository.getIsUnicode();
                // anClerk is a route string parsed here. A non-numeric value such as "abc" makes
                // Int32.Parse throw FormatException before any update runs, and the catch returns
                // that message with success false.
                bool result = invoiceRepository.UpdatePaymentType(paymentTypes, out err, Int32.Parse(anClerk),unicode);
                returnClass.success = result;
                returnClass.error = err;
            }
            catch (Exception e)
            {
                returnClass.error = e.Message;
                returnClass.success = false;
            }


            return Ok(returnClass);
        }


        [HttpGet]
        [ResponseType(typeof(int?))]
        [IncludeInApiExplorer]
        [Route("api/invoice/maxfiscalnumber/{acDocType}")]
        public async Task<IHttpActionResult> GetMaxFiscalNumberFromLastYear(string acDocType)
        {
            var returnClass = new ReturnClass();
            try
            {
                var invoiceRepository = new InvoiceRepository(this.GetSqlConnectionStringFromUser());
                // The repository returns the largest fiscal number for the doc type; the nullable
                // response type allows for there being none.
                var result = invoiceRepository.GetMaxFiscalNumberFromLastYear(acDocType);



                // typeof(int?) is passed instead of result.GetType(). If the result is a nullable
                // int, a null value has no runtime type to ask for, and a boxed value reports int
                // rather than int?.
                CreateResult(result, typeof(int?), ref returnClass);

            }
            catch (Exception e)
            {
                returnClass.error = e.Message;
                returnClass.success = false;
            }

            return Ok(returnClass);
        }




    }
}
