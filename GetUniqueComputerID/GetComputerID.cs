using System;
using System.Security.Cryptography;
using System.Text;

namespace GetUniqueComputerID
{
    /// <summary>
    /// A fingerprint of this computer: four groups of five characters, one for each fact, so a
    /// change of one fact changes only its own group.
    /// </summary>
    public static class GetComputerID
    {
        public static string getID()
        {
            string[] facts =
            {
                Environment.MachineName,
                Environment.ProcessorCount.ToString(),
                Environment.OSVersion.Platform + (Environment.Is64BitOperatingSystem ? "64" : "32"),
                Environment.OSVersion.VersionString
            };
            string[] groups = new string[facts.Length];
            using (SHA1 sha = SHA1.Create())
            {
                for (int i = 0; i < facts.Length; i++)
                {
                    byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(facts[i]));
                    groups[i] = BitConverter.ToString(hash).Replace("-", "").Substring(0, 5);
                }
            }
            return string.Join("-", groups);
        }
    }
}
