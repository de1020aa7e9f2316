/*
 * Encrypts and decrypts strings, byte arrays and files with Rijndael, deriving the key and IV from
 * a password and a salt through PasswordDeriveBytes. Each string and file method gets its salt
 * from Ripper.GetCryptionSalt applied to its text or path argument. It then pins the salt and
 * password, derives the key before the IV, and passes the data through a CryptoStream in write
 * mode. All six of these methods wipe the salt and the caller's password array in finally, so the
 * password bytes are zeros after any call. The byte-array overloads hold the in-memory transform
 * that the string overloads call.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Runtime.InteropServices;
using MusicManager;
using MusicManager.Classes;
using MusicManager.BackgroundWorkers;

namespace Cryptography
{
    internal sealed class Cryption
    {
        /// <summary>
        /// RtlZeroMemory from kernel32 overwrites length bytes at the given address. Each finally
        /// block uses it to wipe the pinned salt and password arrays in place.
        /// </summary>
        [DllImport("KERNEL32.DLL", EntryPoint = "RtlZeroMemory")]
        static extern Boolean ZeroMemory(IntPtr destination, Int32 length);

        internal static string Encrypt(string clearText, byte[] password)
        {
            byte[] salt = Ripper.GetCryptionSalt(clearText);
            // Pinning stops the garbage collector from moving salt and password, so the addresses
            // taken in finally still point at the live arrays. Free must come after the wipe,
            // because the address is only valid while the array is pinned.
            GCHandle pSalt = GCHandle.Alloc(salt, GCHandleType.Pinned); 
            GCHandle pPassword = GCHandle.Alloc(password, GCHandleType.Pinned); 
          
            try 
            {
                // Encoding.Unicode is UTF-16, so a 10-character string becomes 20 bytes.
                // Rijndael's default 16-byte block and PKCS7 padding turn that into 32 cipher
                // bytes, and Base64 turns those into 44 characters.
                byte[] buffer = Encoding.Unicode.GetBytes(clearText);
                // Key and IV come from two calls to GetBytes on one PasswordDeriveBytes: the first
                // call yields the key and the second continues the same stream for the IV. Decrypt
                // must make the same calls with the same lengths in the same order, or it gets a
                // different key and IV.
                PasswordDeriveBytes PDB = new PasswordDeriveBytes(password, salt);
                byte[] cipherBytes = Encrypt(buffer, PDB.GetBytes(Helper.CryptionGetBytes1), PDB.GetBytes(Helper.CryptionGetBytes2));
                return Convert.ToBase64String(cipherBytes);
            }
            finally
            {
                // The wipe runs whether encryption succeeded or threw, and it clears the caller's
                // own password array, so callers must not reuse that array after this call.
                ZeroMemory(pSalt.AddrOfPinnedObject(), salt.Length);
                ZeroMemory(pPassword.AddrOfPinnedObject(), password.Length);

                pSalt.Free();
                pPassword.Free();
            }
        }

        internal static byte[] Encrypt(byte[] clearData, byte[] key, byte[] iv)
        {
            byte[] encryptedData = new byte[Helper.CryptionZero];
            using (MemoryStream ms = new MemoryStream())
            {
                // The key and iv given by the caller must have lengths that Rijndael accepts, or
                // the Key and IV setters throw.
                Rijndael rijn = Rijndael.Create();
                rijn.Key = key;
                rijn.IV = iv;

                using (CryptoStream cs = new CryptoStream(ms, rijn.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    cs.Write(clearData, Helper.CryptionZero, clearData.Length);
                    // Closing the CryptoStream flushes the final padded block into ms, so reading
                    // ms before Close would lose that last block. ToArray still works on the
                    // MemoryStream after Close.
                    cs.Close();
                    encryptedData = ms.ToArray();
                }
            }
            return encryptedData;
        }

        internal static string Decrypt(string cipherText, byte[] password)
        {
            // The salt is taken from cipherText here, so the round trip needs GetCryptionSalt to
            // return the same bytes it gave for the clear text in Encrypt.
            byte[] salt = Ripper.GetCryptionSalt(cipherText);
            GCHandle pSalt = GCHandle.Alloc(salt, GCHandleType.Pinned);
            GCHandle pPassword = GCHandle.Alloc(password, GCHandleType.Pinned);
          
            try 
            {
                // FromBase64String throws FormatException on text that is not Base64, and the
                // finally block still wipes the salt and password.
                byte[] cipherBytes = Convert.FromBase64String(cipherText);
                PasswordDeriveBytes PDB = new PasswordDeriveBytes(password, salt);
                byte[] clearBytes = Decrypt(cipherBytes, PDB.GetBytes(Helper.CryptionGetBytes1), PDB.GetBytes(Helper.CryptionGetBytes2));
                return Encoding.Unicode.GetString(clearBytes);
            }
            finally
            { 
                ZeroMemory(pSalt.AddrOfPinnedObject(), salt.Length);
                ZeroMemory(pPassword.AddrOfPinnedObject(), password.Length);

                pSalt.Free(); 
                pPassword.Free(); 
            }    
        }

        internal static byte[] Decrypt(byte[] cipherData, byte[] key, byte[] iv)
        {
            byte[] decryptedData = new byte[Helper.CryptionZero];
            using (MemoryStream ms = new MemoryStream())
            {
                Rijndael rijn = Rijndael.Create();
                rijn.Key = key;
                rijn.IV = iv;

                using (CryptoStream cs = new CryptoStream(ms, rijn.CreateDecryptor(), CryptoStreamMode.Write))
                {
                    cs.Write(cipherData, Helper.CryptionZero, cipherData.Length);
                    // Close runs the decryptor's final block and strips the padding. A wrong key
                    // or IV, or truncated input, typically shows up here as a
                    // CryptographicException.
                    cs.Close();
                    decryptedData = ms.ToArray();
                }
            }
            return decryptedData;
        }

        internal static void Encrypt(string fileIn, string fileOut, byte[] Password)
        {
            // The salt comes from the input path, not from the file contents, so Decrypt on the
            // result needs GetCryptionSalt to give the same salt for the path Decrypt receives.
            byte[] salt = Ripper.GetCryptionSalt(fileIn);
            GCHandle pSalt = GCHandle.Alloc(salt, GCHandleType.Pinned); 
            GCHandle pPassword = GCHandle.Alloc(Password, GCHandleType.Pinned);
           
            try 
            {
                using (FileStream fsIn = new FileStream(fileIn, FileMode.Open, FileAccess.Read))
                using (FileStream fsOut = new FileStream(fileOut, FileMode.Create, FileAccess.Write))
                {
                    PasswordDeriveBytes PDB = new PasswordDeriveBytes(Password, salt);
                    Rijndael rijn = Rijndael.Create();
                    rijn.Key = PDB.GetBytes(Helper.CryptionGetBytes1);
                    rijn.IV = PDB.GetBytes(Helper.CryptionGetBytes2);

                    using (CryptoStream cs = new CryptoStream(fsOut, rijn.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        int bufferLength = Helper.CryptionBufferSize;
                        byte[] buffer = new Byte[Helper.CryptionBufferSize];
                        int readBytes;

                        // The loop copies the file in buffer-sized chunks until Read returns 0;
                        // that last pass writes zero bytes, which adds nothing. Disposing cs at
                        // the end of its using block flushes the padded last block and closes
                        // fsOut.
                        do
                        {
                            readBytes = fsIn.Read(buffer, Helper.CryptionZero, bufferLength);
                            cs.Write(buffer, Helper.CryptionZero, readBytes);
                        }
                        while (readBytes != 0); 
                    }
                }
            }
            finally
            {
                ZeroMemory(pSalt.AddrOfPinnedObject(), salt.Length);
                ZeroMemory(pPassword.AddrOfPinnedObject(), Password.Length);

                pSalt.Free();
                pPassword.Free();
            }        
        }

        internal static void Decrypt(string fileIn, string fileOut, byte[] Password)
        {
            byte[] salt = Ripper.GetCryptionSalt(fileIn);
            GCHandle pSalt = GCHandle.Alloc(salt, GCHandleType.Pinned);
            GCHandle pPassword = GCHandle.Alloc(Password, GCHandleType.Pinned);

            try 
            {
                using (FileStream fsIn = new FileStream(fileIn, FileMode.Open, FileAccess.Read))
                {
                    // fsOut has no using of its own: disposing cs closes it, because a
                    // CryptoStream closes its underlying stream when disposed.
                    FileStream fsOut = new FileStream(fileOut, FileMode.Create, FileAccess.Write);
                    PasswordDeriveBytes PDB = new PasswordDeriveBytes(Password, salt);
                    Rijndael rijn = Rijndael.Create();
                    rijn.Key = PDB.GetBytes(Helper.CryptionGetBytes1);
                    rijn.IV = PDB.GetBytes(Helper.CryptionGetBytes2);

                    using (CryptoStream cs = new CryptoStream(fsOut, rijn.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        int bufferLength = Helper.CryptionBufferSize;
                        byte[] buffer = new Byte[Helper.CryptionBufferSize];
                        int readBytes;

                        do
                        {
                            readBytes = fsIn.Read(buffer, Helper.CryptionZero, bufferLength);
                            cs.Write(buffer, Helper.CryptionZero, readBytes);
                        }
                        while (readBytes != 0);
                    }
                }
            }
            finally
            {
                ZeroMemory(pSalt.AddrOfPinnedObject(), salt.Length); 
                ZeroMemory(pPassword.AddrOfPinnedObject(), Password.Length);

                pSalt.Free();
                pPassword.Free(); 
            }
        }

        internal static void EncryptFile(MemoryStream msIn, string fileOut, byte[] Password)
        {
            // The salt is taken from fileOut, the path of the encrypted file, and DecryptFile
            // takes it from its fileIn. Reading back from the same path therefore gives
            // GetCryptionSalt the same string on both sides.
            byte[] salt = Ripper.GetCryptionSalt(fileOut);
            GCHandle pSalt = GCHandle.Alloc(salt, GCHandleType.Pinned);
            GCHandle pPassword = GCHandle.Alloc(Password, GCHandleType.Pinned);
            
            try 
            {
                using (FileStream fsOut = new FileStream(fileOut, FileMode.Create, FileAccess.Write))
                {
                    PasswordDeriveBytes PDB = new PasswordDeriveBytes(Password, salt);
                    Rijndael rijn = Rijndael.Create();
                    rijn.Key = PDB.GetBytes(Helper.CryptionGetBytes1);
                    rijn.IV = PDB.GetBytes(Helper.CryptionGetBytes2);

                    using (CryptoStream cs = new CryptoStream(fsOut, rijn.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        int bufferLength = Helper.CryptionBufferSize;
                        byte[] buffer = new Byte[Helper.CryptionBufferSize];
                        int readBytes;

                        do
                        {
                            // Reading starts at msIn's current Position, so the caller must rewind
                            // it first. A stream left at its end encrypts to a single block of
                            // padding.
                            readBytes = msIn.Read(buffer, Helper.CryptionZero, bufferLength);
                            cs.Write(buffer, Helper.CryptionZero, readBytes);
                        }
                        while (readBytes != 0);
                    }
                }
            }
            finally
            {
                ZeroMemory(pSalt.AddrOfPinnedObject(), salt.Length);
                ZeroMemory(pPassword.AddrOfPinnedObject(), Password.Length);

                pSalt.Free();
                pPassword.Free();
            }        
        }

        internal static MemoryStream DecryptFile(string fileIn, byte[] Password)
        {
            // msOut is created before the try so the catch block can close it and the method can
            // still return it.
            MemoryStream msOut = new MemoryStream();
            byte[] salt = Ripper.GetCryptionSalt(fileIn);
            GCHandle pSalt = GCHandle.Alloc(salt, GCHandleType.Pinned);
            GCHandle pPassword = GCHandle.Alloc(Password, GCHandleType.Pinned);
          
            try 
            {
                using (FileStream fsIn = new FileStream(fileIn, FileMode.Open, FileAccess.Read))
                {
                    PasswordDeriveBytes PDB = new PasswordDeriveBytes(Password, salt);
                    Rijndael rijn = Rijndael.Create();
                    rijn.Key = PDB.GetBytes(Helper.CryptionGetBytes1);
                    rijn.IV = PDB.GetBytes(Helper.CryptionGetBytes2);
                    // cs is never disposed, because disposing it would also close msOut, which is
                    // the return value. FlushFinalBlock below writes the last block and removes
                    // the padding instead.
                    CryptoStream cs = new CryptoStream(msOut, rijn.CreateDecryptor(), CryptoStreamMode.Write);

                    int bufferLength = Helper.CryptionBufferSize;
                    byte[] buffer = new Byte[Helper.CryptionBufferSize];
                    int readBytes;
                    int totalReadBytes=0;

                    do
                    {
                        readBytes = fsIn.Read(buffer, Helper.CryptionZero, bufferLength);
                        cs.Write(buffer, Helper.CryptionZero, readBytes);
                        totalReadBytes += readBytes;
                    }
                    while (readBytes != 0);

                    cs.FlushFinalBlock();
                    // Rewinding lets the caller read the plaintext from the start without seeking.
                    msOut.Position = 0;
                }
            }
            catch (Exception )
            {
                // On any failure the stream is closed but still returned, so the caller gets no
                // exception here. A later Read on that closed stream then throws
                // ObjectDisposedException.
                try
                {
                    msOut.Close();
                }
                catch (Exception) { }
            }
            finally
            {
                ZeroMemory(pSalt.AddrOfPinnedObject(), salt.Length);
                ZeroMemory(pPassword.AddrOfPinnedObject(), Password.Length);

                pSalt.Free();
                pPassword.Free();
            }
            
            return msOut;
        }

        static byte[] CreateRandomSalt(int length)
        {
            var data = new byte[(length >= 1) ? length : 1];
            var csp = new RNGCryptoServiceProvider();
            csp.GetBytes(data);
            return data;
        }

        /// <summary>
        /// Sets every element to zero with a managed loop. A null buffer throws ArgumentException,
        /// and an empty buffer is left as it is.
        /// </summary>
        internal static void ClearBytes(byte[] buffer)
        {
            if (buffer == null)
                throw new ArgumentException("Buffer");
            for (int x = 0; x <= buffer.Length - 1; x++)
                buffer[x] = 0;
        }
    }
}
