using System;
using System.IO;
using RegistryPlugin.AppCompatFlags;

// Usage: dotnet run --project example -- FILE SIZE
var data = File.ReadAllBytes(args[0]);
var output = new byte[int.Parse(args[1])];
var written = Lznt1.Decompress(data, 0, data.Length, output);
using var stdout = Console.OpenStandardOutput();
stdout.Write(output, 0, written);
