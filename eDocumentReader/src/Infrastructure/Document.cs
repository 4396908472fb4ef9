/*
 * Holds one scan as strings. The reader's handler writes it, and the controller copies and then
 * nulls it, each holding a lock on this same object.
 */
namespace eDocumentReader.Infrastructure
{
    public class Document
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DocType { get; set; }
        public string DocNumber { get; set; }
        public string OptionalData1 { get; set; }
        public string Sex { get; set; }
        public string Nationality { get; set; }
        public string CNP { get; set; }
        /// <summary>
        /// This is dd/MM/yyyy when the date is whole. Otherwise it is dash-joined with ?? for each
        /// unknown part, or empty.
        /// </summary>
        public string DateOfBirth { get; set; }
        public string ExpirationDate { get; set; }
    }
}
