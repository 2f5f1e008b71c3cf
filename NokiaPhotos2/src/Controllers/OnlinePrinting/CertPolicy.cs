/*
 * Accepts a server certificate only when the reported certificate problem code is zero.
 */
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace Nokia.NokiaPhotos.Controllers.OnlinePrinting
{
	class CertPolicy : ICertificatePolicy
    {
        public bool CheckValidationResult(ServicePoint srvPoint, X509Certificate certificate, WebRequest request, int certificateProblem)
        {
            return certificateProblem == 0;
        }
    }
}
