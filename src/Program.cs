/*
 * Encrypts a file with AES and keeps its layout: the first four bytes are copied unchanged as a
 * header, and the rest is encrypted in 16-byte blocks. Main reads the data into a buffer rounded
 * up to a multiple of 16, runs it through an ECB encryptor with no padding mode, then writes the
 * header and the ciphertext cut back to the original data length. GetAes supplies the cipher
 * settings and reads the shared ENC_KEY field.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace GMFEncrypt
{
    class Program
    {
        // Placeholder: supply the real 256-bit key.
        public static byte[] ENC_KEY = new byte[32];

        /// <summary>
        /// Exit codes: 0 on success, 1 for missing arguments, 2 for a file under five bytes, 3 when
        /// the rounded length reaches int.MaxValue.
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Как использовать: GMFEncrypt <имя_источника> <имя_результата>");
                return 1;
            }

            using (FileStream inputFile = new FileStream(args[0], FileMode.Open, FileAccess.Read))
            using (MemoryStream ms = new MemoryStream())
            {
                Console.WriteLine("Имя файла: {0}", args[0]);
                Console.WriteLine("Длина файла: {0}", inputFile.Length);
                // Five bytes is the minimum, because four header bytes need at least one data byte
                // after them.
                if (inputFile.Length < 5)
                {
                    Console.WriteLine("Файл слишком маленький, нечего зашифровывать!");
                    return 2;
                }

                long dataLen = inputFile.Length - 4;
                Console.WriteLine("Длина файла без заголовка: {0}", dataLen);

                // Rounds dataLen up to a multiple of the 16-byte block: a 25-byte file gives
                // dataLen 21, divided 1, then 16 < 21 raises it to 2, so writeLen is 32.
                long divided = dataLen >> 4;
                if ((divided << 4) < dataLen)
                    divided++;

                long writeLen = divided << 4;
                // The length must fit in an int to size the buffer and to serve as the Read and
                // Write counts.
                if (writeLen >= int.MaxValue)
                {
                    Console.WriteLine("Файл слишком большой!");
                    return 3;
                }

                Console.WriteLine("Длина с дополнением до кратности 16: {0}", writeLen);

                byte[] headerBytes = new byte[4];
                inputFile.Read(headerBytes, 0, 4);

                // A new array is zero-filled, so bytes past the end of the file stay zero and fill
                // out the last block.
                byte[] contentBytes = new byte[writeLen];
                inputFile.Read(contentBytes, 0, (int)writeLen);
                ms.Write(contentBytes, 0, (int)writeLen);

                long padLen = writeLen - dataLen;
                if (padLen > 0)
                {
                    Console.WriteLine("Добавляем {0} байт в конец буфера", padLen);
                    ms.SetLength(writeLen);
                }

                // Rewinds the stream so the CryptoStream reads it from the start.
                ms.Position = 0;

                Console.WriteLine();
                using (AesManaged aes = GetAes())
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                using (CryptoStream encryptStream = new CryptoStream(ms, encryptor, CryptoStreamMode.Read))
                using (MemoryStream resultStream = new MemoryStream())
                {
                    // With PaddingMode.None the input must be a whole number of blocks, which the
                    // rounding above ensures.
                    encryptStream.CopyTo(resultStream);

                    resultStream.Position = 0;
                    using (FileStream outputFile = new FileStream(args[1], FileMode.Create, FileAccess.Write))
                    {
                        outputFile.Write(headerBytes, 0, 4);

                        byte[] resultArray = resultStream.ToArray();
                        // Only dataLen ciphertext bytes are written, so the output is as long as
                        // the input; in the 25-byte example the last 11 encrypted bytes are
                        // dropped.
                        outputFile.Write(resultArray, 0, (int)dataLen);
                        return 0;
                    }
                }
            }
        }

        static AesManaged GetAes()
        {
            byte[] aesIV = new byte[16];
            // ECB mode does not use an IV, so this value does not change the output.
            Array.Clear(aesIV, 0, aesIV.Length);

            return new AesManaged
            {
                KeySize = 256,
                Key = ENC_KEY,
                IV = aesIV,
                BlockSize = 128,
                Mode = CipherMode.ECB,
                Padding = PaddingMode.None
            };
        }
    }
}
