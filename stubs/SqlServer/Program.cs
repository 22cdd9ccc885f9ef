// Stand-in for SQL Server, which cannot run here: a small TDS 7.4 server for the library's own
// System.Data.SqlClient. It logs in to PostgreSQL with the user, password and database of the TDS
// login and hands every call on to it through Npgsql: an RPC to [dbo].[Name] runs
// SELECT * FROM name(param => value, ...), plain batches and sp_executesql run as they are, and
// SqlBulkCopy's metadata batch, "insert bulk" and bulk-load rows become INSERTs.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

// Accepts clients on the loopback address, one thread-pool task per connection. Each session reads
// whole TDS messages, dispatches them by message type and answers every one with a single
// tabular-response message. Its PostgreSQL connection, packet size and bulk-copy target table last
// for the connection.
Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
int port = int.Parse(Environment.GetEnvironmentVariable("TDS_PORT") ?? (args.Length > 0 ? args[0] : "1433"));
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}");
while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => new Sesja(client).Obsluz());
}

/// <summary>One client connection and the PostgreSQL connection opened for its login.</summary>
class Sesja
{
    const byte DONE = 0xFD, DONEPROC = 0xFE, DONEINPROC = 0xFF;
    const ushort DoneMore = 0x1, DoneError = 0x2, DoneCount = 0x10, DoneAttn = 0x20;
    // Polish_CI_AS: LCID 0x0415 (code page 1250), case-, kana- and width-insensitive.
    static readonly byte[] Collation = { 0x15, 0x04, 0xD0, 0x00, 0x00 };
    static readonly Encoding Cp1250 = Encoding.GetEncoding(1250);

    readonly TcpClient klient;
    readonly NetworkStream siec;
    NpgsqlConnection pg;
    int rozmiarPakietu = 4096;
    string tabelaBulk;

    public Sesja(TcpClient client) { klient = client; siec = client.GetStream(); }

    public void Obsluz()
    {
        try
        {
            while (true)
            {
                var (typ, dane) = CzytajKomunikat();
                if (dane == null) break;
                switch (typ)
                {
                    case 0x12: Wyslij(0x04, PreLogin()); break;
                    case 0x10: if (!Login(dane)) return; break;
                    case 0x01: Wyslij(0x04, Wsad(Encoding.Unicode.GetString(dane, PominNaglowki(dane), dane.Length - PominNaglowki(dane)))); break;
                    case 0x03: Wyslij(0x04, Rpc(dane)); break;
                    case 0x07: Wyslij(0x04, BulkLoad(dane)); break;
                    // An attention is only acknowledged with DONE_ATTN. SQL Server would cancel
                    // the running request, but here each request has already finished before the
                    // next message is read.
                    case 0x06: { var t = new Tokeny(); t.Done(DONE, DoneAttn, 0); Wyslij(0x04, t); break; }
                    default: { var t = new Tokeny(); t.Blad(50000, $"Unsupported TDS message type 0x{typ:X2}."); t.Done(DONE, DoneError, 0); Wyslij(0x04, t); break; }
                }
            }
        }
        catch (Exception ex) when (ex is IOException || ex is SocketException) { }
        finally { pg?.Dispose(); klient.Dispose(); }
    }

    #region Pakiety
    (byte, byte[]) CzytajKomunikat()
    {
        var calosc = new MemoryStream();
        byte typ = 0;
        while (true)
        {
            var naglowek = new byte[8];
            if (!CzytajDokladnie(naglowek)) return (0, null);
            typ = naglowek[0];
            int dlugosc = (naglowek[2] << 8) | naglowek[3];
            var tresc = new byte[dlugosc - 8];
            if (!CzytajDokladnie(tresc)) return (0, null);
            calosc.Write(tresc);
            if ((naglowek[1] & 0x01) != 0) return (typ, calosc.ToArray());
        }
    }

    bool CzytajDokladnie(byte[] bufor)
    {
        int przeczytane = 0;
        while (przeczytane < bufor.Length)
        {
            int n = siec.Read(bufor, przeczytane, bufor.Length - przeczytane);
            if (n == 0) return false;
            przeczytane += n;
        }
        return true;
    }

    void Wyslij(byte typ, Tokeny tokeny) => Wyslij(typ, tokeny.ToArray());

