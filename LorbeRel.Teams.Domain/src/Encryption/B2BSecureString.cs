/*
 * Keeps a string only as bytes encrypted with Windows DPAPI for the current Windows user, and
 * decrypts them on demand. Strings convert implicitly in both directions. Converting a string to
 * this type encrypts its UTF-8 bytes, and converting back decrypts them through ToString. Null
 * maps to null either way.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using LorbeRel.Teams.Domain.Exceptions;

namespace LorbeRel.Teams.Domain.Encryption
{
    public class B2BSecureString
    {
        private byte[] _encryptedValue;
        public byte[] EncryptedValue
        {
            // Assigning runs a full decrypt and discards the result, so bytes this Windows user
            // can't decrypt raise an EncryptionException and the old value stays. Null is accepted
            // without a check.
            set
            {
                try
                {
                    if (value != null)
                    {
                        ProtectedData.Unprotect(value, Entropy, DataProtectionScope.CurrentUser);
                    }
                    _encryptedValue = value;
                }
                catch (Exception e) when (e is ArgumentNullException || e is CryptographicException || e is NotSupportedException)
                {
                    throw new EncryptionException(e, (msg, exc) => { });
                }
            }
            get => _encryptedValue;  
        }
        
        private static readonly byte[] Entropy = new byte[] { 0x00, 0x00, 0x00, 0x00 };

        public override string ToString()
        {
            // A missing value gives an empty string here, while the implicit conversion to string
            // gives null.
            if (_encryptedValue == null)
                return string.Empty;
            
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(_encryptedValue, Entropy, DataProtectionScope.CurrentUser));
        }
        
        public static implicit operator string(B2BSecureString securedString) 
        {
            if (securedString?.EncryptedValue != null)
                return securedString.ToString();

            return null;
        }
        
        public static implicit operator B2BSecureString(string simpleStringValue)
        {
            if (simpleStringValue != null)
            {
                var bytes = Encoding.UTF8.GetBytes(simpleStringValue);
                var encrypted = ProtectedData.Protect(bytes, Entropy, DataProtectionScope.CurrentUser);

                return new B2BSecureString{ _encryptedValue = encrypted };
            }

            return null;
        } 
    }
}
