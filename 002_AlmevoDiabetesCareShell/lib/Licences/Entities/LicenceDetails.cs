/*
 * Details of a licence: its holder, an optional expiry date and an expiry text.
 */
using System;

namespace Almevo.DiabetesCare.Licences.Entities
{
    public class LicenceDetails
    {
        public string Company { get; set; }
        public DateTime? Expiry { get; set; }
        public string ExpiryString { get; set; }
    }
}
