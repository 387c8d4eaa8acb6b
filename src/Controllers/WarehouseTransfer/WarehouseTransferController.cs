/*
 * Transfers a list of idents for a device. Post takes the uuid from the route and the
 * WarehouseTransferList from the body and builds a WarehouseTransferRepository. It calls
 * getIsUnicode and then transferIdent on the same instance, and returns transferIdent's outcome
 * and out error as success and error.
 */
using System.Threading.Tasks;
using System.Web.Http;
using VetWebApi.Repository.WarehouseTransfer;
using VetWebApi.Attributes;
using VetWebApi.Models;
using VetWebApi.Models.WarehouseTransfer;
using System;

namespace VetWebApi.Controllers.WarehouseTransfer
{
    public class WarehouseTransferController : BaseController
    {
        [HttpPost]
        [IncludeInApiExplorer]
        [Route("api/warehouse/transfer/{uuid}")]
        public async Task<IHttpActionResult> Post(string uuid, [FromBody]WarehouseTransferList idents)
        {
            var result = new ReturnClass();
            try
            {

                var error = "";
                var rep = new WarehouseTransferRepository(GetSqlConnectionStringFromUser());
                // This is called on the same repository instance before transferIdent, and its
                // return value is not kept.
                rep.getIsUnicode();
                bool transfered = rep.transferIdent(idents, uuid, out error);

                result.success = transfered;
                result.error = error;
            }
            catch (Exception ex)
            {
                result.error = ex.Message;
                result.success = false;
            }
            return Ok(result);
        }
    }
}
