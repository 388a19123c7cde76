// Stand-in for the Crestron host's native PKCS#12 helper (Crestron.SimplSharp.NativeCode and
// Crestron.SimplSharp.PfxData): joins a DER certificate and its private key into PFX bytes
// protected with Password. The driver reaches it only by reflection.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Crestron.SimplSharp {

    public class PfxData {

        public PfxData(byte[] certificate) {
            Certificate = certificate;
        }

        public byte[] Certificate { get; }
    }

    public class NativeCode {

        private PfxData certificate;
        private AsymmetricAlgorithm key;

        public string Password { get; set; }

        public void SetCertificate(PfxData certificate) {
            this.certificate = certificate;
        }

        public void SetPrivateKey(AsymmetricAlgorithm key) {
            this.key = key;
        }

        public byte[] CreateAndSavePfx() {
            using (var x = X509CertificateLoader.LoadCertificate(certificate.Certificate))
            using (var keyed = x.CopyWithPrivateKey((RSA)key)) {
                return keyed.Export(X509ContentType.Pfx, Password);
            }
        }
    }
}
