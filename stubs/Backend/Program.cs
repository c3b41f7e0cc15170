// Stand-in for the servers the app talks to: the energy supplier's portal API (Config.xml's api-url, the
// services in 001_Energie) and the xframe backend (https://backend.example, https://app-backend.example,
// https://www.app-backend.example in 003_xframe). Works on seed.json; changes live in memory for the run.
// Start: dotnet run --project stubs/Backend [-- --urls http://127.0.0.1:5080] [--xframe-https]
// (--xframe-https also serves 127.0.0.1:443 with the certificate made by setup-hosts.sh).
using System.Globalization;
using System.IO.Compression;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

var db = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")));
var certDir = Environment.GetEnvironmentVariable("GALRAVEL_CERTS") ?? "/var/tmp/galravel-certs";
var https = args.Contains("--xframe-https");
var builder = WebApplication.CreateBuilder(args.Where(a => a != "--xframe-https").ToArray());
builder.WebHost.UseUrls((builder.Configuration["urls"] ?? "http://127.0.0.1:5080") + (https ? ";https://127.0.0.1:443" : ""));
if (https)
{
	builder.Configuration["Kestrel:Certificates:Default:Path"] = Path.Combine(certDir, "server.crt");
	builder.Configuration["Kestrel:Certificates:Default:KeyPath"] = Path.Combine(certDir, "server.key");
}
var app = builder.Build();
var inv = CultureInfo.InvariantCulture;
var nextId = 1000;

JArray A(string key) => (JArray)db[key];
IEnumerable<JObject> Rows(string key) => A(key).Children<JObject>();
long Now() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
IResult Json(object o) => Results.Text(JsonConvert.SerializeObject(o), "application/json; charset=utf-8");
async Task<JToken> Body(HttpRequest r)
{
	try { return JToken.Parse(await new StreamReader(r.Body).ReadToEndAsync()); }
	catch (JsonReaderException) { return JValue.CreateNull(); }
}
string Q(HttpContext c, string key) => c.Request.Query[key].ToString();
JObject Kunde(string nr) => Rows("anschlussnutzer").FirstOrDefault(k => (string)k["kundennummer"] == nr);
bool VersorgerOk(HttpContext c) => Q(c, "versorgerId") == (string)db["versorger"]["id"];
// Supplier id, customer number and password from the query; null when any of them does not match.
JObject Anmelden(HttpContext c, string user = "username", string pass = "passwort")
{
	var k = Kunde(Q(c, user));
	return VersorgerOk(c) && k != null && (string)k["passwort"] == Q(c, pass) ? k : null;
}
JObject Vertrag(JObject k, string nr) => Rows("vertraege").FirstOrDefault(v => (string)v["vertragsnummer"] == nr && (k == null || (string)v["kundennummer"] == (string)k["kundennummer"]));
JObject MeinVertrag(HttpContext c) => Anmelden(c) is { } k ? Vertrag(k, Q(c, "vertragId")) : null;
IEnumerable<JObject> Staende(string vertrag) => Rows("ablesungen").Where(a => (string)a["vertragsId"] == vertrag).OrderBy(a => (long)a["ablesedatum"]);
bool Offen(JToken bis) => bis == null || bis.Type == JTokenType.Null || (long)bis > Now();

// The customer as AnschlussnutzerDto: no passwords, current and future billing addresses and bank accounts by validity.
JObject KundeDto(JObject k)
{
	var o = (JObject)k.DeepClone();
	o.Remove("passwort");
	o.Remove("initialpasswort");
	o["energieversorger"] = db["versorger"];
	foreach (var (liste, name) in new[] { ("rechnungsadressen", "Rechnungsadresse"), ("bankverbindungen", "Bankverbindung") })
	{
		var rows = o[liste].Children<JObject>().ToList();
		o["aktuelle" + name] = rows.LastOrDefault(x => (long)x["gueltigVon"] <= Now() && Offen(x["gueltigBis"]));
		o["zukuenftige" + name + (name == "Rechnungsadresse" ? "n" : "en")] = new JArray(rows.Where(x => (long)x["gueltigVon"] > Now()));
	}
	return o;
}

