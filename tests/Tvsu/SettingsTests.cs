/*
 * Checks the static Settings registry helpers against a key under HKEY_LOCAL_MACHINE whose name
 * carries a new GUID and which Dispose deletes. Values are written both directly and through
 * Settings, then read back through its typed getters. The tests also pin down how missing values,
 * a null binary value and an unknown root name are handled.
 */
using System;
using Microsoft.Win32;
using Tvsu.Environment;
using Xunit;

namespace Tests.Tvsu
{
    [Collection("Tvsu")]
    public class SettingsTests : IDisposable
    {
        private const string HKLM = "HKEY_LOCAL_MACHINE";
        private readonly string key = "SOFTWARE\\Evritra\\Tests\\" + Guid.NewGuid().ToString("N");

        public void Dispose()
        {
            // Passing false lets Dispose succeed even when a test never created the key.
            Registry.LocalMachine.DeleteSubKeyTree(key, false);
        }

        [Fact]
        public void T11_ReadsAndWritesRegistryValues()
        {
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(key))
            {
                k.SetValue("Text", "hello");
                k.SetValue("Lines", new[] { "a", "b" }, RegistryValueKind.MultiString);
            }
            Settings.setRegistryValueDWord(HKLM, key, "Count", 42);
            Settings.setRegistryValueBinary(HKLM, key, "Blob", new byte[] { 1, 2, 3 });

            Assert.Equal("hello", Settings.getRegistryValueSZ(HKLM, key, "Text"));
            Assert.Equal(new[] { "a", "b" }, Settings.getRegistryValueSZM(HKLM, key, "Lines"));
            Assert.Equal(42, Settings.getRegistryValueDWord(HKLM, key, "Count"));
            Assert.Equal(new byte[] { 1, 2, 3 }, Settings.getRegistryValueBinary(HKLM, key, "Blob"));
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(key))
            {
                // setRegistryValueDWord must store a real DWORD kind, not a string.
                Assert.Equal(RegistryValueKind.DWord, k.GetValueKind("Count"));
            }
        }

        [Fact]
        public void MissingValues_ThrowWhereTheCodeSays()
        {
            // A missing string value under the test key gives null, while the same lookup under
            // the Preferences path throws.
            Assert.Null(Settings.getRegistryValueSZ(HKLM, key, "Missing"));
            Assert.Throws<Exception>(() => Settings.getRegistryValueSZ(HKLM, "Software\\Evritra\\System Update\\Preferences", "Missing" + Guid.NewGuid()));
            Assert.Throws<Exception>(() => Settings.getRegistryValueSZM(HKLM, key, "Missing"));
            Assert.Throws<Exception>(() => Settings.getRegistryValueDWord(HKLM, key, "Missing"));
            Assert.Throws<Exception>(() => Settings.getRegistryValueBinary(HKLM, key, "Missing"));
        }

        [Fact]
        public void Binary_NullIsStoredAsOneZeroByte_UnknownRootIsSkipped()
        {
            // Null is not rejected and is stored as a single zero byte.
            Settings.setRegistryValueBinary(HKLM, key, "Blob", null);
            Assert.Equal(new byte[] { 0 }, Settings.getRegistryValueBinary(HKLM, key, "Blob"));
            // An unknown root name writes nothing, so the later read finds no Count value and
            // throws.
            Settings.setRegistryValueDWord("HKEY_NOWHERE", key, "Count", 1);
            Assert.Throws<Exception>(() => Settings.getRegistryValueDWord(HKLM, key, "Count"));
        }
    }
}
