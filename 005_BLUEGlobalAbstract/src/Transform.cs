/*
 * Static helpers for Rijndael string encryption and for building license key material: random keys
 * and IVs, a random four-value key sequence, fixed-width digit encodings and two serial-number
 * derivations. Encrypt and Decrypt move text through UTF-8 and Base64, so a string only decrypts
 * with the key and IV it was encrypted with. The serial-number methods hash the id, city, company,
 * edition and license count into AES keys and IVs, chain two encryptions, and reduce an MD5 of the
 * result to a 16-character code.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography;

namespace BLUE.Global.Abstract {
  public sealed class Transform {

    /// <summary>
    /// Setting KeySize to 256 before GenerateKey makes this return a fresh random 32-byte key.
    /// </summary>
    public static byte[] RdGenKey() {
      using (RijndaelManaged rij = new RijndaelManaged()) {
        rij.KeySize = 256;
        rij.GenerateKey();
        return rij.Key;
      }
    }

    /// <summary>
    /// The IV length follows the default 128-bit block size, so this returns 16 random bytes.
    /// </summary>
    public static byte[] RdGenInitVector() {
      using (RijndaelManaged rij = new RijndaelManaged()) {
        rij.GenerateIV();
        return rij.IV;
      }
    }

    /// <summary>
    /// Uses the key's _cell1 as the Rijndael key and _cell2 as the IV.
    /// </summary>
    public static string Encrypt(RSAKilid iKey, string iOrigStr) {
      return Encrypt(iOrigStr, iKey._cell1, iKey._cell2);
    }

    /// <summary>
    /// Empty or null input returns "" without touching the key; any failure, such as a key of
    /// invalid length, is logged and also returns "".
    /// </summary>
    public static string Encrypt(string iOrigStr, byte[] iKey, byte[] iIV) {
      string ret = "";
      if (String.IsNullOrEmpty(iOrigStr)) { return ret; }
      try {
        byte[] iOrigB = System.Text.Encoding.UTF8.GetBytes(iOrigStr);
        byte[] iEncB = new byte[0];
        using (MemoryStream iMS = new MemoryStream(iOrigB.Length)) {
          using (RijndaelManaged Rij = new RijndaelManaged()) {
            using (ICryptoTransform iRijTransform = Rij.CreateEncryptor((byte[])iKey.Clone(), (byte[])iIV.Clone())) {
              using (CryptoStream iRConsStream = new CryptoStream(iMS, iRijTransform, CryptoStreamMode.Write)) {
                iRConsStream.Write(iOrigB, 0, iOrigB.Length);
                // FlushFinalBlock must run before ToArray, or the final padded block would be
                // missing from the ciphertext.
                iRConsStream.FlushFinalBlock();
                iEncB = iMS.ToArray();
              }
            }
          }
        }
        ret = Convert.ToBase64String(iEncB);
      }
      catch (Exception exRij) { Logger.Write("Transform.Encrypt", "BLUE", exRij,  EventLogEntryType.Error); }

      return ret;
    }

    public static string Decrypt(RSAKilid iKey, string iEncStr) {
      return Decrypt(iEncStr, iKey._cell1, iKey._cell2);
    }
    /// <summary>
    /// Returns "" for empty input, when both key and IV are null, or on any failure such as bad
    /// Base64 or a wrong key; errors here are swallowed without logging.
    /// </summary>
    public static string Decrypt (string iEncStr, byte[] iKey,  byte[] iIV) {
      string ret = "";
      if (String.IsNullOrEmpty(iEncStr)){return ret;}
      if (iKey==null && iIV==null ) { return ret; }
      try {
        byte[] iOrigB = Convert.FromBase64String(iEncStr);
        byte[] iEncB = new byte[iOrigB.Length];
        using (RijndaelManaged Rij = new RijndaelManaged()) {
          using (MemoryStream iMS = new MemoryStream(iOrigB)) {
            using (ICryptoTransform iRijTransform = Rij.CreateDecryptor((byte[])iKey.Clone(), (byte[])iIV.Clone())) {
              using (CryptoStream iRConsStream = new CryptoStream(iMS, iRijTransform, CryptoStreamMode.Read)) {
                iRConsStream.Read(iEncB, 0, iEncB.Length);
              }
            }
          }
        }
        ret = System.Text.Encoding.UTF8.GetString(iEncB);
        // The buffer was sized to the ciphertext, which is at least as long as the plaintext, so
        // its unused tail is zero bytes; this strips them, along with any NUL characters inside
        // the text.
        ret = ret.Replace("\0","");
      }
      catch (Exception) {
        }
      return ret;
    }

    /// <summary>
    /// Each value comes from two random bytes taken modulo 65535, giving 0..65534, so a raw 65535
    /// becomes 0.
    /// </summary>
    public static ushort[] GenKeySeq() {
      ushort[] KeySeq = new ushort[4];
      byte[] iBuf = new byte[2];
      using (RandomNumberGenerator iRand = RandomNumberGenerator.Create()) {
        for (int i = 0; i < 4; i++) {
          iRand.GetBytes(iBuf);
          KeySeq[i] = Convert.ToUInt16(BitConverter.ToUInt16(iBuf, 0) % 65535);
        }
      }
      return KeySeq;
    }


    /// <summary>
    /// Pads each of the four values to four digits and takes digit i and digit (i+2)%4. Example:
    /// 123 at index 0 pads to "0123" and adds "0" and "2"; the result is 8 digits.
    /// </summary>
    private static string GenUserID(int[] KeySeq) {
      string Str = "";
      for (int i=0; i<4; i++) {
        Str += KeySeq[i].ToString().PadLeft(4,'0')[i];
        Str += KeySeq[i].ToString().PadLeft(4, '0')[(i + 2)%4];
      }
      return Str;
    }


    /// <summary>
    /// Pads every value to five digits, the width of the largest ushort, so each cell takes exactly
    /// five characters; 42 and 7 with numCells 2 give "0004200007".
    /// </summary>
    public static string FlatenKey (ushort[] KeySeq, int numCells) {
      string Str = "";

      for (int i = 0; i < numCells; i++) {
        Str += KeySeq[i].ToString().PadLeft(5,'0');
      }

      return Str;
    }
    /// <summary>
    /// Reads fixed five-character slices back into numbers. Any error, such as a string shorter
    /// than 25 characters or numCells under 5, is swallowed, so cells filled before it keep their
    /// values and the rest stay 0; a 20-character key from FlatenKey(...,4) still fills four cells.
    /// </summary>
    public static ushort[] UnFlatenKey (string KeySeq, int numCells) {
      ushort[] Seq = new ushort[numCells];
      try {
      if (KeySeq.Length > 0) {
        Seq[0] = Convert.ToUInt16(KeySeq.Substring(0, 5));
        Seq[1] = Convert.ToUInt16(KeySeq.Substring(5, 5));
        Seq[2] = Convert.ToUInt16(KeySeq.Substring(10, 5));
        Seq[3] = Convert.ToUInt16(KeySeq.Substring(15, 5));
        Seq[4] = Convert.ToUInt16(KeySeq.Substring(20, 5));
      }
      }
      catch { }
      return Seq;
    }

    /// <summary>
    /// Joins the decimal ASCII codes of each character, e.g. "AB" gives "6566", then keeps the
    /// first iLen digits; a longer request is cut to one digit less than the whole string.
    /// </summary>
    public static string Numberizer(string iCode, int iLen) {
      string Result = "";
      foreach(byte b in Encoding.ASCII.GetBytes(iCode)) {
       Result += b.ToString();
      }
      if (iLen > Result.Length) { iLen = Result.Length - 1; }
      Result = Result.Substring(0, iLen);
      return Result;

    }
    
    public static string GenCode(int iFirstInt, int iSecondInt, int iLen) {
      return (Math.Abs(Math.Sin((double)(iFirstInt * (double)Math.Cos(iSecondInt)))).ToString()).Substring(2, iLen);
    }
    public static string GenCode(int iFirstInt, int iLen) {
      return (Math.Abs(Math.Sin(iFirstInt)).ToString()).Substring(2, iLen);
    }

    public static string SerialNumber(ushort[] iKeySeq, int iCId, string iCompany, string iCity, short iNumLic, AppEdition iEdition) {
      return SerialNumber(iKeySeq, iCId, iCompany, iCity, iNumLic, iEdition, 0);
    }

    public static string SerialNumber(ushort[] KeySeq, int CId, string Company, string City, short NumLic, AppEdition Edition, int OrgId) {
      string ConcString = string.Empty;
      // With OrgId 0 the id text is just CId; otherwise CId is scaled by cos(OrgId)+1 and rounded
      // to two decimals with invariant formatting, so the text does not vary with culture.
      if (OrgId == 0) {
        ConcString = CId.ToString();
      } else {
        ConcString = ((decimal)Math.Round(CId * (Math.Cos(OrgId) + 1), 2)).ToString(System.Globalization.CultureInfo.InvariantCulture);
      }
      string UId = ""; 
      
      SHA256 sha = new SHA256Managed();
      MD5 md5Hash = new MD5CryptoServiceProvider();
      RIPEMD160 rip = new RIPEMD160Managed();

      // mask1 and mask2 are the low and high bytes of NumLic+OrgId; e.g. 300 gives 44 and 1. A
      // negative sum makes Convert.ToByte throw.
      byte mask1 = Convert.ToByte((NumLic + OrgId) % 256);
      byte mask2 = Convert.ToByte((NumLic + OrgId) / 256 % 256);
      byte[] W2RD = Encoding.ASCII.GetBytes(Edition.ToString());
      byte[] W2RM = new byte[W2RD.Length];
      for (int i = 0; i < W2RD.Length; i++) {
        // Each edition-name byte is XORed with mask1 and then ORed with mask2.
        W2RM[i] = Convert.ToByte((~W2RD[i] & mask1 | W2RD[i] & ~mask1) | mask2);
      }
      string FlagBMX = Convert.ToBase64String(W2RM);
      byte[] EncBytes = new byte[0];
      byte[] ComBytes = new byte[0];
      byte[] IVBytes = new byte[0];
      byte[] KeyBytes = new byte[0];
      byte[] KeyEncKey = new byte[0];
      byte[] KeyEncVector = new byte[0];
      byte[] HashedStr = new byte[0];
      string KeySeqC = FlatenKey(KeySeq, 4);
      string Modder = "";
      int TrivialModder = ConcString.Length + City.Length + Company.Length;
      // Interleaves one character each of id text, city and company per step of 3 up to their
      // summed length, wrapping by modulo. Example: "12", "Rome", "Acme" (sum 10) run i = 0,3,6,9
      // and give "1RA2ee1mm2oc". An empty City or Company throws DivideByZeroException here,
      // outside any try.
      for (int i = 0; i < TrivialModder; i = i + 3) {
        Modder += ConcString[i % ConcString.Length].ToString();
        Modder += City[i % City.Length].ToString();
        Modder += Company[i % Company.Length].ToString();
      }

      byte[] CId1 = Encoding.ASCII.GetBytes(ConcString);
      byte[] KeyComp = Encoding.ASCII.GetBytes(Modder);
      byte[] KeyStamp = Encoding.ASCII.GetBytes(KeySeqC);
      byte[] Comp = Encoding.ASCII.GetBytes(Company.ToUpper());
      byte[] City1 = Encoding.ASCII.GetBytes(City.ToUpper());
      
      try {
        // MD5 digests are 16 bytes and SHA-256 digests 32, so below the SHA-256 results serve as
        // AES-256 keys and the MD5 results as 16-byte IVs. If the first encryption fails, ComBytes
        // keeps this MD5 of the id text.
        ComBytes = md5Hash.ComputeHash(CId1);
        KeyEncKey = md5Hash.ComputeHash(KeyStamp);
        KeyBytes = md5Hash.ComputeHash(Comp);
        EncBytes = sha.ComputeHash(City1);
        KeyEncVector = sha.ComputeHash(W2RM);
      } catch (Exception exA) { Logger.Write("Transform.SerialNumber1", "BLUE", exA,  EventLogEntryType.Error); }

      try {
        using (MemoryStream iMS = new MemoryStream(KeyComp.Length)) {
          using (RijndaelManaged Rij = new RijndaelManaged()) {
            // Key is the SHA-256 of the uppercased city, IV the MD5 of the uppercased company; the
            // plaintext is the interleaved text.
            using (ICryptoTransform iRijTransform = Rij.CreateEncryptor(EncBytes, KeyBytes)) {
              using (CryptoStream iRConsStream = new CryptoStream(iMS, iRijTransform, CryptoStreamMode.Write)) {
                iRConsStream.Write(KeyComp, 0, KeyComp.Length);
                iRConsStream.FlushFinalBlock();
                ComBytes = iMS.ToArray();
              }
            }
          }
        }
      } catch (Exception exB) { Logger.Write("Transform.SerialNumber2", "BLUE", exB,  EventLogEntryType.Error); }
      try {
        using (MemoryStream iMS = new MemoryStream(ComBytes.Length)) {
          using (RijndaelManaged Rij = new RijndaelManaged()) {
            // Second pass encrypts the first ciphertext with the SHA-256 of the masked edition
            // bytes as key and the MD5 of the four-cell key text as IV.
            using (ICryptoTransform iRijTransform = Rij.CreateEncryptor(KeyEncVector, KeyEncKey)) {
              using (CryptoStream iRConsStream = new CryptoStream(iMS, iRijTransform, CryptoStreamMode.Write)) {
                iRConsStream.Write(ComBytes, 0, ComBytes.Length);
                iRConsStream.FlushFinalBlock();
                HashedStr = iMS.ToArray();
              }
            }
          }
        }
      } catch (Exception exA) { Logger.Write("Transform.SerialNumber3", "BLUE", exA,  EventLogEntryType.Error); }

      // Each of the 16 digest bytes is written as 1 to 3 decimal digits, so UId is 16 to 48 digits
      // long.
      foreach (byte b in md5Hash.ComputeHash(HashedStr)) { UId += b.ToString(); }

      string SRet = "";
      // Takes four digits each at the start, quarter point, midpoint and end; with 40 digits that
      // is positions 0, 10, 20 and 36. A UId of exactly 16 digits is returned unchanged, as
      // padding adds nothing.
      if (UId.Length > 16) {
        SRet = (UId.Substring(0, 4) + UId.Substring(UId.Length / 4, 4))
             + (UId.Substring(UId.Length / 2, 4) + UId.Substring(UId.Length - 4, 4));
      }
      else {
        SRet = UId.PadRight(16, '0');
      }
      
      md5Hash.Clear();
      sha.Clear();
      rip.Clear();
      return SRet;
    }
    /// <summary>
    /// Same two-pass chain as SerialNumber without OrgId, but mask1 is NumLic alone with no OR
    /// step, and the code comes from the Base64 of the final MD5 instead of decimal digits.
    /// Convert.ToByte throws for NumLic outside 0..255 before any try.
    /// </summary>
    public static string _SerialNumber(ushort[] KeySeq, int CId, string Company, string City, short NumLic, AppEdition Edition) {
      string ConcString = CId.ToString();

      string UId = "";
      string SRet = "";
      SHA256 sha = new SHA256Managed();
      MD5 md5Hash = new MD5CryptoServiceProvider();
      RIPEMD160 rip = new RIPEMD160Managed();

      byte mask1 = Convert.ToByte(NumLic);
      byte[] W2RD = Encoding.ASCII.GetBytes(Edition.ToString());
      byte[] W2RM = new byte[W2RD.Length];
      for (int i = 0; i < W2RD.Length; i++) {
        W2RM[i] = Convert.ToByte(~W2RD[i] & mask1 | W2RD[i] & ~mask1);
      }
      string FlagBMX = Convert.ToBase64String(W2RM);
      byte[] EncBytes = new byte[0];
      byte[] CityHash = new byte[0];
      byte[] KeyBytes = new byte[0];
      byte[] IVBytes = new byte[0];
      byte[] EditionHash = new byte[0];
      byte[] HashedStr = new byte[0];
      string KeySeqC = FlatenKey(KeySeq, 4);
      string Modder = "";
      int TrivialModder = ConcString.Length + City.Length + Company.Length;
      for (int i = 0; i < TrivialModder; i = i + 3) {
        Modder += ConcString[i % ConcString.Length].ToString();
        Modder += City[i % City.Length].ToString();
        Modder += Company[i % Company.Length].ToString();
      }

      byte[] CId1 = Encoding.ASCII.GetBytes(ConcString);
      byte[] KeyComp = Encoding.ASCII.GetBytes(Modder);
      byte[] KeyStamp = Encoding.ASCII.GetBytes(KeySeqC);
      byte[] Comp = Encoding.ASCII.GetBytes(Company.ToUpper());
      byte[] City1 = Encoding.ASCII.GetBytes(City.ToUpper());
      
      try {
        EncBytes = md5Hash.ComputeHash(CId1);
        IVBytes = md5Hash.ComputeHash(KeyStamp);
        KeyBytes = md5Hash.ComputeHash(Comp);
        CityHash = sha.ComputeHash(City1);
        EditionHash = sha.ComputeHash(W2RM);
      } catch (Exception exA) { Logger.Write("Transform.SerialNumber1", "BLUE", exA,  EventLogEntryType.Error); }
      try {
        using (MemoryStream iMS = new MemoryStream(KeyComp.Length)) {
          using (RijndaelManaged Rij = new RijndaelManaged()) {
            using (ICryptoTransform iRijTransform = Rij.CreateEncryptor(CityHash, KeyBytes)) {
              using (CryptoStream iRConsStream = new CryptoStream(iMS, iRijTransform, CryptoStreamMode.Write)) {
                iRConsStream.Write(KeyComp, 0, KeyComp.Length);
                iRConsStream.FlushFinalBlock();
                EncBytes = iMS.ToArray();
              }
            }
          }
        }
      } catch (Exception exB) { Logger.Write("Transform.SerialNumber2", "BLUE", exB,  EventLogEntryType.Error); }
      try {
        using (MemoryStream iMS = new MemoryStream(EncBytes.Length)) {
          using (RijndaelManaged Rij = new RijndaelManaged()) {
            using (ICryptoTransform iRijTransform = Rij.CreateEncryptor(EditionHash, IVBytes)) {
              using (CryptoStream iRConsStream = new CryptoStream(iMS, iRijTransform, CryptoStreamMode.Write)) {
                iRConsStream.Write(EncBytes, 0, EncBytes.Length);
                iRConsStream.FlushFinalBlock();
                HashedStr = iMS.ToArray();
              }
            }
          }
        }
      } catch (Exception exA) { Logger.Write("Transform.SerialNumber3", "BLUE", exA,  EventLogEntryType.Error); }

      // The 24-character Base64 of an MD5 digest is uppercased and keeps only 0-9 and A-Z,
      // dropping '+', '/' and the "==" tail, so at most 22 characters remain before the cut to 16
      // or padding with '0'.
      UId = Convert.ToBase64String(md5Hash.ComputeHash(HashedStr)).ToUpper();
      Regex clean = new Regex("[^0-9A-Z]");
      SRet = clean.Replace(UId, "");
      if (SRet.Length > 16) { SRet = SRet.Substring(0, 16); }
      else {
        SRet = SRet.PadRight(16, '0');
      }
      md5Hash.Clear();
      sha.Clear();
      rip.Clear();
      return SRet;
    }
  }
}
