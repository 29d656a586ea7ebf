/*
 * Runs the GMFEncrypt entry point in-process and checks its exit codes and output file. It expects
 * the 4-byte header to be copied unchanged and the bytes after it to be AES-ECB encrypted, and it
 * expects three bad inputs to give codes 1, 2 and 3.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using Xunit;

namespace GMFEncrypt.Tests
{
    public class ProgramTests
    {
        static int RunMain(params string[] args)
        {
            // The args array is wrapped in an object array so it binds as Main's single parameter,
            // and the int cast requires Main to return int.
            return (int)Assembly.Load("GMFEncrypt").EntryPoint.Invoke(null, new object[] { args });
        }

        [Fact]
        public void EncryptsBodyAfterHeader()
        {
            string source = Path.GetTempFileName(), result = Path.GetTempFileName();
            byte[] input = new byte[4 + 37];
            new Random(1).NextBytes(input);
            File.WriteAllBytes(source, input);

            Assert.Equal(0, RunMain(source, result));

            byte[] output = File.ReadAllBytes(result);
            Assert.Equal(input.Length, output.Length);
            Assert.Equal(input[..4], output[..4]);
            using Aes aes = Aes.Create();
            aes.Key = new byte[32];
            // The 37 body bytes hold two whole 16-byte blocks (bytes 4 to 35), and only those are
            // decrypted; the 5 trailing bytes are checked only by the length assertion.
            byte[] plain = aes.DecryptEcb(output[4..36], PaddingMode.None);
            Assert.Equal(input[4..36], plain);
            File.Delete(source);
            File.Delete(result);
        }

        [Fact]
        public void RefusesBadInput()
        {
            string path = Path.GetTempFileName(), result = Path.GetTempFileName();
            Assert.Equal(1, RunMain(path));

            // A header with no body yields code 2.
            File.WriteAllBytes(path, new byte[4]);
            Assert.Equal(2, RunMain(path, result));

            using (FileStream file = new FileStream(path, FileMode.Create))
                file.SetLength(int.MaxValue);
            Assert.Equal(3, RunMain(path, result));
            File.Delete(path);
            File.Delete(result);
        }
    }
}