// A contract with the current billing address and bank account of the customer (as KundeDto) as one line of text each.
string Zeile(string sep, params JToken[] t) => string.Join(sep, t.Select(x => (string)x).Where(x => !string.IsNullOrWhiteSpace(x)));
JObject VertragDto(JObject v, JObject dto)
{
	var o = (JObject)v.DeepClone();
	if (dto["aktuelleRechnungsadresse"] is JObject r && r["adresse"] is JObject a)
		o["aktuelleRechnungsadresse"] = Zeile(", ", Zeile(" ", r["firma"], r["anrede"], r["titel"], r["vorname"], r["nachname"]),
			Zeile(" ", a["postfach"]) is { Length: > 0 } pf ? "Postfach " + pf : Zeile(" ", a["strasse"], (string)a["hausnummer"] + (string)a["zusatz"]), Zeile(" ", a["plz"], a["ort"]));
	if (dto["aktuelleBankverbindung"] is JObject b)
		o["aktuelleBankverbindung"] = Zeile(", ", "IBAN " + b["iban"], (b["bank"] as JObject)?["name"], b["kontoinhaber"]);
	return o;
}

// A new billing address or bank account: valid from gueltigVon (default now), ends the open ones at that time.
JArray Neu(JObject k, string liste, JObject e)
{
	var von = (long?)e["gueltigVon"] ?? Now();
	foreach (var x in k[liste].Children<JObject>().Where(x => Offen(x["gueltigBis"]) && (long)x["gueltigVon"] < von))
		x["gueltigBis"] = von;
	e["id"] = ++nextId;
	e["gueltigVon"] = von;
	((JArray)k[liste]).Add(e);
	return (JArray)k[liste];
}

// ISO 13616: country letters, check digits, BBAN; mod 97 of the rearranged number is 1. German IBANs have 22 chars.
bool IbanOk(string iban)
{
	if (iban.Length < 15 || iban.Length > 34 || (iban.StartsWith("DE") && iban.Length != 22) || !iban.All(ch => char.IsAsciiLetterUpper(ch) || char.IsAsciiDigit(ch))
		|| !char.IsAsciiLetter(iban[0]) || !char.IsAsciiLetter(iban[1]) || !char.IsAsciiDigit(iban[2]) || !char.IsAsciiDigit(iban[3]))
		return false;
	var rest = 0;
	foreach (var ch in iban[4..] + iban[..4])
		foreach (var d in char.IsAsciiDigit(ch) ? ch.ToString() : (ch - 'A' + 10).ToString())
			rest = (rest * 10 + d - '0') % 97;
	return rest == 1;
}
string Iban(string s) => (s ?? "").Replace(" ", "").ToUpperInvariant();
JToken Bank(string iban) => iban.StartsWith("DE") ? Rows("banken").FirstOrDefault(b => (string)b["blz"] == iban[4..12]) : null;
long? Kontonummer(string iban) => iban.StartsWith("DE") ? long.Parse(iban[12..]) : null;
foreach (var bv in Rows("anschlussnutzer").SelectMany(k => k["bankverbindungen"].Children<JObject>()))
	bv["bank"] = Bank((string)bv["iban"]);

// Consumption between successive readings of each meter channel; the forecast is the contract's yearly forecast pro rata.
JArray Verbraeuche(JObject v) => new(Staende((string)v["vertragsnummer"]).GroupBy(a => (string)a["geraetenummer"] + (string)a["obiskanal"])
	.SelectMany(g => g.Zip(g.Skip(1), (a, b) => new JObject
	{
		["von"] = a["ablesedatum"], ["bis"] = b["ablesedatum"],
		["verbrauch"] = Math.Round((double)b["ablesewert"] - (double)a["ablesewert"], 3),
		["prognoseverbrauch"] = Math.Round((double)v["prognoseverbrauch"] * ((long)b["ablesedatum"] - (long)a["ablesedatum"]) / 864e5 / 365, 1),
		["zaehlerstand"] = new JObject { ["id"] = b["id"], ["ablesedatum"] = b["ablesedatum"], ["typ"] = "Ablesung", ["herkunft"] = b["herkunft"], ["ablesegrund"] = b["ablesegrund"] },
	})));

