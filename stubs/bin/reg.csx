// Body of the reg.exe stand-in, run by Mono's csharp shell (one statement a line).
string key = null, name = "", type = "REG_SZ", data = "";
for (int i = 0; i < Args.Length; i++) { string a = Args[i].ToLowerInvariant(); if (a == "add") key = Args[++i]; else if (a == "/v") name = Args[++i]; else if (a == "/t") type = Args[++i].ToUpperInvariant(); else if (a == "/d") data = Args[++i]; }
string[] parts = key.Split(new char[] { '\\' }, 2);
bool user = parts[0].ToUpperInvariant() == "HKCU" || parts[0].ToUpperInvariant() == "HKEY_CURRENT_USER";
Microsoft.Win32.RegistryKey k = (user ? Microsoft.Win32.Registry.CurrentUser : Microsoft.Win32.Registry.LocalMachine).CreateSubKey(parts[1]);
if (type == "REG_DWORD") k.SetValue(name, int.Parse(data), Microsoft.Win32.RegistryValueKind.DWord); else k.SetValue(name, data);
k.Close();
Console.WriteLine("The operation completed successfully.");
