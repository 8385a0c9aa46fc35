/*
 * Holds the endpoint roots, file-dialog filter strings, a process-wide token and cookie, and a
 * reversible URL-safe string cipher. The link builders stack on each other: GetWebApiURL feeds
 * GetWebApiLink, which the Account links extend, and GetBroadCasterURL feeds GetLoginLink.
 * EncryptUrlSafe and DecryptUrlSafe derive the same key from passPhrase and use the same init
 * vector, so each reverses the other. CreateEhFilesAutoLoginSecureLink uses the encryptor to put a
 * client id and an expiry time into a link. Token, AuthCookie and TokenExpired are static mutable
 * members, so every caller in the process shares them.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Web;
using System.Security.Cryptography;
using System.Net;

namespace BLUE.Global.Abstract {
    /// <summary>
    /// helper class for basic types
    /// </summary>

    [global::System.Reflection.Obfuscation(Exclude = true)]
    public static class GenericAbstract {

        // Connect API server
        public const bool UseLocalWebServer = false;
        public const string WebApiVersion = ""; //e.g. /2 if a new webapi version is required 
        public const string GenericControllerName = "DAO";
        public const string DirectControllerName = "Direct";

        /// <summary>
        /// Used as the init vector by both EncryptUrlSafe and DecryptUrlSafe. Rijndael's default
        /// block size is 128 bits, so this value has to stay exactly 16 bytes.
        /// </summary>
        private static readonly byte[] initVectorBytes = Encoding.ASCII.GetBytes("INIT_VECTOR_0016");
        /// <summary>
        /// Size in bits. Dividing by 8 asks PasswordDeriveBytes for 32 bytes, which selects a
        /// 256-bit key.
        /// </summary>
        private const int keysize = 256;
        /// <summary>
        /// Both cipher methods derive their key from this value. Changing it means every string
        /// encrypted earlier no longer decrypts: DecryptUrlSafe then returns "" or unreadable text.
        /// </summary>
        private static readonly string passPhrase = "PASS_PHRASE_PLACEHOLDER";

        /// <summary>
        /// Static, so every caller sees the same cookie. It stays null until something assigns it.
        /// </summary>
        public static Cookie AuthCookie = null;

        public static string Token = "";
        /// <summary>
        /// Starts with an empty handler, so raising the event needs no null check even when nothing
        /// has subscribed.
        /// </summary>
        public static event EventHandler TokenExpired = (sender, e) => { };

        /// <summary>
        /// Write-only trigger with no getter, so the flag itself is never stored. Assigning true
        /// raises TokenExpired with a null sender; assigning false does nothing.
        /// </summary>
        public static bool TokenIsExpired {
            set {
                if (value) {
                    TokenExpired(null, EventArgs.Empty);
                }
            }
        }

        #region Local WebServer

        public const string LocalHostWebApi = @"http://localhost:/CPWebApi";

        #endregion

        #region LIVE - Broadcaster WebServer

        /// <summary>
        /// Beta and live broadcaster roots. GetBroadCasterURL(bool) picks between them, while the
        /// parameterless overload and GetLoginLink use only the live root.
        /// </summary>
        public const string BraodcasterURL_Beta = "https://services.example/BroadcasterBeta";
        public const string BraodcasterURL = "https://services.example/Broadcaster";

        #endregion

        #region LIVE - Authentication Webserver

        /// <summary>
        /// Beta and live web API roots. GetWebApiURL returns only the live root.
        /// GetWebApiLink(bool) repeats these same literals instead of reading the constants, so a
        /// change must be made in both places.
        /// </summary>
        public const string WebApiURL_Beta = "https://services.example/webapi3/Beta";
        public const string WebApiURL = "https://services.example/webapi3";

        #endregion

        #region LIVE - Messaging WebServer

        /// <summary>
        /// Picked by GetMessagingURL(bool).
        /// </summary>
        public const string MessagingURL = "Https://connect.example/messaging";
        public const string MessagingURL_Beta = "Https://connect.example/messagingbeta";

        #endregion

        #region LIVE - EhFiles APP 

        /// <summary>
        /// Picked by GetEhfileURL(bool) and by CreateEhFilesAutoLoginSecureLink, which appends
        /// /AutoLogin/ and an encrypted token.
        /// </summary>
        public const string EhFilesURL = "Https://connect.example/ehfiles";
        public const string EhFilesURL_Beta = "Https://connect.example/ehfiles/beta";

        #endregion

        #region LIVE - Edulink APP 

        public const string EdulinkURL = "https://edulink.example/portal";
        public const string EdulinkURL_Beta = "https://edulink.example/portalbeta";

        #endregion

        #region Import File formats

        /// <summary>
        /// Each filter is a "description|patterns" pair, the format file dialogs expect. GetFilters
        /// joins several pairs with a further "|".
        /// </summary>
        public static string FilterAll = "Importable Files (*.JPG;*.JPEG;*.PNG;*.BMP;*.GIF;*.TIF;*.PDF;*.DOCX;*.XLSX;*.PPTX)|*.JPG;*.JPEG;*.PNG;*.BMP;*.GIF;*.TIF;*.TIFF;*.PDF;*.DOCX;*.XLSX;*.PPTX";
        public static string FilterImages = "Image Files (*.JPG;*.JPEG;*.PNG;*.BMP;*.GIF;*.TIF)|*.JPG;*.JPEG;*.PNG;*.BMP;*.GIF;*.TIF;*.TIFF";
        public static string FilterPDF = "Adobe PDF (*.PDF)|*.PDF";
        public static string FilterMicrosoftOffice = "Microsoft Office Files (*.DOCX;*.XLSX;*.PPTX)|*.DOCX;*.XLSX;*.PPTX";

        public static string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".tif", ".tiff" };
        public static string[] OfficeExtensions = { ".docx", ".xlsx", ".pptx" };

        /// <summary>
        /// Appends the chosen pairs in a fixed order (all, images, PDF, Office) and puts "|" only
        /// between pairs, so the result never starts or ends with one. Example: iImages and iPDF
        /// true gives FilterImages + "|" + FilterPDF. All flags false gives an empty string.
        /// </summary>
        public static string GetFilters(bool iAll, bool iImages, bool iPDF, bool iMicrosoftOffice = false) {
            StringBuilder result = new StringBuilder();
            if (iAll)
                result.Append(FilterAll);
            if (iImages) {
                if (result.Length > 0)
                    result.Append("|");
                result.Append(FilterImages);
            }
            if (iPDF) {
                if (result.Length > 0)
                    result.Append("|");
                result.Append(FilterPDF);
            }
            if (iMicrosoftOffice) {
                if (result.Length > 0)
                    result.Append("|");
                result.Append(FilterMicrosoftOffice);
            }
            return result.ToString();
        }

        /// <summary>
        /// Extension method that tests the name's suffix case-insensitively by upper-casing both
        /// sides. For example, "scan.JPG" gives true and "scan.jpg.pdf" gives false. Every entry
        /// starts with a dot, so "mygif" gives false. A null source throws from ToUpper.
        /// </summary>
        public static bool HasImageExtension(this string iSource) {
            String source = iSource.ToUpper();
            foreach (String extension in ImageExtensions) {
                if (source.EndsWith(extension.ToUpper()))
                    return true;
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Truncates to whole hours and minutes: 135.7 gives 2 and 15, so "2 h : 15 min"; 60 gives
        /// "1 h : 0 min"; 45 gives "45 min". 0.5 truncates to 0 minutes and returns "". Only a
        /// negative value with a nonzero minute part, such as -5, reaches "&lt; 1 min".
        /// </summary>
        public static string MinToString(double iMin) {
            int hrs = (int)(iMin / 60);
            int mns = (int)(iMin - (hrs * 60));
            if (hrs > 0)
                return hrs.ToString() + " h : " + mns.ToString() + " min";
            if (mns > 0)
                return mns.ToString() + " min";
            if (mns == 0)
                return "";
            return @"< 1 min";
        }

        /// <summary>
        /// Encrypts the UTF-8 bytes with Rijndael in CBC mode, using the derived key and the shared
        /// init vector, then Base64-encodes the result. It swaps '/' for '_' and '+' for '-' so the
        /// text fits in a URL path. Key and IV never change, so the same input always gives the
        /// same output. A null plainText throws.
        /// </summary>
        public static string EncryptUrlSafe(String plainText) {
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            // With a null salt, PasswordDeriveBytes yields the same 32 bytes from passPhrase on
            // every call. That is what lets DecryptUrlSafe rebuild the key.
            var keyBytes = new PasswordDeriveBytes(passPhrase, null).GetBytes(keysize / 8);

            using (var symmetricKey = new RijndaelManaged { Mode = CipherMode.CBC }) {
                using (var encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes)) {
                    using (var memoryStream = new MemoryStream()) {
                        using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write)) {
                            cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                            // Writes the final padded block into memoryStream. Without this step
                            // ToArray would miss the last block.
                            cryptoStream.FlushFinalBlock();
                            var cipherTextBytes = memoryStream.ToArray();
                            // Base64 padding '=' appears only at the end, so turning it into
                            // spaces and trimming strips it. DecryptUrlSafe adds it back.
                            return Convert.ToBase64String(cipherTextBytes).Replace('/', '_').Replace('+', '-').Replace('=', ' ').Trim();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reverses EncryptUrlSafe. Any failure (bad Base64, wrong padding, a token from another
        /// key, null input) is caught and returns "", so callers cannot tell an empty plain text
        /// from an invalid token.
        /// </summary>
        public static string DecryptUrlSafe(string cipherText) {
            try {
                // Adds back the stripped padding. length*6 being a multiple of 8 is the same as
                // length being a multiple of 4: 22 characters gives 132 % 8 = 4, then 23 gives 138
                // % 8 = 2, then 24 stops, so "==" is added.
                while ((cipherText.Length * 6) % 8 != 0)
                    cipherText += "=";
                // Undoes the two character swaps made by EncryptUrlSafe before Base64 decoding.
                var cipherTextBytes = Convert.FromBase64String(cipherText.Replace('-', '+').Replace('_', '/'));
                var keyBytes = new PasswordDeriveBytes(passPhrase, null).GetBytes(keysize / 8);
                using (var symmetricKey = new RijndaelManaged { Mode = CipherMode.CBC }) {
                    using (var decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes)) {
                        using (var memoryStream = new MemoryStream(cipherTextBytes)) {
                            using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read)) {
                                // Padded ciphertext is never shorter than the plain text, so a
                                // buffer the size of the ciphertext is enough. Only
                                // decryptedByteCount bytes are turned back into text.
                                var plainTextBytes = new byte[cipherTextBytes.Length];
                                var decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
                                return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
                            }
                        }
                    }
                }
            } catch {
                return "";
            }
        }

        public static string GetWebApiURL() {
            return WebApiURL;
        }

        public static string GetBroadCasterURL() {
            return BraodcasterURL;
        }

        public static string GetBroadCasterURL(bool isBeta) {
            if (isBeta)
                return BraodcasterURL_Beta;
            else
                return BraodcasterURL;
        }

        public static string GetWebApiLink() {
            return GetWebApiURL() + "/Api";
        }

        public static string GetWebApiLink(bool isBeta) {
            if (isBeta)
                return "https://services.example/webapi3/Beta" + "/Api";
            else
                return "https://services.example/webapi3" + "/Api";
        }

        public static string GetAuthByTerminalIdLink() {
            return GetWebApiLink() + "/Account/AuthByTerminalId";
        }

        public static string GetAuthByUserNameLink() {
            return GetWebApiLink() + "/Account/AuthByUserName";
        }

        public static string GetLoginLink() {
            return GetBroadCasterURL() + "/Home/RemoteLogin";
        }

        public static string GetMessagingURL(bool isBeta) {
            if (isBeta)
                return MessagingURL_Beta;
            else
                return MessagingURL;
        }

        public static string GetEhfileURL(bool isBeta) {
            if (isBeta)
                return EhFilesURL_Beta;
            else
                return EhFilesURL;
        }

        /// <summary>
        /// Returns the EhFiles root plus "/AutoLogin/" plus the encrypted text "clientId|yyyy-MM-dd
        /// HH:mm:ss"; for client 42 the text starts with "42|". A client id of zero or less, or any
        /// exception, gives an empty string.
        /// </summary>
        public static string CreateEhFilesAutoLoginSecureLink(int clientId, bool isBeta, DateTime validUntil) {
            if (clientId <= 0)
                return string.Empty;

            try {
                // Changing the "|" separator or the date format changes what the token decrypts
                // to, so both ends must agree on it.
                string tmp = Convert.ToString(clientId) + "|" + validUntil.ToString("yyyy-MM-dd HH:mm:ss");
                if (isBeta)
                    return EhFilesURL_Beta + "/AutoLogin/" + GenericAbstract.EncryptUrlSafe(tmp);
                else
                    return EhFilesURL + "/AutoLogin/" + GenericAbstract.EncryptUrlSafe(tmp);
            } catch {
                return string.Empty;
            }
        }

    }
}