// Plausibility rule: a reading is plausible when its date lies after the meter channel's last reading, its value is
// not below that reading, and the daily use since then is at most 3x the average daily use of the earlier readings
// (first to last; with fewer than two readings the contract's yearly forecast / 365). No earlier reading: plausible.
JObject Pruefe(JObject v, JObject a)
{
	var frueher = Staende((string)v["vertragsnummer"]).Where(x => (string)x["geraetenummer"] == (string)a["geraetenummer"] && (string)x["obiskanal"] == (string)a["obiskanal"]).ToList();
	if (frueher.Count == 0)
		return new JObject { ["plausibel"] = true };
	double wert = (double)a["ablesewert"], letzter = (double)frueher[^1]["ablesewert"];
	long datum = (long)a["ablesedatum"], letztesDatum = (long)frueher[^1]["ablesedatum"];
	var tage = Math.Max(1, (datum - letztesDatum) / 864e5);
	var schnitt = frueher.Count > 1
		? (letzter - (double)frueher[0]["ablesewert"]) / Math.Max(1, (letztesDatum - (long)frueher[0]["ablesedatum"]) / 864e5)
		: (double)v["prognoseverbrauch"] / 365;
	var bis = letzter + 3 * schnitt * tage;
	var fehler = datum <= letztesDatum ? "Das Ablesedatum liegt nicht nach der letzten Ablesung."
		: wert < letzter ? "Der Zählerstand liegt unter dem letzten Zählerstand." : null;
	return new JObject
	{
		["plausibel"] = fehler == null && wert <= bis,
		["details"] = new JObject
		{
			["erwartetVon"] = letzter.ToString("0.###", inv), ["erwartetBis"] = bis.ToString("0.###", inv),
			["abweichungAN"] = schnitt > 0 ? ((wert - letzter) / tage / schnitt * 100 - 100).ToString("+0;-0;0", inv) + " %" : null,
			["allgemeinerFehler"] = fehler,
		},
	};
}

// The readings of a POST: the user's contract from the query, each reading for that contract and one of its meter channels.
async Task<(JObject v, List<JObject> list)> Ablesungen(HttpContext c)
{
	var v = MeinVertrag(c);
	var list = (await Body(c.Request)).Children<JObject>().ToList();
	var ok = v != null && list.Count > 0 && list.All(a => (string)a["vertragsId"] == (string)v["vertragsnummer"] && a["ablesewert"]?.Type is JTokenType.Float or JTokenType.Integer
		&& a["ablesedatum"]?.Type == JTokenType.Integer && Rows("zaehler").Any(z => (string)z["vertragsnummer"] == (string)v["vertragsnummer"]
		&& (string)z["geraetenummer"] == (string)a["geraetenummer"] && z["kanaele"].Any(k => (string)k["kanal"] == (string)a["obiskanal"])));
	return ok ? (v, list) : (null, null);
}

// A one-page PDF (Helvetica, WinAnsi) showing the given lines.
byte[] Pdf(IEnumerable<string> zeilen)
{
	var text = "BT /F1 12 Tf 16 TL 56 800 Td " + string.Concat(zeilen.Select(z => "(" + (z ?? "").Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") '\n")) + "ET";
	var objekte = new[] { "<< /Type /Catalog /Pages 2 0 R >>", "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
		"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
		"<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
		$"<< /Length {text.Length} >>\nstream\n{text}\nendstream" };
	var pdf = new StringBuilder("%PDF-1.4\n");
	var xref = new StringBuilder($"xref\n0 {objekte.Length + 1}\n0000000000 65535 f \n");
	for (var i = 0; i < objekte.Length; i++)
	{
		xref.Append($"{pdf.Length:D10} 00000 n \n");
		pdf.Append($"{i + 1} 0 obj\n{objekte[i]}\nendobj\n");
	}
	var start = pdf.Length;
	pdf.Append(xref).Append($"trailer\n<< /Size {objekte.Length + 1} /Root 1 0 R >>\nstartxref\n{start}\n%%EOF\n");
	return Encoding.Latin1.GetBytes(pdf.ToString());
}
string Datum(long ms) => DateTimeOffset.FromUnixTimeMilliseconds(ms).ToString("dd.MM.yyyy", inv);

