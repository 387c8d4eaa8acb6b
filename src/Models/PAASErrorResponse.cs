/*
 * Error payload holding a single error message string.
 */
namespace VetWebApi.Models
{
    public class PAASErrorResponse
    {
        public string error { get; set; }
    }
}