    void Wyslij(byte typ, byte[] dane)
    {
        int porcja = rozmiarPakietu - 8, id = 1, poz = 0;
        do
        {
            int n = Math.Min(porcja, dane.Length - poz);
            bool ostatni = poz + n >= dane.Length;
            var pakiet = new byte[n + 8];
            pakiet[0] = typ; pakiet[1] = (byte)(ostatni ? 1 : 0);
            pakiet[2] = (byte)((n + 8) >> 8); pakiet[3] = (byte)(n + 8);
            pakiet[6] = (byte)id++;
            Array.Copy(dane, poz, pakiet, 8, n);
            siec.Write(pakiet);
            poz += n;
        } while (poz < dane.Length);
    }

    static int PominNaglowki(byte[] dane) => BitConverter.ToInt32(dane, 0);
    #endregion

    #region Logowanie
    static byte[] PreLogin()
    {
        // VERSION, ENCRYPTION (not supported: no TLS on the TDS stream), INSTOPT, THREADID, MARS.
        byte[][] opcje = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
        var ms = new MemoryStream();
        int poz = opcje.Length * 5 + 1;
        for (int i = 0; i < opcje.Length; i++)
        {
            ms.WriteByte((byte)i); ms.WriteByte((byte)(poz >> 8)); ms.WriteByte((byte)poz);
            ms.WriteByte(0); ms.WriteByte((byte)opcje[i].Length);
            poz += opcje[i].Length;
        }
        ms.WriteByte(0xFF);
        foreach (var o in opcje) ms.Write(o);
        return ms.ToArray();
    }

