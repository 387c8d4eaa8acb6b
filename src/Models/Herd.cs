// ReSharper disable once CheckNamespace

namespace VetWebApi.Models
{
    /// <summary>
    /// Herd lookup: a code plus its display name.
    /// </summary>
    public class Herd
    {
        public string acHerdCode { get; set; }
        public string acHerdName { get; set; }
    }
}
