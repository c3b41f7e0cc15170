// Stand-in for the phone: runs GalraVel.App on the stand-in platform; a user drives it with typed lines.
using System;
using System.IO;
using PhoneHost;

// Without arguments the phone keeps its data in "phone-data" in the working folder and reads
// commands from standard input.
string data = "phone-data", script = null;
for (int i = 0; i < args.Length; i++) {
	if (args [i] == "--data" && i + 1 < args.Length)
		data = args [++i];
	else if (args [i] == "--script" && i + 1 < args.Length)
		script = args [++i];
	else {
		Console.Error.WriteLine ("Aufruf: PhoneHost [--data ORDNER] [--script DATEI]   (Zeilen sonst von der Standardeingabe)");
		return 2;
	}
}
var input = script != null ? new StreamReader (script) : Console.In;
bool echo = script != null || Console.IsInputRedirected;
using var phone = new Phone (data);
try {
	Console.Write (phone.Start ());
	if (!echo)
		Console.WriteLine ("(help zeigt die Befehle)");
} catch (Exception e) {
	Console.Error.WriteLine ("!! Die App startet nicht: " + e);
	return 1;
}
while (true) {
	if (!echo)
		Console.Write ("> ");
	var line = input.ReadLine ();
	if (line == null || line.Trim () == "quit")
		break;
	if (echo)
		Console.WriteLine ("> " + line);
	if (!line.TrimStart ().StartsWith ("#"))
		Console.Write (phone.Run (line));
}
return 0;
