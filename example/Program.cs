using System;
using System.Security.Cryptography;
using System.Text;

// Prints the Skein-512-512 hash, in hex, of the UTF-8 text given as the argument.
var skein = new Skein512();
skein.Initialize();
byte[] hash = skein.ComputeHash(Encoding.UTF8.GetBytes(string.Join(" ", args)));
Console.WriteLine(Convert.ToHexString(hash).ToLowerInvariant());
