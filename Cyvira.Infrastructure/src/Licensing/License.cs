/*
 * Decodes a license from a user name and key and decides whether it may be used. After dashes are
 * removed and the key is reversed, its first 20 characters are split by position. The
 * even-position characters must be a prefix of the MD5 hex of a string built from the name and a
 * type word, and the matching word sets the type. The odd-position characters, read as digits,
 * give the issue time. Demo licenses expire 30 days after issue, Full and Internal have no expiry,
 * and a key that matches no type stays Unknown and is never valid.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace Cyvira.Infrastructure.Licensing
{
    public enum LicenseType { Unknown, Full, Demo, Internal }

    [Serializable]
    public class License
    {
        public string ProductCode { get; private set; }
        public LicenseType Type { get; private set; }
        public string Name { get; private set; }
        public string Key { get; private set; }
        public DateTime IssueDate { get; private set; }
        public DateTime? Expiration { get; private set; }

        public bool IsValidForUse 
        { 
            get 
            {
                if (Type == LicenseType.Unknown)
                    return false;
                return !IsExpired;
            } 
        }

        public bool IsExpired
        {
            get
            {
                if (Type == LicenseType.Unknown)
                    return true;
                if (Expiration == null)
                    return false;
                return Expiration < DateTime.Today;
            }
        }

        public License(string productCode, string name, string licenseKey)
        {
            // The length is checked before dashes are removed, so the key must still hold 20
            // characters afterwards or the loop below reads past its end.
            if (licenseKey.Length < 20)
            {
                throw new ArgumentException("Invalid registration key.");
            }

            licenseKey = licenseKey.Replace("-", "");

            //Cheap obfusication, reverse string
            var licenseKeyRevString = new string(licenseKey.Reverse().ToArray());
            var sb = new StringBuilder();
            var sb2 = new StringBuilder();
            // Positions 0, 2, …, 18 of the reversed key go to sb and 1, 3, …, 19 go to sb2, ten
            // characters each; these are the last 20 characters of the key.
            for (var i = 0; i < 20; i += 2)
            {
                sb.Append(licenseKeyRevString[i]);
                sb2.Append(licenseKeyRevString[i + 1]);
            }

            ProductCode = productCode;
            // Type stays Unknown unless one of the three hashes starts with sb. They are tried in
            // the order Demo, Full, Internal, and the first match wins. The hashed text is the
            // name, ":Type:", the first two characters of the name and its last one; for example,
            // name "abcd" with Full gives "abcd:Full:abd". A name shorter than two characters
            // makes Substring throw. The hex is uppercase, so lowercase key letters never match.
            Type = LicenseType.Unknown;
            Name = name;
            Key = licenseKey;
            Expiration = null;

            //Obfuscation
            if (GetMd5Sum(name + ":Demo:" + name.Substring(0, 2) + name.Substring(name.Length - 1, 1))
                .StartsWith(sb.ToString()))
            {
                Type = LicenseType.Demo;
            }
            else if (GetMd5Sum(name + ":Full:" + name.Substring(0, 2) + name.Substring(name.Length - 1, 1))
                .StartsWith(sb.ToString()))
            {
                Type = LicenseType.Full;
            }
            else if (GetMd5Sum(name + ":Internal:" + name.Substring(0, 2) + name.Substring(name.Length - 1, 1))
                .StartsWith(sb.ToString()))
            {
                Type = LicenseType.Internal;
            }

            if (Type != LicenseType.Unknown)
            {
                // sb2 followed by four zeros is read as Unix seconds; for example, sb2
                // "0000170000" gives 1700000000. A non-digit character makes long.Parse throw,
                // even after a type has matched. For Unknown, IssueDate keeps its default value.
                IssueDate = UnixToDotNet(long.Parse(sb2?.ToString() + "0000"));
            }

            if (Type == LicenseType.Demo)
            {
                // IsExpired tests Expiration < today, so a demo is still valid on the 30th day
                // after issue and expires from the 31st.
                Expiration = IssueDate.AddDays(30);
            }
        }

        private string GetMd5Sum(string str)
        {
            byte[] encodedPassword = Encoding.ASCII.GetBytes(str);
            byte[] hash = MD5.Create().ComputeHash(encodedPassword);

            StringBuilder encoded = new StringBuilder();
            foreach (byte b in hash)
                encoded.Append(b.ToString("X2"));
            return encoded.ToString();
        }

        private DateTime UnixToDotNet(long unixTicks)
        {
            long dotNetTicks = unixTicks * 10000000;
            // The seconds become ticks at 10,000,000 each, and the ticks of the Unix epoch, as
            // parsed here, are added to them.
            TimeSpan dotNetTime = new TimeSpan(DateTime.Parse("1/1/1970").Ticks);
            DateTime dt = new DateTime(dotNetTicks);
            dt = dt.Add(dotNetTime);

            // The time of day is dropped, so IssueDate is always at midnight.
            return new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0, 0);
        }

        public override string ToString()
        {
            return "License(type: " + Enum.GetName(typeof(LicenseType), Type) +
                ", name: " + (Name ?? "<null>") +
                ", key: " + (Key ?? "<null>") +
                ", IssueDate: " + IssueDate.ToString() +
                ", Expiration: " + (Expiration?.ToString() ?? "<null>");
        }
    }
}
