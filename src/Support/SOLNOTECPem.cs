using System;
using System.IO;
using System.Numerics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// Parses a PEM client certificate and RSA private key into an X509Certificate2
    /// that carries the key, for client certificate authentication. The key is
    /// attached through the Crestron SDK's native helper when it is present, with
    /// CopyWithPrivateKey on other runtimes, or by exporting and re-importing a PKCS#12
    /// on .NET Framework.
    /// </summary>
    public static partial class SOLNOTECPem
    {
        /// <summary>Builds a client certificate with an exportable private key from a PEM certificate and private key (PKCS#1 or PKCS#8).</summary>
        public static X509Certificate2 certificate(string certificatePem, string privateKeyPem, Action<string> onConsole = null, Action<string, Exception> onException = null)
        {
            if (onConsole != null) onConsole("certificate(...)");
            try
            {
                byte[] cert = der(certificatePem, "CERTIFICATE");
                RSAParameters key = rsaKey(privateKeyPem);
                // The order of checks matters. The Crestron SDK's native helper wins whenever its
                // type resolves. Otherwise, a core library not named mscorlib takes the
                // CopyWithPrivateKey path, and mscorlib takes the PKCS#12 round trip.
                if (Type.GetType("Crestron.SimplSharp.NativeCode, Crestron.DeviceDrivers.SDK") != null) return combineWindows(cert, key, onConsole);
                if (typeof(object).Assembly.GetName().Name != "mscorlib") return combine(cert, key, onConsole);
                return combineDotNet(cert, key, onConsole);
            }
            catch (Exception ex)
            {
                // Any parse, decode or key failure comes back as null, after onException (when
                // set) has seen it, so callers must check for null.
                if (onException != null) onException("certificate(...)", ex);
                return null;
            }
        }

        private static X509Certificate2 combine(byte[] cert, RSAParameters key, Action<string> onConsole)
        {
            if (onConsole != null) onConsole("combine()");
            var x = new X509Certificate2(cert);
            // CopyWithPrivateKey works on every runtime; the PrivateKey setter and named CSP
            // containers are Windows-only and throw elsewhere.
            var rsa = RSA.Create();
            rsa.ImportParameters(key);
            x = x.CopyWithPrivateKey(rsa);
            if (onConsole != null) onConsole(string.Format("certificate: {0} key {1}", x.Subject, x.HasPrivateKey));
            return x;
        }

        /// <summary>Attaches a key by exporting/re-importing a PKCS#12.</summary>
        private static X509Certificate2 combineDotNet(byte[] cert, RSAParameters key, Action<string> onConsole)
        {
            if (onConsole != null) onConsole("combineDotNet()");
            using (var rsa = RSA.Create())
            using (var x = new X509Certificate2(cert))
            {
                rsa.ImportParameters(key);
                using (var keyed = x.CopyWithPrivateKey(rsa))
                {
                    // The PFX password only carries the key through this export and import.
                    // Exportable lets the key be exported again from the returned certificate. The
                    // result does not depend on rsa or keyed, which are disposed here.
                    var result = new X509Certificate2(keyed.Export(X509ContentType.Pfx, "x"), "x", X509KeyStorageFlags.Exportable);
                    if (onConsole != null) onConsole(string.Format("certificate: {0} key {1}", result.Subject, result.HasPrivateKey));
                    return result;
                }
            }
        }

        /// <summary>Builds the PKCS#12 through the Crestron SDK's native helper, loaded by reflection, and re-imports it as exportable.</summary>
        private static X509Certificate2 combineWindows(byte[] cert, RSAParameters key, Action<string> onConsole)
        {
            if (onConsole != null) onConsole("combineWindows()");
            var nativeCode = System.Reflection.Assembly.Load("Crestron.DeviceDrivers.SDK");
            // GetType with true throws when a type is missing; certificate() catches that and
            // returns null.
            var native = nativeCode.GetType("Crestron.SimplSharp.NativeCode", true);
            var pfxDataType = nativeCode.GetType("Crestron.SimplSharp.PfxData", true);
            var rsa = RSA.Create();
            rsa.ImportParameters(key);
            var data = Activator.CreateInstance(native);
            native.GetProperty("Password").SetValue(data, "x", null);
            native.GetMethod("SetCertificate", new[] { pfxDataType }).Invoke(data, new[] { Activator.CreateInstance(pfxDataType, new object[] { cert }) });
            native.GetMethod("SetPrivateKey", new[] { typeof(AsymmetricAlgorithm) }).Invoke(data, new object[] { rsa });
            // CreateAndSavePfx is expected to return the PFX bytes protected with the password set
            // above, which is why the same password is passed here.
            var result = new X509Certificate2((byte[])native.GetMethod("CreateAndSavePfx", Type.EmptyTypes).Invoke(data, null), "x", X509KeyStorageFlags.Exportable);
            if (onConsole != null) onConsole(string.Format("certificate: {0} key {1}", result.Subject, result.HasPrivateKey));
            return result;
        }

        /// <summary>Base64 body of an RFC 7468 PEM block, DER-decoded.</summary>
        public static byte[] der(string pem, string label)
        {
            string begin = "-----BEGIN " + label + "-----";
            string end = "-----END " + label + "-----";
            // A null pem is searched as empty, so it fails with the FormatException below rather
            // than a NullReferenceException.
            var at = (pem ?? string.Empty).IndexOf(begin, StringComparison.Ordinal);
            // The END marker is only looked for after BEGIN, so a stray END earlier in the text is
            // ignored.
            var stop = at < 0 ? -1 : pem.IndexOf(end, at, StringComparison.Ordinal);
            if (at < 0 || stop < 0) throw new FormatException("PEM: missing " + label);
            return Convert.FromBase64String(pem.Substring(at + begin.Length, stop - at - begin.Length).Replace("\r", string.Empty).Replace("\n", string.Empty).Replace(" ", string.Empty));
        }

        /// <summary>Reads the RSA components out of a private key as RSAParameters - PKCS#1 ("RSA PRIVATE KEY") directly, or PKCS#8 ("PRIVATE KEY") unwrapped first (version, AlgorithmIdentifier, then the PKCS#1 body in an OCTET STRING).</summary>
        public static RSAParameters rsaKey(string pem)
        {
            byte[] body;
            // This marker test picks the format; anything else must be a PKCS#8 "PRIVATE KEY"
            // block or der() throws.
            if ((pem ?? string.Empty).Contains("BEGIN RSA PRIVATE KEY"))
            {
                body = der(pem, "RSA PRIVATE KEY");
            }
            else // PKCS#8: SEQUENCE { INTEGER version, SEQUENCE { OID, params }, OCTET STRING privateKey }
            {
                var outer = new DerReader(der(pem, "PRIVATE KEY"));
                // These steps follow the PKCS#8 order in sequence: outer SEQUENCE, version,
                // AlgorithmIdentifier, then the OCTET STRING holding the PKCS#1 key.
                outer.read(0x30);
                outer.integer();
                outer.seq();
                body = outer.raw(4);
            }
            var reader = new DerReader(body);
            reader.read(0x30);
            // This skips the PKCS#1 version. The reads that follow must keep the RFC 8017 order:
            // modulus, public exponent, private exponent, prime1, prime2, exponent1, exponent2,
            // coefficient.
            reader.integer();
            byte[] modulus = reader.integer(), exponent = reader.integer(), d = reader.integer(), p = reader.integer(), q = reader.integer(), dp = reader.integer(), dq = reader.integer(), iq = reader.integer();
            // Half the modulus length, rounded up. For example, a 256-byte modulus pads D to 256
            // bytes and P, Q, DP, DQ and InverseQ to 128 bytes.
            int half = (modulus.Length + 1) / 2;
            return new RSAParameters { Modulus = modulus, Exponent = exponent, D = fit(d, modulus.Length), P = fit(p, half), Q = fit(q, half), DP = fit(dp, half), DQ = fit(dq, half), InverseQ = fit(iq, half) };
        }

        /// <summary>A non-negative ASN.1 INTEGER is sign-stripped to minimal length; restore the full fixed width .NET expects for each field.</summary>
        private static byte[] fit(byte[] value, int length)
        {
            // A value already at or above length is returned unchanged.
            if (value.Length >= length) return value;
            var padded = new byte[length];
            // Right-aligned copy, so the missing high-order bytes become leading zeros. For
            // example, a 127-byte P placed in 128 bytes gets one zero byte in front.
            Buffer.BlockCopy(value, 0, padded, length - value.Length, value.Length);
            return padded;
        }

        /// <summary>Cursor over a DER byte array.</summary>
        private sealed partial class DerReader
        {
            private readonly byte[] data;
            /// <summary>
            /// Read position in data.
            /// </summary>
            private int at;
            public DerReader(byte[] data) { this.data = data; }
        }
    }
}