// A greyscale PNG (8 bit, zlib-compressed rows, CRC-32 per chunk) drawn by grau(x, y).
byte[] Png(int w, int h, Func<int, int, byte> grau)
{
	var roh = new MemoryStream();
	for (var y = 0; y < h; y++)
	{
		roh.WriteByte(0);
		for (var x = 0; x < w; x++)
			roh.WriteByte(grau(x, y));
	}
	var z = new MemoryStream();
	using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true))
		roh.WriteTo(zs);
	var png = new MemoryStream();
	png.Write([137, 80, 78, 71, 13, 10, 26, 10]);
	byte[] BE(int n) => [(byte)(n >> 24), (byte)(n >> 16), (byte)(n >> 8), (byte)n];
	void Chunk(string typ, byte[] daten)
	{
		var td = Encoding.ASCII.GetBytes(typ).Concat(daten).ToArray();
		var crc = 0xFFFFFFFFu;
		foreach (var b in td)
		{
			crc ^= b;
			for (var k = 0; k < 8; k++)
				crc = (crc >> 1) ^ (0xEDB88320u & (0u - (crc & 1)));
		}
		png.Write(BE(daten.Length));
		png.Write(td);
		png.Write(BE((int)~crc));
	}
	Chunk("IHDR", [.. BE(w), .. BE(h), 8, 0, 0, 0, 0]);
	Chunk("IDAT", z.ToArray());
	Chunk("IEND", []);
	return png.ToArray();
}

