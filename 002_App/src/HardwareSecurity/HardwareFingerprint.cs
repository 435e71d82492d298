using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace HardwareSecurity
{
    internal sealed partial class HardwareFingerprint
    {
        private string keyText;

        private string altKeyText;

        private string ivText;

        private string altIvText;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public HardwareFingerprint()
        {
            ComponentInitializer.dFhZVyhzYdeyf();
            keyText = "";
            altKeyText = "";
            ivText = "";
            altIvText = "";
            keyText = StringTable.ihakYU5bLK(11762);
            ivText = StringTable.ihakYU5bLK(11830);
            altKeyText = StringTable.ihakYU5bLK(11866);
            altIvText = StringTable.ihakYU5bLK(11934);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] EncryptFile(string path, bool useAlternateKey)
        {
            FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            byte[] buffer = new byte[fileStream.Length];
            fileStream.Read(buffer, 0, buffer.Length);
            MemoryStream memoryStream = new MemoryStream();
            memoryStream.Write(buffer, 0, buffer.Length);
            fileStream.Close();
            return EncryptStream(memoryStream, useAlternateKey);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void EncryptTextToFile(string text, string path)
        {
            byte[] bytes = Encoding.Unicode.GetBytes(text);
            MemoryStream memoryStream = new MemoryStream();
            memoryStream.Write(bytes, 0, bytes.Length);
            byte[] bytes2 = EncryptStream(memoryStream, true);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite);
            fileStream.Write(bytes2, 0, bytes2.Length);
            fileStream.Close();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string DecryptFileToText(string path)
        {
            FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
            byte[] array = new byte[fileStream.Length];
            fileStream.Read(array, 0, array.Length);
            fileStream.Close();
            MemoryStream memoryStream = new MemoryStream();
            memoryStream.Write(array, 0, array.Length);
            byte[] bytes = DecryptStream(memoryStream, true);
            return Encoding.Unicode.GetString(bytes, 0, bytes.Length);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] EncryptFileWithKey(string path, byte[] Key)
        {
            FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            byte[] array = new byte[fileStream.Length];
            fileStream.Read(array, 0, array.Length);
            fileStream.Close();
            return EncryptBytesWithKey(array, Key);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] EncryptStream(MemoryStream mstream, bool useAlternateKey)
        {
            int num = 0;
            byte[] array;
            try
            {
                string text = keyText;
                string text2 = ivText;
                if (useAlternateKey)
                {
                    text = altKeyText;
                    text2 = altIvText;
                }
                byte[] bytes = new byte[text.Length];
                for (int i = 0; i < text.Length; i++)
                {
                    bytes[i] = Convert.ToByte(text[i]);
                }
                byte[] bytes2 = new byte[text2.Length];
                for (int j = 0; j < text2.Length; j++)
                {
                    bytes2[j] = Convert.ToByte(text2[j]);
                }
                SymmetricAlgorithm symmetricAlgorithm = StringTable.PIBkSecbRS();
                symmetricAlgorithm.Mode = CipherMode.CBC;
                ICryptoTransform transform = symmetricAlgorithm.CreateEncryptor(bytes, bytes2);
                MemoryStream memoryStream = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
                byte[] buffer = mstream.ToArray();
                cryptoStream.Write(buffer, 0, buffer.Length);
                cryptoStream.FlushFinalBlock();
                byte[] result = memoryStream.ToArray();
                memoryStream.Close();
                cryptoStream.Close();
                array = result;
            }
            catch (Exception ex)
            {
                try
                {
                    MessageBox.Show(StringTable.ihakYU5bLK(11970) + num.ToString() + StringTable.ihakYU5bLK(116) + ex.ToString());
                }
                catch
                {
                }
                array = new byte[1];
            }
            return array;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] EncryptBytes(byte[] data, byte[] Key, byte[] IV)
        {
            int num = 0;
            byte[] array;
            try
            {
                byte[] key = Key;
                byte[] iv = IV;
                SymmetricAlgorithm symmetricAlgorithm = StringTable.PIBkSecbRS();
                symmetricAlgorithm.Mode = CipherMode.CBC;
                ICryptoTransform transform = symmetricAlgorithm.CreateEncryptor(iv, key);
                MemoryStream memoryStream = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
                byte[] buffer = data;
                cryptoStream.Write(buffer, 0, buffer.Length);
                cryptoStream.FlushFinalBlock();
                byte[] result = memoryStream.ToArray();
                memoryStream.Close();
                cryptoStream.Close();
                array = result;
            }
            catch (Exception ex)
            {
                try
                {
                    MessageBox.Show(StringTable.ihakYU5bLK(11970) + num.ToString() + StringTable.ihakYU5bLK(116) + ex.ToString());
                }
                catch
                {
                }
                array = new byte[1];
            }
            return array;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] EncryptBuffer(byte[] data, bool useAlternateKey)
        {
            int num = 0;
            byte[] array;
            try
            {
                string text = keyText;
                string text2 = ivText;
                if (useAlternateKey)
                {
                    text = altKeyText;
                    text2 = altIvText;
                }
                byte[] bytes = new byte[text.Length];
                for (int i = 0; i < text.Length; i++)
                {
                    bytes[i] = Convert.ToByte(text[i]);
                }
                byte[] bytes2 = new byte[text2.Length];
                for (int j = 0; j < text2.Length; j++)
                {
                    bytes2[j] = Convert.ToByte(text2[j]);
                }
                SymmetricAlgorithm symmetricAlgorithm = StringTable.PIBkSecbRS();
                symmetricAlgorithm.Mode = CipherMode.CBC;
                ICryptoTransform transform = symmetricAlgorithm.CreateEncryptor(bytes, bytes2);
                MemoryStream memoryStream = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
                byte[] buffer = data;
                cryptoStream.Write(buffer, 0, buffer.Length);
                cryptoStream.FlushFinalBlock();
                byte[] result = memoryStream.ToArray();
                memoryStream.Close();
                cryptoStream.Close();
                array = result;
            }
            catch (Exception ex)
            {
                try
                {
                    MessageBox.Show(StringTable.ihakYU5bLK(11970) + num.ToString() + StringTable.ihakYU5bLK(116) + ex.ToString());
                }
                catch
                {
                }
                array = new byte[1];
            }
            return array;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] EncryptStreamWithKey(MemoryStream InputStream, byte[] Key, bool useAlternateKey)
        {
            int num = 0;
            byte[] array;
            try
            {
                string text = ivText;
                if (useAlternateKey)
                {
                    text = altIvText;
                }
                byte[] key = Key;
                byte[] bytes = new byte[text.Length];
                for (int i = 0; i < text.Length; i++)
                {
                    bytes[i] = Convert.ToByte(text[i]);
                }
                SymmetricAlgorithm symmetricAlgorithm = StringTable.PIBkSecbRS();
                symmetricAlgorithm.Mode = CipherMode.CBC;
                ICryptoTransform transform = symmetricAlgorithm.CreateEncryptor(key, bytes);
                MemoryStream memoryStream = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
                byte[] buffer = InputStream.ToArray();
                cryptoStream.Write(buffer, 0, buffer.Length);
                cryptoStream.FlushFinalBlock();
                byte[] result = memoryStream.ToArray();
                memoryStream.Close();
                cryptoStream.Close();
                array = result;
            }
            catch (Exception ex)
            {
                try
                {
                    MessageBox.Show(StringTable.ihakYU5bLK(11970) + num.ToString() + StringTable.ihakYU5bLK(116) + ex.ToString());
                }
                catch
                {
                }
                array = new byte[1];
            }
            return array;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] DecryptFile(string path, bool useAlternateKey)
        {
            FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            byte[] buffer = new byte[fileStream.Length];
            fileStream.Read(buffer, 0, buffer.Length);
            MemoryStream memoryStream = new MemoryStream();
            memoryStream.Write(buffer, 0, buffer.Length);
            fileStream.Close();
            return DecryptStream(memoryStream, useAlternateKey);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] DecryptStream(MemoryStream mstream, bool useAlternateKey)
        {
            try
            {
                string text = keyText;
                string text2 = ivText;
                if (useAlternateKey)
                {
                    text = altKeyText;
                    text2 = altIvText;
                }
                byte[] bytes = new byte[text.Length];
                for (int i = 0; i < text.Length; i++)
                {
                    bytes[i] = Convert.ToByte(text[i]);
                }
                byte[] bytes2 = new byte[text2.Length];
                for (int j = 0; j < text2.Length; j++)
                {
                    bytes2[j] = Convert.ToByte(text2[j]);
                }
                SymmetricAlgorithm symmetricAlgorithm = StringTable.PIBkSecbRS();
                symmetricAlgorithm.Mode = CipherMode.CBC;
                ICryptoTransform transform = symmetricAlgorithm.CreateDecryptor(bytes, bytes2);
                MemoryStream memoryStream = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
                byte[] buffer = mstream.ToArray();
                cryptoStream.Write(buffer, 0, buffer.Length);
                cryptoStream.FlushFinalBlock();
                byte[] result = memoryStream.ToArray();
                memoryStream.Close();
                cryptoStream.Close();
                return result;
            }
            catch
            {
            }
            return new byte[1];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] DecryptStreamWithSelectedKey(MemoryStream InputStream, byte[] Key, bool useAlternateKey)
        {
            try
            {
                string text = ivText;
                if (useAlternateKey)
                {
                    text = altIvText;
                }
                byte[] key = Key;
                byte[] bytes = new byte[text.Length];
                for (int i = 0; i < text.Length; i++)
                {
                    bytes[i] = Convert.ToByte(text[i]);
                }
                SymmetricAlgorithm symmetricAlgorithm = StringTable.PIBkSecbRS();
                symmetricAlgorithm.Mode = CipherMode.CBC;
                ICryptoTransform transform = symmetricAlgorithm.CreateDecryptor(key, bytes);
                MemoryStream memoryStream = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
                byte[] buffer = InputStream.ToArray();
                cryptoStream.Write(buffer, 0, buffer.Length);
                cryptoStream.FlushFinalBlock();
                byte[] result = memoryStream.ToArray();
                memoryStream.Close();
                cryptoStream.Close();
                return result;
            }
            catch
            {
            }
            return new byte[1];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] EncryptBytesWithKey(byte[] data, byte[] Key)
        {
            try
            {
                string text = ivText;
                byte[] key = Key;
                byte[] bytes = new byte[text.Length];
                for (int i = 0; i < text.Length; i++)
                {
                    bytes[i] = Convert.ToByte(text[i]);
                }
                SymmetricAlgorithm symmetricAlgorithm = StringTable.PIBkSecbRS();
                symmetricAlgorithm.Mode = CipherMode.CBC;
                ICryptoTransform transform = symmetricAlgorithm.CreateEncryptor(key, bytes);
                MemoryStream memoryStream = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
                byte[] buffer = data;
                cryptoStream.Write(buffer, 0, buffer.Length);
                cryptoStream.FlushFinalBlock();
                byte[] result = memoryStream.ToArray();
                memoryStream.Close();
                cryptoStream.Close();
                return result;
            }
            catch
            {
            }
            return new byte[1];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] DecryptStreamWithKey(MemoryStream InputStream, byte[] Key)
        {
            try
            {
                string text = ivText;
                byte[] key = Key;
                byte[] bytes = new byte[text.Length];
                for (int i = 0; i < text.Length; i++)
                {
                    bytes[i] = Convert.ToByte(text[i]);
                }
                SymmetricAlgorithm symmetricAlgorithm = StringTable.PIBkSecbRS();
                symmetricAlgorithm.Mode = CipherMode.CBC;
                ICryptoTransform transform = symmetricAlgorithm.CreateDecryptor(key, bytes);
                MemoryStream memoryStream = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
                byte[] buffer = InputStream.ToArray();
                cryptoStream.Write(buffer, 0, buffer.Length);
                cryptoStream.FlushFinalBlock();
                byte[] result = memoryStream.ToArray();
                memoryStream.Close();
                cryptoStream.Close();
                return result;
            }
            catch
            {
            }
            return new byte[1];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public MemoryStream DecryptStreamToMemory(MemoryStream InputStream, bool useAlternateKey)
        {
            try
            {
                string text = keyText;
                string text2 = ivText;
                if (useAlternateKey)
                {
                    text = altKeyText;
                    text2 = altIvText;
                }
                byte[] bytes = new byte[text.Length];
                for (int i = 0; i < text.Length; i++)
                {
                    bytes[i] = Convert.ToByte(text[i]);
                }
                byte[] bytes2 = new byte[text2.Length];
                for (int j = 0; j < text2.Length; j++)
                {
                    bytes2[j] = Convert.ToByte(text2[j]);
                }
                SymmetricAlgorithm symmetricAlgorithm = StringTable.PIBkSecbRS();
                symmetricAlgorithm.Mode = CipherMode.CBC;
                ICryptoTransform transform = symmetricAlgorithm.CreateDecryptor(bytes, bytes2);
                MemoryStream memoryStream = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
                byte[] buffer = InputStream.ToArray();
                cryptoStream.Write(buffer, 0, buffer.Length);
                cryptoStream.FlushFinalBlock();
                memoryStream.Close();
                cryptoStream.Close();
                return memoryStream;
            }
            catch
            {
            }
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] CollectHardwareReport()
        {
            HardwareReport report = new HardwareReport();
            string propertyA = StringTable.ihakYU5bLK(12044);
            string propertyB = StringTable.ihakYU5bLK(2380);
            string propertyC = StringTable.ihakYU5bLK(12072);
            string propertyD = StringTable.ihakYU5bLK(12306);
            string propertyE = StringTable.ihakYU5bLK(12280);

            ManagementClass firstClass = new ManagementClass(StringTable.ihakYU5bLK(12008));
            foreach (ManagementObject instance in firstClass.GetInstances())
            {
                HardwareRecord record = new HardwareRecord(StringTable.ihakYU5bLK(12032));
                object valueA = instance.Properties[propertyA].Value;
                record.SetField(propertyA, valueA != null ? valueA.ToString() : "", "");
                object valueB = instance.Properties[propertyB].Value;
                record.SetField(propertyB, valueB != null ? valueB.ToString() : "", "");
                object valueC = instance.Properties[propertyC].Value;
                record.SetField(propertyC, valueC != null ? valueC.ToString() : "", "");
                report.GetRecords().AddRecord(record);
                break;
            }

            ManagementClass secondClass = new ManagementClass(StringTable.ihakYU5bLK(12110));
            foreach (ManagementObject instance in secondClass.GetInstances())
            {
                HardwareRecord record = new HardwareRecord(StringTable.ihakYU5bLK(12144));
                object valueA = instance.Properties[propertyA].Value;
                record.SetField(propertyA, valueA != null ? valueA.ToString() : "", "");
                report.GetRecords().AddRecord(record);
                break;
            }

            try
            {
                ManagementObjectCollection results = new ManagementObjectSearcher(StringTable.ihakYU5bLK(12158)).Get();
                string textE = "";
                string textD = "";
                string textA = "";
                foreach (ManagementObject item in results.OfType<ManagementObject>())
                {
                    try
                    {
                        textE = item[propertyE].ToString();
                    }
                    catch
                    {
                    }
                    try
                    {
                        textD = item[propertyD].ToString();
                    }
                    catch
                    {
                    }
                    try
                    {
                        textA = item[propertyA].ToString();
                        break;
                    }
                    catch
                    {
                        break;
                    }
                }
                HardwareRecord record = new HardwareRecord(StringTable.ihakYU5bLK(12318));
                record.SetField(propertyA, textA != null ? textA : "", "");
                record.SetField(propertyD, textD != null ? textD : "", "");
                record.SetField(propertyE, textE != null ? textE : "", "");
                report.GetRecords().AddRecord(record);
            }
            catch
            {
                ManagementClass fallbackClass = new ManagementClass(StringTable.ihakYU5bLK(12340));
                foreach (ManagementObject instance in fallbackClass.GetInstances())
                {
                    HardwareRecord record = new HardwareRecord(StringTable.ihakYU5bLK(12318));
                    object valueA = instance.Properties[propertyA].Value;
                    record.SetField(propertyA, valueA != null ? valueA.ToString() : "", "");
                    object valueD = instance.Properties[propertyD].Value;
                    record.SetField(propertyD, valueD != null ? valueD.ToString() : "", "");
                    object valueE = instance.Properties[propertyE].Value;
                    record.SetField(propertyE, valueE != null ? valueE.ToString() : "", "");
                    report.GetRecords().AddRecord(record);
                    break;
                }
            }

            MemoryStream memoryStream = new MemoryStream();
            StreamWriter streamWriter = new StreamWriter(memoryStream);
            report.WriteTo(streamWriter);
            return memoryStream.ToArray();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ComputeSha256Hash(string text)
        {
            byte[] bytes = Encoding.Unicode.GetBytes(text);
            HashAlgorithm hashAlgorithm = null;
            try
            {
                hashAlgorithm = new SHA256CryptoServiceProvider();
            }
            catch
            {
                hashAlgorithm = SHA256.Create();
            }
            return q9Nuio32Hg(hashAlgorithm.ComputeHash(bytes));
        }
    }
}
