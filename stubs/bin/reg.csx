// Body of the reg.exe stand-in, run by Mono's csharp shell (one statement a line).
string key = null, name = "", data = "";
for (int i = 0; i < Args.Length; i++) { string a = Args[i].ToLowerInvariant(); if (a == "add") key = Args[++i]; else if (a == "/v") name = Args[++i]; else if (a == "/t") i++; else if (a == "/d") data = Args[++i]; }
Microsoft.Win32.RegistryKey k = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(key.Split(new char[] { '\\' }, 2)[1]);
k.SetValue(name, data);
k.Close();
Console.WriteLine("The operation completed successfully.");
