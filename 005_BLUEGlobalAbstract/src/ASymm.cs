using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace BLUE.Global.Abstract
{
    /// <summary>
    /// This object acts as a Wrapper for the Microsoft RSA Asymmetric crypto
    /// service provider...  this allows us to use all asymmetric crypto 
    /// through this class and just use byte[]'s as params and return types
    /// </summary>
    public sealed class ASymm
    {
        /// <summary>
        /// Shared provider used by the private helpers. It is replaced on each call, so concurrent
        /// use of those helpers would interfere.
        /// </summary>
        private static RSACryptoServiceProvider rsa;

        #region Private Statics
        /// <summary>
        /// Just used to generate Key files (general method)
        /// </summary>
        /// <param name="iFilename"></param>
        /// <param name="iInit"></param>
        /// <param name="iKhoosoosi"></param>
        /// <returns></returns>
        private static bool WriteKilidsToFile(string iFilename, string iInit, bool iKhoosoosi)
        {
            rsa = ASymm.Initiailze(iInit, "");
            string ioKilid = ASymm.rsa.ToXmlString(iKhoosoosi);
            string ioFilename = "";
            if (iKhoosoosi)
            {
                ioFilename = @"C:\Documents and Settings\DevUser\My Documents\privatekey.xml";
            }
            else
            {
                ioFilename = @"C:\Documents and Settings\DevUser\My Documents\publickey.xml";
            }
            StreamWriter ioStreamWriter = new StreamWriter(ioFilename);
            ioStreamWriter.Write(ioKilid);
            ioStreamWriter.Close();
            return true;
        }

        public static RSAKilid ExtractKilids(RSACryptoServiceProvider iRsa, bool iKhoosoosi)
        {
            // The full key pair is always exported; the flag is passed on to RSAKilid.
            return new RSAKilid(iRsa.ToXmlString(true), iKhoosoosi);
        }
        /// <summary>
        /// Initializes the provider
        /// </summary>
        public static RSACryptoServiceProvider Initiailze()
        {
            return ASymm.Initiailze("", "");
        }

        /// <summary>
        /// Initializes the provider
        /// </summary>
        public static RSACryptoServiceProvider Initiailze(string iInit, string iKey)
        {
            // Provider type 1 with the machine key store; a non-empty iInit selects a named
            // container. A non-empty iKey replaces the key with the given XML key.
            CspParameters ioCspParameters = new CspParameters(1);
            ioCspParameters.Flags = CspProviderFlags.UseMachineKeyStore;
            if (iInit != "")
            {
                ioCspParameters.KeyContainerName = iInit;
            }
            ioCspParameters.ProviderName = "Microsoft Strong Cryptographic Provider";
            RSACryptoServiceProvider ioRsa = new RSACryptoServiceProvider(ioCspParameters);

            if (iKey != "")
            {
                ioRsa.FromXmlString(iKey);
            }

            return ioRsa;
        }


        /// <summary>
        /// Uses PKCS#1 v1.5 padding, since the flag is false. Input longer than the key allows
        /// fails. Errors are logged and "" is returned, so callers must treat "" as a failure.
        /// </summary>
        public static string EncryptData(RSACryptoServiceProvider iRsa, string iData)
        {
            string ioResult = "";
            try
            {
                byte[] ioData = System.Text.Encoding.UTF8.GetBytes(iData);
                ioResult = Convert.ToBase64String(iRsa.Encrypt(ioData, false));
            }
            catch (Exception exc)
            {
                Logger.Write("ASymm.Encrypt", "BLUE", exc, EventLogEntryType.Error);
            }
            return ioResult;
        }


        /// <summary>
        /// Builds a new provider for each call and clears it afterwards, so no key remains in the
        /// shared field's container.
        /// </summary>
        private static string EncryptData(string iData, string iKey)
        {

            rsa = Initiailze();
            rsa.FromXmlString(iKey);


            // Convert the a UTF8-encoded string into a byte array.
            byte[] plainText = System.Text.Encoding.UTF8.GetBytes(iData);

            // Encrypt the byte array
            string r = System.Convert.ToBase64String(rsa.Encrypt(plainText, false));

            // Clear the RSA key container, which deletes keys from the container.
            rsa.PersistKeyInCsp = false;
            rsa.Clear();

            return r;
        }

        /// <summary>
        /// Returns "" on bad Base64, the wrong key, or a padding failure, and logs the error.
        /// </summary>
        public static string DecryptData(RSACryptoServiceProvider iRsa, string iData)
        {
            string ioResult = "";

            try
            {
                byte[] ioTemp = Convert.FromBase64String(iData);
                byte[] ioDecData = iRsa.Decrypt(ioTemp, false);
                ioResult = System.Text.Encoding.UTF8.GetString(ioDecData);
            }
            catch (Exception exc)
            {
                Logger.Write("ASymm.Decrypt", "BLUE", exc, EventLogEntryType.Error);
            }

            return ioResult;
        }

        private static string DecryptData(string iData, string iKey)
        {

            // Initialize rsa with the given key.
            rsa = Initiailze();
            rsa.FromXmlString(iKey);

            // Convert the ciphertext back into a byte array by using the FromBase64String method
            byte[] cypherText = System.Convert.FromBase64String(iData);

            // Call Decrypt
            byte[] decBytes = rsa.Decrypt(cypherText, false);

            // Convert the bytes into a readable string and store return
            string plainText = System.Text.Encoding.UTF8.GetString(decBytes);

            // Clear the RSA key container, which deletes keys from the container.
            rsa.PersistKeyInCsp = false;
            rsa.Clear();

            return plainText;
        }


        /// <summary>
        /// SHA-1 signature. The provider passed in is cleared afterwards, so it cannot be reused
        /// for a second call. On failure the result is "".
        /// </summary>
        public static string SignData(RSACryptoServiceProvider iRsa, string iData)
        {
            string ioResult = "";

            try
            {
                byte[] plainText = System.Text.Encoding.UTF8.GetBytes(iData);
                ioResult = System.Convert.ToBase64String(iRsa.SignData(plainText, new SHA1CryptoServiceProvider()));

                // Clear the RSA key container, which deletes keys from the container.
                iRsa.PersistKeyInCsp = false;
                iRsa.Clear();
            }
            catch (Exception exc)
            {
                Logger.Write("ASymm.Sign", "BLUE", exc, EventLogEntryType.Error);
            }

            return ioResult;
        }


        /// <summary>
        /// Returns false both on a mismatch and on an error such as bad Base64. Like SignData, it
        /// clears the provider passed in.
        /// </summary>
        public static bool VerifyData(RSACryptoServiceProvider iRsa, string iData, string iSignature)
        {
            bool iCheck = false;
            try
            {
                byte[] sigToBeChecked = System.Convert.FromBase64String(iSignature);
                byte[] inData = System.Text.Encoding.UTF8.GetBytes(iData);
                iCheck = iRsa.VerifyData(inData, new SHA1CryptoServiceProvider(), sigToBeChecked);

                // Clear the RSA key container, which deletes keys from the container.
                iRsa.PersistKeyInCsp = false;
                iRsa.Clear();
            }
            catch (Exception exc)
            {
                Logger.Write("ASymm.Verify", "BLUE", exc, EventLogEntryType.Error);
            }

            return iCheck;
        }

        #endregion
    }
}
