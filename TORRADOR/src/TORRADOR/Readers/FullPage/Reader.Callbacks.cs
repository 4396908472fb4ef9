using System;
using static TORRADOR.Readers.Modules.RF;

namespace TORRADOR.Readers.FullPage
{
    public partial class Reader
    {
        #region Internal callbacks

        /// <summary>
        /// Native code asks for a certificate of aCertType; the caller's callback writes up to
        /// aCertificateLength bytes into aCertificateBuffer and sets the length it wrote.
        /// </summary>
        static bool MarshalledCertificateCallback(CertType aCertType, IntPtr aCertificateBuffer, ref int aCertificateLength)
        {
            // Without a callback, false is returned, so no certificate is supplied.
            bool ok = false;

            if (realCertificateCallback != null)
            {
                ok = realCertificateCallback(aCertType, aCertificateBuffer, ref aCertificateLength);
            }

            return ok;
        }

        /// <summary>
        /// Native code asks for aDataLength bytes at aDataToSign to be signed; the caller's callback
        /// writes the signature into aSignatureBuffer and sets aSignatureLength.
        /// </summary>
        static bool MarshalledSignRequestCallback(IntPtr aDataToSign, int aDataLength, IntPtr aSignatureBuffer, ref int aSignatureLength)
        {
            // Without a callback, false is returned, so nothing is signed.
            bool ok = false;

            if (realSignRequestCallback != null)
            {
                ok = realSignRequestCallback(aDataToSign, aDataLength, aSignatureBuffer, ref aSignatureLength);
            }

            return ok;
        }

        #endregion
    }
}
