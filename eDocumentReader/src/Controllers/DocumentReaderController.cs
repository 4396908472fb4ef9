using eDocumentReader.Infrastructure;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace eDocumentReader.Controllers
{
    [ApiController]
    [Route("[controller]")]
    public class DocumentReaderController : ControllerBase
    {

        private readonly ILogger<DocumentReaderController> _logger;
        private readonly Document _Document;

        public DocumentReaderController(ILogger<DocumentReaderController> logger, Document document)
        {
            _logger = logger;
            _Document = document;
        }

        /// <summary>
        /// Returns a copy of the last scan, then nulls every shared field, so a second call before
        /// the next scan gets all nulls. The copy and the clear hold the document's lock, which the
        /// reader's handler holds while it writes a scan, so the two never mix.
        /// </summary>
        [HttpGet]
        public Document Get()
        {
            Document document;
            lock (_Document)
            {
                document = new Document
                {
                    FirstName = _Document.FirstName,
                    LastName = _Document.LastName,
                    DocType = _Document.DocType,
                    DocNumber = _Document.DocNumber,
                    OptionalData1 = _Document.OptionalData1,
                    Sex = _Document.Sex,
                    Nationality = _Document.Nationality,
                    CNP = _Document.CNP,
                    DateOfBirth = _Document.DateOfBirth,
                    ExpirationDate = _Document.ExpirationDate
                };

                _Document.FirstName = null;
                _Document.LastName = null;
                _Document.DocType = null;
                _Document.DocNumber = null;
                _Document.OptionalData1 = null;
                _Document.Sex = null;
                _Document.Nationality = null;
                _Document.CNP = null;
                _Document.DateOfBirth = null;
                _Document.ExpirationDate = null;
            }

            return document;
        }

    }
}
