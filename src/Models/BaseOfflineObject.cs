/*
 * Abstract base that gives every derived model an integer anQId.
 */
namespace VetWebApi.Models
{
    public abstract class BaseOfflineObject
    {
        public int anQId { get; set; }
    }
}