    bool Login(byte[] d)
    {
        string Pole(int offset, bool haslo = false)
        {
            int poz = BitConverter.ToUInt16(d, offset), ile = BitConverter.ToUInt16(d, offset + 2) * 2;
            var b = new byte[ile];
            Array.Copy(d, poz, b, 0, ile);
            if (haslo)
                for (int i = 0; i < b.Length; i++) { int x = b[i] ^ 0xA5; b[i] = (byte)(((x << 4) | (x >> 4)) & 0xFF); }
            return Encoding.Unicode.GetString(b);
        }
        int zadanyPakiet = BitConverter.ToInt32(d, 8);
        string uzytkownik = Pole(40), haslo = Pole(44, true), baza = Pole(68);
        var t = new Tokeny();
        try
        {
            var csb = new NpgsqlConnectionStringBuilder(Environment.GetEnvironmentVariable("POCZTA_PG") ?? "Host=localhost;Port=5432")
            {
                Username = uzytkownik, Password = haslo, Database = baza, Pooling = false, Timezone = TimeZoneInfo.Local.Id
            };
            pg = new NpgsqlConnection(csb.ConnectionString);
            pg.Open();
        }
        catch (Exception ex)
        {
            t.Blad(18456, $"Login failed for user '{uzytkownik}'. {ex.Message}", 14);
            t.Done(DONE, DoneError, 0);
            Wyslij(0x04, t);
            return false;
        }
        if (zadanyPakiet >= 512 && zadanyPakiet <= 32767) rozmiarPakietu = zadanyPakiet;
        t.EnvChange(1, baza, "master");
        t.EnvChangeBytes(7, Collation);
        t.EnvChange(2, "us_english", "");
        t.EnvChange(4, rozmiarPakietu.ToString(), "4096");
        var ack = new Tokeny();
        ack.B(1); ack.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 }); ack.BVarChar("Microsoft SQL Server"); ack.Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
        t.B(0xAD); t.U16((ushort)ack.Length); t.Bytes(ack.ToArray());
        t.Done(DONE, 0, 0);
        Wyslij(0x04, t);
        return true;
    }
    #endregion

    #region Wsady i RPC
    static readonly Regex MetadaneBulk = new(@"^\s*select\s+@@trancount\s*;\s*SET\s+FMTONLY\s+ON\s+select\s+\*\s+from\s+(?<t>[^\s;]+)", RegexOptions.IgnoreCase);
    static readonly Regex InsertBulk = new(@"^\s*insert\s+bulk\s+(?<t>[^\s(]+)", RegexOptions.IgnoreCase);

    static string NazwaPg(string nazwa)
    {
        var czesci = nazwa.Split('.').Select(c => c.Trim().Trim('[', ']')).Where(c => c.Length > 0).ToList();
        if (czesci.Count > 1 && czesci[0].Equals("dbo", StringComparison.OrdinalIgnoreCase)) czesci.RemoveAt(0);
        return string.Join(".", czesci).ToLowerInvariant();
    }

    byte[] Wsad(string sql)
    {
        var t = new Tokeny();
        try
        {
            Match m;
            if ((m = MetadaneBulk.Match(sql)).Success)
                MetadaneTabeli(t, Tabela(m.Groups["t"].Value));
            else if ((m = InsertBulk.Match(sql)).Success)
            {
                tabelaBulk = Tabela(m.Groups["t"].Value);
                t.Done(DONE, 0, 0);
            }
            else
            {
                using var cmd = new NpgsqlCommand(sql, pg);
                Wyniki(t, cmd, DONE);
                t.Done(DONE, 0, 0);
            }
        }
        catch (Exception ex) when (ex is NpgsqlException || ex is InvalidOperationException || ex is FormatException)
        {
            t = Tokeny.BladSql(ex.Message, DONE);
        }
        return t.ToArray();
    }

    /// <summary>A table named as SQL Server would find it: case-insensitively, quoted for PostgreSQL.</summary>
    string Tabela(string nazwa)
    {
        using var cmd = new NpgsqlCommand("SELECT quote_ident(relname) FROM pg_class WHERE lower(relname) = @n AND relkind IN ('r', 'v', 'p') AND pg_table_is_visible(oid)", pg);
        cmd.Parameters.AddWithValue("n", NazwaPg(nazwa));
        return cmd.ExecuteScalar() as string ?? NazwaPg(nazwa);
    }

    /// <summary>SqlBulkCopy's metadata batch: @@trancount, the table's columns, one collation row a column.</summary>
    void MetadaneTabeli(Tokeny t, string tabela)
    {
        // @@trancount is always 0 here, unlike SQL Server, which reports the session's open
        // transaction count.
        using (var cmd = new NpgsqlCommand("SELECT 0::int4 AS trancount", pg)) Wyniki(t, cmd, DONE);
        int kolumn;
        using (var cmd = new NpgsqlCommand($"SELECT * FROM {tabela} LIMIT 0", pg))
        {
            using var r = cmd.ExecuteReader();
            kolumn = r.FieldCount;
            t.Metadane(r);
            t.Done(DONE, DoneMore | DoneCount, 0);
        }
        // Every column gets an empty name and a NULL collation, unlike SQL Server, which returns
        // each column's real collation.
        using (var cmd = new NpgsqlCommand("SELECT i::int4 AS colid, ''::text AS name, NULL::int4 AS tds_collation, NULL::text AS collation_name FROM generate_series(1, @n) i", pg))
        {
            cmd.Parameters.AddWithValue("n", kolumn);
            Wyniki(t, cmd, DONE);
        }
        t.Done(DONE, 0, 0);
    }

    byte[] Rpc(byte[] d)
    {
        var c = new Czytnik(d, PominNaglowki(d));
        int dlugoscNazwy = c.U16();
        string nazwa;
        if (dlugoscNazwy == 0xFFFF) nazwa = c.U16() == 10 ? "sp_executesql" : "?";
        else nazwa = c.Tekst(dlugoscNazwy);
        c.U16(); // opcje
        var parametry = new List<(string nazwa, NpgsqlDbType typ, object wartosc)>();
        while (!c.Koniec)
        {
            string p = c.Tekst(c.B()).TrimStart('@').ToLowerInvariant();
            byte status = c.B();
            var typ = c.TypInfo();
            object wartosc = c.Wartosc(typ);
            // Parameters flagged as taking their default are dropped, so the PostgreSQL function's
            // own default applies. Output parameters are passed as inputs and get no RETURNVALUE
            // token, unlike SQL Server.
            if ((status & 0x02) == 0) parametry.Add((p, typ.Pg, wartosc));
        }

        var t = new Tokeny();
        try
        {
            using var cmd = new NpgsqlCommand { Connection = pg };
            if (nazwa == "sp_executesql")
            {
                cmd.CommandText = (string)parametry[0].wartosc;
                parametry.RemoveRange(0, Math.Min(2, parametry.Count));
            }
            else
                cmd.CommandText = $"SELECT * FROM {NazwaPg(nazwa)}({string.Join(", ", parametry.Select(p => $"{p.nazwa} => @{p.nazwa}"))})";
            foreach (var p in parametry)
                cmd.Parameters.Add(new NpgsqlParameter(p.nazwa, p.typ) { Value = p.wartosc ?? DBNull.Value });
            Wyniki(t, cmd, DONEINPROC);
            // The return status is always 0, unlike SQL Server, which sends the procedure's RETURN
            // value.
            t.B(0x79); t.I32(0);
            t.Done(DONEPROC, 0, 0);
        }
        catch (Exception ex) when (ex is NpgsqlException || ex is InvalidOperationException || ex is FormatException)
        {
            t = Tokeny.BladSql(ex.Message, DONEPROC);
        }
        return t.ToArray();
    }

    /// <summary>Sends every result set of the command; a function returning void sends none.</summary>
    static void Wyniki(Tokeny t, NpgsqlCommand cmd, byte done)
    {
        using var r = cmd.ExecuteReader();
        do
        {
            if (r.FieldCount == 0) { t.Done(done, DoneMore | DoneCount, r.RecordsAffected < 0 ? 0 : r.RecordsAffected); continue; }
            if (r.FieldCount == 1 && r.GetDataTypeName(0) == "void") { while (r.Read()) { } continue; }
            t.Metadane(r);
            long wierszy = 0;
            while (r.Read()) { t.Wiersz(r); wierszy++; }
            t.Done(done, DoneMore | DoneCount, wierszy);
        } while (r.NextResult());
    }

    /// <summary>The rows SqlBulkCopy sends after "insert bulk", inserted into that table.</summary>
    byte[] BulkLoad(byte[] d)
    {
        var t = new Tokeny();
        try
        {
            var c = new Czytnik(d, 0);
            if (c.B() != 0x81) throw new FormatException("Bulk load without column metadata.");
            int ile = c.U16();
            var kolumny = new List<(string nazwa, Typ typ)>();
            for (int i = 0; i < ile; i++)
            {
                c.I32(); c.U16();
                var typ = c.TypInfo();
                kolumny.Add(("\"" + c.Tekst(c.B()).Replace("\"", "") + "\"", typ));
            }
            long wierszy = 0;
            // Each row becomes its own INSERT with no enclosing transaction. The options in the
            // "insert bulk" text are ignored, and rows inserted before a failing one stay.
            string sql = $"INSERT INTO {tabelaBulk} ({string.Join(", ", kolumny.Select(k => k.nazwa))}) VALUES ({string.Join(", ", kolumny.Select((k, i) => "@p" + i))})";
            while (!c.Koniec && c.Zajrzyj() == 0xD1)
            {
                c.B();
                using var cmd = new NpgsqlCommand(sql, pg);
                for (int i = 0; i < kolumny.Count; i++)
                    cmd.Parameters.Add(new NpgsqlParameter("p" + i, kolumny[i].typ.Pg) { Value = c.Wartosc(kolumny[i].typ) ?? DBNull.Value });
                cmd.ExecuteNonQuery();
                wierszy++;
            }
            t.Done(DONE, DoneCount, wierszy);
        }
        catch (Exception ex) when (ex is NpgsqlException || ex is FormatException)
        {
            t = Tokeny.BladSql(ex.Message, DONE);
        }
        return t.ToArray();
    }
    #endregion

    #region Typy
    /// <summary>A TDS TYPE_INFO as far as it matters here.</summary>
    internal record Typ(byte Kod, int Dlugosc, byte[] Kolacja)
    {
        public bool Plp => (Kod == 0xA7 || Kod == 0xE7 || Kod == 0xA5) && Dlugosc == 0xFFFF;
        public NpgsqlDbType Pg => Kod switch
        {
            0x26 or 0x38 or 0x34 or 0x30 => Dlugosc == 8 || Kod == 0x7F ? NpgsqlDbType.Bigint : NpgsqlDbType.Integer,
            0x7F => NpgsqlDbType.Bigint,
            0x68 or 0x32 => NpgsqlDbType.Boolean,
            0x6F or 0x3D or 0x3A => NpgsqlDbType.Timestamp,
            0x6D or 0x3E or 0x3B => NpgsqlDbType.Double,
            0xA5 or 0xAD or 0x22 => NpgsqlDbType.Bytea,
            _ => NpgsqlDbType.Text
        };
    }

    /// <summary>Reads TDS values from a message.</summary>
    class Czytnik(byte[] d, int poz)
    {
        public bool Koniec => poz >= d.Length;
        public byte Zajrzyj() => d[poz];
        public byte B() => d[poz++];
        public ushort U16() { var v = BitConverter.ToUInt16(d, poz); poz += 2; return v; }
        public int I32() { var v = BitConverter.ToInt32(d, poz); poz += 4; return v; }
        public byte[] Bajty(int n) { var b = new byte[n]; Array.Copy(d, poz, b, 0, n); poz += n; return b; }
        public string Tekst(int znakow) => Encoding.Unicode.GetString(Bajty(znakow * 2));

        public Typ TypInfo()
        {
            byte kod = B();
            switch (kod)
            {
                case 0x26: case 0x68: case 0x6F: case 0x6D: case 0x6A: case 0x6C: case 0x6E:
                    return new Typ(kod, B(), null);
                case 0x30: return new Typ(kod, 1, null);
                case 0x32: return new Typ(kod, 1, null);
                case 0x34: return new Typ(kod, 2, null);
                case 0x38: return new Typ(kod, 4, null);
                case 0x7F: return new Typ(kod, 8, null);
                case 0x3D: case 0x3E: return new Typ(kod, 8, null);
                case 0xA7: case 0xAF: case 0xE7: case 0xEF: return new Typ(kod, U16(), Bajty(5));
                case 0xA5: case 0xAD: return new Typ(kod, U16(), null);
                case 0x23: case 0x63: { int n = I32(); return new Typ(kod, n, Bajty(5)); }
                case 0x22: return new Typ(kod, I32(), null);
                default: throw new FormatException($"Unsupported TDS type 0x{kod:X2}.");
            }
        }

        byte[] Plp()
        {
            ulong dlugosc = BitConverter.ToUInt64(d, poz); poz += 8;
            if (dlugosc == ulong.MaxValue) return null;
            var ms = new MemoryStream();
            int kawalek;
            while ((kawalek = I32()) != 0) ms.Write(Bajty(kawalek));
            return ms.ToArray();
        }

        static DateTime DataSql(int dni, uint ticks) => new DateTime(1900, 1, 1).AddDays(dni).AddMilliseconds(Math.Round(ticks * 10 / 3.0));

        public object Wartosc(Typ t)
        {
            switch (t.Kod)
            {
                case 0x26: case 0x68: case 0x6F: case 0x6D:
                {
                    int n = B();
                    if (n == 0) return null;
                    var b = Bajty(n);
                    return t.Kod switch
                    {
                        0x26 => n == 8 ? BitConverter.ToInt64(b) : n == 4 ? BitConverter.ToInt32(b) : n == 2 ? BitConverter.ToInt16(b) : b[0],
                        0x68 => b[0] != 0,
                        0x6F => n == 8 ? DataSql(BitConverter.ToInt32(b), BitConverter.ToUInt32(b, 4)) : new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b)).AddMinutes(BitConverter.ToUInt16(b, 2)),
                        _ => n == 8 ? BitConverter.ToDouble(b) : (double)BitConverter.ToSingle(b)
                    };
                }
                case 0x30: return (int)B();
                case 0x32: return B() != 0;
                case 0x34: return (int)BitConverter.ToInt16(Bajty(2));
                case 0x38: return I32();
                case 0x7F: return BitConverter.ToInt64(Bajty(8));
                case 0x3D: { var b = Bajty(8); return DataSql(BitConverter.ToInt32(b), BitConverter.ToUInt32(b, 4)); }
                case 0x3E: return BitConverter.ToDouble(Bajty(8));
                case 0xA7: case 0xAF: case 0xE7: case 0xEF: case 0xA5: case 0xAD:
                {
                    byte[] b;
                    if (t.Plp) b = Plp();
                    else { int n = U16(); b = n == 0xFFFF ? null : Bajty(n); }
                    return b == null ? null : Tekst(t, b);
                }
                case 0x23: case 0x63: case 0x22:
                {
                    int n = I32();
                    return n == -1 ? null : Tekst(t, Bajty(n));
                }
            }
            throw new FormatException($"Unsupported TDS type 0x{t.Kod:X2}.");
        }

        static object Tekst(Typ t, byte[] b) => t.Kod switch
        {
            0xE7 or 0xEF or 0x63 => Encoding.Unicode.GetString(b),
            0xA5 or 0xAD or 0x22 => b,
            _ => Cp1250.GetString(b)
        };
    }

    /// <summary>Builds the response token stream.</summary>
    class Tokeny
    {
        readonly MemoryStream ms = new();
        public int Length => (int)ms.Length;
        public byte[] ToArray() => ms.ToArray();
        public void B(byte b) => ms.WriteByte(b);
        public void Bytes(byte[] b) => ms.Write(b);
        public void U16(ushort v) => ms.Write(BitConverter.GetBytes(v));
        public void I32(int v) => ms.Write(BitConverter.GetBytes(v));
        public void I64(long v) => ms.Write(BitConverter.GetBytes(v));
        public void BVarChar(string s) { B((byte)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        public void UsVarChar(string s) { U16((ushort)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

        public void Done(byte token, ushort status, long count) { B(token); U16(status); U16(0); I64(count); }

        /// <summary>A response that is only the SQL error, ending the batch, RPC or bulk load.</summary>
        public static Tokeny BladSql(string tekst, byte done)
        {
            var t = new Tokeny();
            t.Blad(50000, tekst);
            t.Done(done, DoneError, 0);
            return t;
        }

        public void Blad(int numer, string tekst, byte klasa = 16)
        {
            var e = new Tokeny();
            e.I32(numer); e.B(1); e.B(klasa); e.UsVarChar(tekst.Length > 4000 ? tekst[..4000] : tekst); e.BVarChar("localhost"); e.BVarChar(""); e.I32(1);
            B(0xAA); U16((ushort)e.Length); Bytes(e.ToArray());
        }

        public void EnvChange(byte typ, string nowa, string stara)
        {
            var e = new Tokeny();
            e.B(typ); e.BVarChar(nowa); e.BVarChar(stara);
            B(0xE3); U16((ushort)e.Length); Bytes(e.ToArray());
        }

        public void EnvChangeBytes(byte typ, byte[] nowa)
        {
            B(0xE3); U16((ushort)(3 + nowa.Length)); B(typ); B((byte)nowa.Length); Bytes(nowa); B(0);
        }

        static char Rodzaj(Type t) =>
            t == typeof(int) || t == typeof(short) ? 'i' : t == typeof(long) ? 'l' : t == typeof(bool) ? 'b'
            : t == typeof(DateTime) ? 'd' : t == typeof(double) || t == typeof(float) || t == typeof(decimal) ? 'f' : 's';

        char[] rodzaje;

        public void Metadane(NpgsqlDataReader r)
        {
            rodzaje = new char[r.FieldCount];
            B(0x81); U16((ushort)r.FieldCount);
            for (int i = 0; i < r.FieldCount; i++)
            {
                rodzaje[i] = Rodzaj(r.GetFieldType(i));
                I32(0); U16(0x0001 | 0x0008);
                switch (rodzaje[i])
                {
                    case 'i': B(0x26); B(4); break;
                    case 'l': B(0x26); B(8); break;
                    case 'b': B(0x68); B(1); break;
                    case 'd': B(0x6F); B(8); break;
                    // Decimal columns are sent as float and lose exact precision, unlike SQL
                    // Server, which sends decimal. Any type not listed falls to nvarchar(max).
                    case 'f': B(0x6D); B(8); break;
                    default: B(0xE7); U16(0xFFFF); Bytes(Collation); break;
                }
                BVarChar(r.GetName(i));
            }
        }

        public void Wiersz(NpgsqlDataReader r)
        {
            B(0xD1);
            for (int i = 0; i < r.FieldCount; i++)
            {
                object v = r.IsDBNull(i) ? null : r.GetValue(i);
                switch (rodzaje[i])
                {
                    case 'i': if (v == null) B(0); else { B(4); I32(Convert.ToInt32(v)); } break;
                    case 'l': if (v == null) B(0); else { B(8); I64(Convert.ToInt64(v)); } break;
                    case 'b': if (v == null) B(0); else { B(1); B((byte)((bool)v ? 1 : 0)); } break;
                    case 'f': if (v == null) B(0); else { B(8); Bytes(BitConverter.GetBytes(Convert.ToDouble(v))); } break;
                    case 'd':
                        if (v == null) B(0);
                        else
                        {
                            var dt = (DateTime)v;
                            var od = dt - new DateTime(1900, 1, 1);
                            B(8); I32(od.Days); I32((int)Math.Round((dt.TimeOfDay.TotalMilliseconds) * 3 / 10.0));
                        }
                        break;
                    default:
                        if (v == null) I64(-1);
                        else
                        {
                            // Binary values are sent as Base64 text in an nvarchar column, unlike
                            // SQL Server, which sends varbinary bytes.
                            var b = Encoding.Unicode.GetBytes(v is byte[] bin ? Convert.ToBase64String(bin) : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
                            I64(b.Length);
                            if (b.Length > 0) { I32(b.Length); Bytes(b); }
                            I32(0);
                        }
                        break;
                }
            }
        }
    }
    #endregion
}