// Basic authentication of the portal API, checked when seed.json's auth has a user.
app.Use(async (c, next) =>
{
	var user = (string)db["auth"]?["user"];
	var xframe = c.Request.Path.StartsWithSegments("/api/xframe") || c.Request.Path.StartsWithSegments("/messe-framework");
	if (!xframe && !string.IsNullOrEmpty(user) && c.Request.Headers.Authorization != "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + db["auth"]["password"])))
	{
		c.Response.Headers.WWWAuthenticate = "Basic realm=\"portal\"";
		c.Response.StatusCode = 401;
		return;
	}
	await next();
});

app.MapGet("/anschlussnutzer/login", (HttpContext c) => Anmelden(c, "user") is { } k ? Json(KundeDto(k)) : Results.StatusCode(403));
app.MapGet("/anschlussnutzer/dokumente", (HttpContext c) => VersorgerOk(c) && Kunde(Q(c, "anschlussnutzerId")) != null
	? Json(Rows("dokumente").Where(d => (string)d["kundennummer"] == Q(c, "anschlussnutzerId")).OrderByDescending(d => (long?)d["erstellt"])) : Results.NotFound());
app.MapPost("/anschlussnutzer/sendeKontaktanfrage", async (HttpContext c) =>
{
	var k = Anmelden(c);
	var data = c.Request.HasFormContentType ? (await c.Request.ReadFormAsync())["data"].ToString() : "";
	var anfrage = data.StartsWith('{') ? JObject.Parse(data) : null;
	if (k == null || anfrage == null || (string)anfrage["anschlussnutzerId"] != (string)k["kundennummer"]
		|| string.IsNullOrWhiteSpace((string)anfrage["betreff"]) || string.IsNullOrWhiteSpace((string)anfrage["kontaktanfrage"]))
		return Results.BadRequest();
	anfrage["eingang"] = Now();
	A("kontaktanfragen").Add(anfrage);
	return Results.NoContent();
});
app.MapPost("/anschlussnutzer/aktualisiereStammdaten", async (HttpContext c) =>
{
	if (Anmelden(c) is not { } k || await Body(c.Request) is not JObject daten)
		return Results.BadRequest();
	foreach (var p in daten.Properties().Where(p => new[] { "anrede", "titel", "vorname", "nachname", "firma", "festnetz", "mobil", "email", "fax" }.Contains(p.Name)))
		k[p.Name] = p.Value;
	return Json(KundeDto(k));
});
app.MapPost("/anschlussnutzer/aktualisierePasswort", (HttpContext c) =>
{
	if (Anmelden(c, "username", "passwortAlt") is not { } k)
		return Results.StatusCode(403);
	if (string.IsNullOrEmpty(Q(c, "passwortNeu")))
		return Results.BadRequest();
	k["passwort"] = Q(c, "passwortNeu");
	k["passwortGeaendert"] = Now();
	return Results.NoContent();
});

app.MapGet("/vertrag/get", (HttpContext c) => Kunde(Q(c, "anschlussnutzerId")) is { } k && KundeDto(k) is var dto
	? Json(Rows("vertraege").Where(v => (string)v["kundennummer"] == (string)k["kundennummer"]).Select(v => VertragDto(v, dto))) : Results.NotFound());
app.MapGet("/vertrag/geraete", (HttpContext c) => Vertrag(null, Q(c, "vertragId")) is { } v
	? Json(Rows("zaehler").Where(z => (string)z["vertragsnummer"] == (string)v["vertragsnummer"])) : Results.NotFound());
app.MapGet("/vertrag/verbraeuche", (HttpContext c) => Vertrag(null, Q(c, "vertragId")) is { } v ? Json(Verbraeuche(v)) : Results.NotFound());

app.MapGet("/ablesung/zaehlerstaende", (HttpContext c) => Vertrag(null, Q(c, "vertragId")) is { } v ? Json(Staende((string)v["vertragsnummer"])) : Results.NotFound());
app.MapPost("/ablesung/plausibilisiereAblesung", async (HttpContext c) =>
{
	var (v, list) = await Ablesungen(c);
	if (v == null)
		return Results.BadRequest();
	var ergebnisse = list.Select(a => Pruefe(v, a)).ToList();
	return Json(ergebnisse.FirstOrDefault(e => !(bool)e["plausibel"]) ?? ergebnisse[0]);
});
app.MapPost("/ablesung/uebermittleAblesung", async (HttpContext c) =>
{
	var (v, list) = await Ablesungen(c);
	if (v == null)
		return Results.BadRequest();
	foreach (var a in list)
		A("ablesungen").Add(new JObject { ["id"] = (++nextId).ToString(), ["vertragsId"] = v["vertragsnummer"], ["geraetenummer"] = a["geraetenummer"],
			["obiskanal"] = a["obiskanal"], ["ablesewert"] = a["ablesewert"], ["ablesedatum"] = a["ablesedatum"], ["herkunft"] = "Kunde", ["ablesegrund"] = "Selbstablesung" });
	return Results.NoContent();
});
app.MapPost("/ablesung/uebermittleZaehlerstandsbild", async (HttpContext c) =>
{
	var v = MeinVertrag(c);
	var bild = await Body(c.Request) as JObject;
	var bytes = new byte[((string)bild?["imageBase64"] ?? "").Length];
	if (v == null || bild == null || bild["date"]?.Type != JTokenType.Integer || !Convert.TryFromBase64String((string)bild["imageBase64"], bytes, out var n) || n == 0)
		return Results.BadRequest();
	A("zaehlerstandsbilder").Add(new JObject { ["vertragId"] = v["vertragsnummer"], ["date"] = bild["date"], ["bytes"] = n, ["imageBase64"] = bild["imageBase64"] });
	return Results.NoContent();
});

app.MapGet("/dokumente/get", (HttpContext c) => Anmelden(c) is { } k && Rows("dokumente").FirstOrDefault(d => (string)d["id"] == Q(c, "id") && (string)d["kundennummer"] == (string)k["kundennummer"]) is { } d
	? Results.File(Pdf([(string)db["versorger"]["name"], "", (string)d["name"], (string)d["beschreibung"], "", "Kategorie: " + d["kategorie"], "Kundennummer: " + d["kundennummer"],
		"Vertragsnummer: " + d["vertragsnummer"], "Erstellt: " + (d["erstellt"]?.Type == JTokenType.Integer ? Datum((long)d["erstellt"]) : ""), "Dokument-Nr.: " + d["id"]]), "application/pdf", $"{d["id"]}.pdf")
	: Results.NotFound());

app.MapPost("/rechnungsadresse/aktualisiereRechnungsadresse", async (HttpContext c) =>
{
	var k = Anmelden(c);
	var e = await Body(c.Request) as JObject;
	var adr = e?["adresse"] as JObject;
	if (k == null || adr == null || string.IsNullOrWhiteSpace((string)adr["plz"]) || string.IsNullOrWhiteSpace((string)adr["ort"])
		|| string.IsNullOrWhiteSpace((string)adr["strasse"]) && string.IsNullOrWhiteSpace((string)adr["postfach"]))
		return Results.BadRequest();
	adr["id"] = ++nextId;
	return Json(Neu(k, "rechnungsadressen", e));
});

app.MapGet("/bankverbindung/pruefeBankverbindung", (HttpContext c) =>
{
	var iban = Iban(Q(c, "iban"));
	return Json(IbanOk(iban)
		? new JObject { ["pruefergebnis"] = "OK", ["bankverbindung"] = new JObject { ["iban"] = iban, ["kontonummer"] = Kontonummer(iban), ["bank"] = Bank(iban) } }
		: new JObject { ["pruefergebnis"] = "IBANUngueltig" });
});
app.MapPost("/bankverbindung/aktualisiereBankverbindung", async (HttpContext c) =>
{
	var k = Anmelden(c);
	var e = await Body(c.Request) as JObject;
	var iban = Iban((string)e?["iban"]);
	if (k == null || !IbanOk(iban) || string.IsNullOrWhiteSpace((string)e["kontoinhaber"]))
		return Results.BadRequest();
	e["iban"] = iban;
	e["kontonummer"] = Kontonummer(iban);
	e["bank"] = Bank(iban) ?? e["bank"];
	return Json(Neu(k, "bankverbindungen", e));
});

// xframe backend: every list answers the rows with a V above the version the caller sends, for the app and fair in the path.
JArray X(string key) => (JArray)db["xframe"][key];
JArray Delta(string key, int v, Func<JObject, bool> f) => new(X(key).Children<JObject>().Where(r => (int)r["V"] > v && f(r)));
JObject Messe(int app, int fair) => X("fairs").Children<JObject>().FirstOrDefault(f => (int)f["Id"] == fair && (int)f["IdApp"] == app);
IEnumerable<JObject> Aussteller(JObject f) => X("exhibitors").Children<JObject>().Where(e => (int)e["IdFair"] == (int)f["Id"] && (int)e["Deleted"] == 0);

app.MapPost("/api/xframe/app/{app:int}/{device}/{v:int}", (int app, int v) =>
{
	var apps = Delta("apps", v, a => (int)a["Id"] == app);
	return Json(new JObject { ["App"] = apps, ["Videos"] = new JArray(X("videos").Where(x => (string)x["IdApp"] == app.ToString() && (apps.Count > 0 || (int)x["Version"] > v)).OrderByDescending(x => (int)x["Version"])) });
});
app.MapGet("/api/xframe/v2/fairs/{app:int}", (int app, int? version) => Json(new JObject { ["Fairs"] = Delta("fairs", version ?? 0, f => (int)f["IdApp"] == app), ["News"] = new JArray() }));
app.MapGet("/api/xframe/news/{app:int}/{fair:int}/{v:int}", (int app, int fair, int v) => Messe(app, fair) != null
	? Json(new JObject { ["News"] = Delta("news", v, n => (int)n["IdFair"] == fair) }) : Results.NotFound());
app.MapPost("/api/xframe/events/{app:int}/{fair:int}/{device}/{v:int}", (int app, int fair, int v) => Messe(app, fair) != null
	? Json(new JObject { ["Events"] = Delta("events", v, e => (int)e["IdFair"] == fair) }) : Results.NotFound());
app.MapPost("/api/xframe/exhibitors/{app:int}/{fair:int}/{device}/{v:int}", (int app, int fair, int v) => Messe(app, fair) is { } f
	? Json(new JObject
	{
		["Categories"] = Delta("categories", v, k => (int)k["IdFair"] == fair), ["Exhibitors"] = Delta("exhibitors", v, e => (int)e["IdFair"] == fair),
		["Map"] = new JObject { ["Routen"] = Delta("routes", v, r => (int)r["IdFair"] == fair), ["AnnotationCenterLatitude"] = f["AnnotationCenterLatitude"], ["AnnotationCenterLongitude"] = f["AnnotationCenterLongitude"] },
	})
	: Results.NotFound());
app.MapPost("/api/xframe/exhibitor/rating/{app:int}/{fair:int}/{exhibitor:int}/{device}/{value:int}", (int app, int fair, int exhibitor, string device, int value) =>
{
	if (Messe(app, fair) is not { } f || !Aussteller(f).Any(e => (int)e["Id"] == exhibitor) || value < 0 || value > 5)
		return Results.BadRequest();
	var ratings = X("ratings");
	ratings.Children<JObject>().Where(r => (int)r["IdFair"] == fair && (int)r["IdExhibitor"] == exhibitor && (string)r["DeviceId"] == device).ToList().ForEach(r => r.Remove());
	ratings.Add(new JObject { ["IdApp"] = app, ["IdFair"] = fair, ["IdExhibitor"] = exhibitor, ["DeviceId"] = device, ["Rating"] = value });
	return Json(ratings.Last);
});
app.MapGet("/messe-framework/apns.php", (HttpContext c) =>
{
	var reg = new JObject(c.Request.Query.Select(p => new JProperty(p.Key, p.Value.ToString())));
	if (Q(c, "task") != "register" || !X("apps").Any(a => (string)a["Id"] == Q(c, "appid")) || string.IsNullOrEmpty(Q(c, "deviceuid")) || string.IsNullOrEmpty(Q(c, "devicetoken")))
		return Results.BadRequest();
	X("push").Children<JObject>().Where(r => (string)r["appid"] == Q(c, "appid") && (string)r["deviceuid"] == Q(c, "deviceuid")).ToList().ForEach(r => r.Remove());
	X("push").Add(reg);
	return Results.Text("OK");
});
// Fair plans: the PDF lists the fair's exhibitors with their stands, the PNG draws one stand per exhibitor.
app.MapGet("/messe-framework/app{app:int}/fairs/{fair:int}.pdf", (int app, int fair) => Messe(app, fair) is { } f
	? Results.File(Pdf(new[] { (string)f["Name"], (string)f["Location"], Datum((long)f["Date"] * 1000) + " - " + Datum((long)f["DateTo"] * 1000), "", "Standplan" }
		.Concat(Aussteller(f).Select(e => e["Name"] + ": " + (e["Contacts"].FirstOrDefault()?["Title"] ?? "Stand folgt")))), "application/pdf") : Results.NotFound());
app.MapGet("/messe-framework/app{app:int}/fairs/{fair:int}-standplan.png", (int app, int fair) =>
{
	if (Messe(app, fair) is not { } f)
		return Results.NotFound();
	var n = Math.Max(1, Aussteller(f).Count());
	return Results.File(Png(320, 200, (x, y) => (byte)(x < 4 || y < 4 || x > 315 || y > 195 ? 0
		: y > 60 && y < 140 && (x - 10) % (300 / n) > 8 && x > 10 && x < 310 ? 110 : 240)), "image/png");
});

app.Run();
