/*
 * Calls SQL Server stored procedures for a mail client: account configuration, folders, emails and
 * their MIME text, categories, selections, signatures, address intersections and saved control
 * settings. Each method makes its own SqlConnection and stored-procedure SqlCommand, binds
 * parameters, sets Globalne.ConnectionString, opens, executes and closes, so no connection is
 * shared between calls. Many values come from the shared Globalne state (company, program, user,
 * configuration, folder, individual-account flag), which must be filled before these methods run.
 * Apart from the catch blocks in one DodajEmaila overload and in PoliczEmaile(int), database
 * errors reach the caller as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Data;

namespace PELSANIA.RALSAVEL.DMS.Library.Klasy
{
	/// <summary>
	/// Klasa zawiera metody obsługujące procedury wbudowane na serwerze SQL
	/// </summary>
    public static class ProceduryWbudowane
    {
		#region "Metody w procedurach wbudowanych na MS SQL"

		public static void ZapiszKonfiguracje(string strNazwaKonta,
													 string strAdresEmail,
													 string strNazwaUzytkownika,
													 string strHaslo,
													 int? iSmtpPort,
													 string strSmtp,
		                                             string strSSLSmtp,
		                                             int? iPop3Port,
													 string strPop3,
		                                             string strSSLPop3,
		                                             string strTypAutPop3,
		                                             string strTypAutSmtp,
													 bool bRodzajSerwera,
													 bool bKasujEmaile,
													 int iInterwal,
													 bool bOdbierz,
													 bool bKontoIndywiualne, 
		                                             int nr_skrzynki,
		                                             bool PotwierdzenieOdbioru
													)
		{
			// The connection is created with no connection string on purpose. The string is
			// assigned just before Open, after every parameter is bound. Open refuses to run until
			// ConnectionString is set, so the assignment must stay ahead of Open.
			using (SqlConnection SQLConnection = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("[dbo].[ZD_sp_Zapisz_Konfiguracje_Konta]", SQLConnection))
				{
					SQLCommand.CommandType = CommandType.StoredProcedure;

					SQLCommand.Parameters.Add("@NazwaKonta", SqlDbType.VarChar).Value = strNazwaKonta;
					SQLCommand.Parameters.Add("@AdresEmail", SqlDbType.VarChar).Value = strAdresEmail;
					SQLCommand.Parameters.Add("@Login", SqlDbType.VarChar).Value = strNazwaUzytkownika;
					// Only the result of PasswordCoder.Szyfruj reaches the @Haslo parameter. The
					// strHaslo argument itself is never bound.
					SQLCommand.Parameters.Add("@Haslo", SqlDbType.VarChar).Value = PasswordCoder.Szyfruj(strHaslo);
					// A null int? is assigned here as a plain null, not as DBNull.Value. SqlClient
					// does not send a plain null as SQL NULL, so for a null port the procedure
					// falls back on its own default for the parameter. The same applies to the
					// null strings on the lines that follow.
					SQLCommand.Parameters.Add("@SmtpPort", SqlDbType.Int).Value = iSmtpPort;
					SQLCommand.Parameters.Add("@Smtp", SqlDbType.VarChar).Value = strSmtp;
					SQLCommand.Parameters.Add("@SslSmtp", SqlDbType.VarChar).Value = strSSLSmtp;
                    SQLCommand.Parameters.Add("@Pop3Port", SqlDbType.Int).Value = iPop3Port;
					SQLCommand.Parameters.Add("@Pop3", SqlDbType.VarChar).Value = strPop3;
					SQLCommand.Parameters.Add("@SSLPop3", SqlDbType.VarChar).Value = strSSLPop3;
                    SQLCommand.Parameters.Add("@TypAutPop3", SqlDbType.VarChar).Value = strTypAutPop3;
                    SQLCommand.Parameters.Add("@TypAutSmtp", SqlDbType.VarChar).Value = strTypAutSmtp;
					// The flag bRodzajSerwera is bound to the bit parameter @Imap.
					SQLCommand.Parameters.Add("@Imap", SqlDbType.Bit).Value = bRodzajSerwera;
					SQLCommand.Parameters.Add("@IdFirmy", SqlDbType.Int).Value = Globalne.IdFirmy;

					// An individual account carries the current user's id. A shared account sends
					// SqlInt32.Null, which is a real SQL NULL and not an omitted parameter. The
					// same flag is sent again as @KontoIndywidualne further down.
					if (bKontoIndywiualne)
					{
                    SQLCommand.Parameters.Add("@IdUzytkownika", SqlDbType.Int).Value = Globalne.IdUzytkownika;
					}
					else
					{
                    SQLCommand.Parameters.Add("@IdUzytkownika", SqlDbType.Int).Value = System.Data.SqlTypes.SqlInt32.Null;
					}

					SQLCommand.Parameters.Add("@IdProgramu", SqlDbType.Int).Value = Globalne.IdProgramu;
                    SQLCommand.Parameters.Add("@KasujEmaile", SqlDbType.Bit).Value = bKasujEmaile;
					SQLCommand.Parameters.Add("@KontoIndywidualne", SqlDbType.Bit).Value = bKontoIndywiualne;
					SQLCommand.Parameters.Add("@Interwal", SqlDbType.Int).Value = iInterwal;
					SQLCommand.Parameters.Add("@Odbierz", SqlDbType.Bit).Value = bOdbierz;
                    SQLCommand.Parameters.Add("@nr_skrzynki", SqlDbType.Int).Value = 2;
                    SQLCommand.Parameters.Add("@PotwierdzenieOdbioru",SqlDbType.Bit).Value =PotwierdzenieOdbioru;

					SQLConnection.ConnectionString = Globalne.ConnectionString;
					// ExecuteNonQuery returns no result that is read here. A failure in Open or in
					// the procedure is thrown straight to the caller, and the using blocks still
					// dispose the command and the connection.
					SQLConnection.Open();
					SQLCommand.ExecuteNonQuery();
					SQLConnection.Close();
					SQLConnection.Dispose();
				}
			}
		}

		/// <summary>
		/// Stores one code/value pair under the configuration held in Globalne.IdKonfiguracji. The
		/// default-value parameter gets the same literal on every call, whatever the arguments are.
		/// </summary>
		public static void ZapiszKonfiguracjePoz(string strKod, string strWartosc)
		{
			using (SqlConnection SQLConnection = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("[dbo].[ZD_ZapiszKonfiguracjePoz]", SQLConnection))
				{
					SQLCommand.CommandType = CommandType.StoredProcedure;

                    // The configuration id is bound as VarChar, so the numeric id reaches the
                    // procedure as its text form. For example, 12 is sent as the string "12".
                    SQLCommand.Parameters.Add("@id_konfiguracji", SqlDbType.VarChar).Value = Globalne.IdKonfiguracji;
				    SQLCommand.Parameters.Add("@Kod", SqlDbType.VarChar).Value = strKod;
				    SQLCommand.Parameters.Add("@Wartosc", SqlDbType.VarChar).Value = strWartosc;
                    SQLCommand.Parameters.Add("@Wartosc_domyslna", SqlDbType.VarChar).Value = "";
				    SQLConnection.ConnectionString = Globalne.ConnectionString;
				    SQLConnection.Open();
				    SQLCommand.ExecuteNonQuery();
				    SQLConnection.Close();
				    SQLConnection.Dispose();
				}
			}
        }
		
		/// <summary>
		/// Reads folders with optional filters. A filter left null is sent as an explicit SQL NULL,
		/// so it is present in the call rather than missing. The result is a DataTable named
		/// "EmailFolder", holding whatever columns the procedure returns.
		/// </summary>
		public static DataTable PobierzFoldery (int? IdFirmy, int? IdProgramu, int? IdUzytkownika, int? IdKonfiguracji, bool FolderDomyslny)
		{
			using (SqlConnection SQLConnection = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("[dbo].[ZD_sp_Pobierz_Foldery]", SQLConnection))
				{
					DataTable dtDane = new DataTable("EmailFolder");
					SQLCommand.CommandType = CommandType.StoredProcedure;

					// For a null id, SqlInt32.Null is bound, which SqlClient sends as SQL NULL.
					// With a value, the int? unboxes to the int itself. For example, IdFirmy = 3
					// sends 3, and IdFirmy = null sends NULL.
					if (!IdFirmy.HasValue)
                        SQLCommand.Parameters.Add("@IdFirmy", SqlDbType.Int).Value = System.Data.SqlTypes.SqlInt32.Null;
					else
						SQLCommand.Parameters.Add("@IdFirmy", SqlDbType.Int).Value = IdFirmy;

					if (!IdProgramu.HasValue)
                        SQLCommand.Parameters.Add("@IdProgramu", SqlDbType.Int).Value = System.Data.SqlTypes.SqlInt32.Null;
					else
						SQLCommand.Parameters.Add("@IdProgramu", SqlDbType.Int).Value = IdProgramu;

					if (!IdUzytkownika.HasValue)
                        SQLCommand.Parameters.Add("@IdUzytkownika", SqlDbType.Int).Value = System.Data.SqlTypes.SqlInt32.Null;
					else
						SQLCommand.Parameters.Add("@IdUzytkownika", SqlDbType.Int).Value = IdUzytkownika;

					if (!IdKonfiguracji.HasValue)
                        SQLCommand.Parameters.Add("@IdKonfiguracji", SqlDbType.Int).Value = System.Data.SqlTypes.SqlInt32.Null;
					else
						SQLCommand.Parameters.Add("@IdKonfiguracji", SqlDbType.Int).Value = IdKonfiguracji;

					SQLCommand.Parameters.Add("@Domyslny", SqlDbType.Bit).Value = FolderDomyslny;

					// The IsNullable flags are set after all four parameters exist, because the
					// indexer looks a parameter up by name and would fail for a name that has not
					// been added yet.
					SQLCommand.Parameters["@IdFirmy"].IsNullable = true;
					SQLCommand.Parameters["@IdProgramu"].IsNullable = true;
					SQLCommand.Parameters["@IdUzytkownika"].IsNullable = true;
					SQLCommand.Parameters["@IdKonfiguracji"].IsNullable = true;

					SQLConnection.ConnectionString = Globalne.ConnectionString;
					SQLConnection.Open();
					// DataTable.Load reads the reader to its end before returning. Because of
					// that, closing the connection on the next line loses no rows.
					dtDane.Load(SQLCommand.ExecuteReader());
					SQLConnection.Close();
					SQLConnection.Dispose();

					return dtDane;
				}
			}
		}

        public static DataTable PobierzFoldery()
		{
			using (SqlConnection SQLConnection = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("[dbo].[ZD_sp_Pobierz_Foldery]", SQLConnection))
				{
					DataTable dtDane = new DataTable("EmailFolder");
					SQLCommand.CommandType = CommandType.StoredProcedure;

					SQLCommand.Parameters.Add("@IdFirmy", SqlDbType.Int).Value = Globalne.IdFirmy;
					SQLCommand.Parameters.Add("@IdUzytkownika", SqlDbType.Int).Value = Globalne.IdUzytkownika;
					SQLCommand.Parameters.Add("@IdProgramu", SqlDbType.Int).Value = Globalne.IdProgramu;
					SQLCommand.Parameters.Add("@IdKonfiguracji", SqlDbType.Int).Value = Globalne.IdKonfiguracji;

					SQLConnection.ConnectionString = Globalne.ConnectionString;
					SQLConnection.Open();
					dtDane.Load(SQLCommand.ExecuteReader());	
					SQLConnection.Close();
					SQLConnection.Dispose();

					return dtDane;
				}
			}
		}

        public static DataTable PobierzKonfiguracje(bool bKontoI)
		{
			using (SqlConnection SQLConnection = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("[dbo].[ZD_sp_Pobierz_Konfiguracje_Konta]", SQLConnection))
				{
					DataTable dtDane = new DataTable();
					SQLCommand.CommandType = CommandType.StoredProcedure;

					// Choosing NULL rather than leaving @IdUzytkownika out keeps the parameter
					// list the same in both branches. The IsNullable call further down names this
					// parameter, so it must exist on both paths.
					if (bKontoI)
                    SQLCommand.Parameters.Add("@IdUzytkownika", SqlDbType.Int).Value = Globalne.IdUzytkownika;
					else
                    SQLCommand.Parameters.Add("@IdUzytkownika", SqlDbType.Int).Value = System.Data.SqlTypes.SqlInt32.Null;

					SQLCommand.Parameters.Add("@IdProgramu", SqlDbType.Int).Value = Globalne.IdProgramu;
					SQLCommand.Parameters.Add("@IdFirmy", SqlDbType.Int).Value = Globalne.IdFirmy;
					SQLCommand.Parameters.Add("@KontoIndywidualne", SqlDbType.Bit).Value = bKontoI;
					SQLCommand.Parameters["@IdUzytkownika"].IsNullable = true;

					SQLConnection.ConnectionString = Globalne.ConnectionString;
					SQLConnection.Open();
					dtDane.Load(SQLCommand.ExecuteReader());
					SQLConnection.Close();
					SQLConnection.Dispose();

					return dtDane;
				}
			}
		}

		/// <summary>
		/// Reads the code/value items saved by ZapiszKonfiguracjePoz for the configuration in
		/// Globalne.IdKonfiguracji. Unlike that method, this one binds the id as Int.
		/// </summary>
		public static DataTable  PobierzKonfiguracjePoz()
			{
				using (SqlConnection SQLConnection = new SqlConnection())
				{
					using (SqlCommand SQLCommand = new SqlCommand("[dbo].[ZD_Pobierz_Konfiguracje_Poz]", SQLConnection))
					{
						DataTable dtDane = new DataTable();
					SQLCommand.CommandType = CommandType.StoredProcedure;

                    SQLCommand.Parameters.Add("@Id_konfiguracji", SqlDbType.Int).Value = Globalne.IdKonfiguracji;
					
					SQLConnection.ConnectionString = Globalne.ConnectionString;
					SQLConnection.Open();
					dtDane.Load(SQLCommand.ExecuteReader());
					SQLConnection.Close();
					SQLConnection.Dispose();

					return dtDane;
				}
			}
		}
		
		public static DataTable PobierzListeAdresowEMail()
		{
			using (SqlConnection SQLConnection = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("[dbo].[ZD_SP_POBIERZ_KSIAZKE_APLIKACJA]", SQLConnection))
				{
					DataTable dtDane = new DataTable();
					SQLCommand.CommandType = CommandType.StoredProcedure;

					SQLCommand.Parameters.Add("@PRGKOD", SqlDbType.Int).Value = Globalne.IdProgramu;
					SQLCommand.Parameters.Add("@ID_Firmy", SqlDbType.Int).Value = Globalne.IdFirmy;

					SQLConnection.ConnectionString = Globalne.ConnectionString;
					SQLConnection.Open();
					dtDane.Load(SQLCommand.ExecuteReader());
					SQLConnection.Close();
					SQLConnection.Dispose();

					return dtDane;
				}
			}
		}

		/// <summary>
		/// Takes no parameters, so the result depends only on the data on the server and not on the
		/// Globalne context.
		/// </summary>
		public static DataTable PobierzKategorie()
		{
			using (SqlConnection SQLConnection = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("[dbo].[ZD_sp_Pobierz_Kategorie]", SQLConnection))
				{
					DataTable dtDane = new DataTable();
					SQLCommand.CommandType = CommandType.StoredProcedure;

					SQLConnection.ConnectionString = Globalne.ConnectionString;
					SQLConnection.Open();
					dtDane.Load(SQLCommand.ExecuteReader());			
					SQLConnection.Close();
					SQLConnection.Dispose();

					return dtDane;
				}
			}
		}		
					
		/// <summary>
		/// Sets the category of a single email. The email id is taken from Globalne.Id, not from an
		/// argument. A null iIdKat is sent as SQL NULL.
		/// </summary>
		public static void ZmienKategorieEmaila(int? iIdKat)
		{
			using (SqlConnection SQLConnection = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("[dbo].[ZD_sp_Zapisz_Kategorie_Emaila]", SQLConnection))
				{
					DataTable dtDane = new DataTable();		
					
					// Both parameters are declared VarChar even though they carry numbers. The
					// values are converted to text when bound.
					SQLCommand.Parameters.Add("@IdEmail", SqlDbType.VarChar).Value = Globalne.Id;
					
					if (!iIdKat.HasValue)
                        SQLCommand.Parameters.Add("@IdKategoria", SqlDbType.VarChar).Value = System.Data.SqlTypes.SqlInt32.Null;
					else
						SQLCommand.Parameters.Add("@IdKategoria", SqlDbType.VarChar).Value = iIdKat;
					
					SQLCommand.CommandType = CommandType.StoredProcedure;

				SQLConnection.ConnectionString = Globalne.ConnectionString;
				SQLConnection.Open();
				dtDane.Load(SQLCommand.ExecuteReader());	
				SQLConnection.Close();
				SQLConnection.Dispose();
				}
			}
		}	
        
        /// <summary>
        /// Ustawia kategorię emailom zaznaczonym przez bieżącego użytkownika
        /// </summary>
        /// <param name="iIdKat">Identyfikator kategorii do zmiany</param>
        public static void ZmienKategorieEmaila(Dictionary<int, int> IdDict,int? iIdKat)
        {
            // The connection is opened before the command is built here, unlike most methods in
            // this class. The only values sent are the current user's id and the category. The
            // dictionary argument is not used in this body.
            using (SqlConnection SQLConnection = new SqlConnection())
            {
                SQLConnection.ConnectionString = Globalne.ConnectionString;
                SQLConnection.Open();
                    using (SqlCommand SQLCommand = new SqlCommand("[dbo].[ZD_sp_zapisz_kategorie_w_emailach]", SQLConnection))
                    {
                        // Only the current user's id identifies the affected emails here. The
                        // choice of emails is made by the procedure from that id.
                        SQLCommand.Parameters.Add("@IdUzytkownika", SqlDbType.VarChar).Value = Globalne.IdUzytkownika;

                        if (!iIdKat.HasValue)
                            SQLCommand.Parameters.Add("@IdKategoria", SqlDbType.VarChar).Value = System.Data.SqlTypes.SqlInt32.Null;
                        else
                            SQLCommand.Parameters.Add("@IdKategoria", SqlDbType.VarChar).Value = iIdKat;

                        SQLCommand.CommandType = CommandType.StoredProcedure;

                        // The command runs while the connection opened above is still open.
                        // Disposing the command at the end of the inner using does not close the
                        // connection.
                        SQLCommand.ExecuteNonQuery();
                    }
                SQLConnection.Close();
                SQLConnection.Dispose();
            }
        }

		/// <summary>
		/// Renames a category. The int id is bound as VarChar, so, for example, 7 arrives as the
		/// text "7".
		/// </summary>
		public static void ZmienNazweKategorii(int iIdKat, string strNazwa)
		{
			using (SqlConnection SQLConnection = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("[dbo].[ZD_sp_Zmien_Nazwe_Kategorii]", SQLConnection))
				{
					SQLCommand.Parameters.Add("@IdKategorii", SqlDbType.VarChar).Value = iIdKat;
					SQLCommand.Parameters.Add("@Nazwa", SqlDbType.VarChar).Value = strNazwa;
					SQLCommand.CommandType = CommandType.StoredProcedure;

					SQLConnection.ConnectionString = Globalne.ConnectionString;
					SQLConnection.Open();
					SQLCommand.ExecuteNonQuery();
					SQLConnection.Close();
					SQLConnection.Dispose();
				}
			}
		}
		
		/// <summary>
		/// Inserts a new email. Configuration, company, user and program come from Globalne. The
		/// first row's ID column of the procedure's result set is returned. The method gives null
		/// when the procedure returns no rows.
		/// </summary>
		public static int? DodajEmaila(string strEmailDo,
									  string strEmailDW,
									  string strEmailOd,
									  string strEmailUDW,
		                              string strTresc,
									  DateTime dData,
									  int iIleZalacznikow,
									  bool? bPotwierdzenieOdczytu,
									  string strPriorytet,
									  string strTemat,
									  string strEmailReplyTo,
									  string strEmailMessageId,
									  string strPop3UniqueId,
									  bool? bEmailPrzeczytany,
									  bool bEmailRoboczy,
									  bool bEmailWyslany,
		                              string strEmailMimeFormat,
		                              int iIDFolderu)
		{
			using (SqlConnection SQLConnection = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("[dbo].[ZD_sp_Dodaj_Email]", SQLConnection))
				{
					SQLCommand.CommandType = CommandType.StoredProcedure;

					SQLCommand.Parameters.Add("@Email_Do", SqlDbType.VarChar).Value = strEmailDo;
					SQLCommand.Parameters.Add("@Email_DW", SqlDbType.VarChar).Value = strEmailDW;
					// A null sender is turned into DBNull.Value, so it is stored as SQL NULL.
					// Neighbouring string parameters assigned a plain null are not sent as NULL.
					SQLCommand.Parameters.Add("@Email_Od", SqlDbType.VarChar).Value = ((strEmailOd != null) ? (object)strEmailOd : DBNull.Value);
					SQLCommand.Parameters.Add("@Email_UDW", SqlDbType.VarChar).Value = strEmailUDW;
                    
                    SQLCommand.Parameters.Add("@Tresc", SqlDbType.VarChar).Value = strTresc;
					
                    SQLCommand.Parameters.Add("@Data", SqlDbType.DateTime).Value = dData;
					SQLCommand.Parameters.Add("@Liczba_Zalacznikow", SqlDbType.Int).Value = iIleZalacznikow;
					// A null bool? for the read receipt is assigned as a plain null, not DBNull.
					// The same holds for @Email_Przeczytany.
					SQLCommand.Parameters.Add("@Potwierdzenie_Odczytu", SqlDbType.Bit).Value = bPotwierdzenieOdczytu;
					SQLCommand.Parameters.Add("@Priorytet", SqlDbType.VarChar).Value = strPriorytet;
					SQLCommand.Parameters.Add("@Temat", SqlDbType.VarChar).Value = strTemat;
					SQLCommand.Parameters.Add("@Email_InReplyTo", SqlDbType.VarChar).Value = strEmailReplyTo;
					SQLCommand.Parameters.Add("@Email_MessageId", SqlDbType.VarChar).Value = strEmailMessageId;
					// DBNull.Value.ToString() returns an empty string, so a null POP3 id is stored
					// as an empty string and not as NULL. For example, strPop3UniqueId = null
					// binds "".
					SQLCommand.Parameters.Add("@Pop3_UniqueId", SqlDbType.VarChar).Value = ((strPop3UniqueId != null) ? strPop3UniqueId : DBNull.Value.ToString());		
					SQLCommand.Parameters.Add("@Email_Przeczytany", SqlDbType.Bit).Value = bEmailPrzeczytany;
					SQLCommand.Parameters.Add("@Email_Roboczy", SqlDbType.Bit).Value = bEmailRoboczy;
					SQLCommand.Parameters.Add("@Email_Wyslany", SqlDbType.Bit).Value = bEmailWyslany;
					SQLCommand.Parameters.Add("@Id_Folderu", SqlDbType.Int).Value = iIDFolderu;

					// These four context values tie the email to the configuration, company, user
					// and program that are current in Globalne at the moment of the call.
					SQLCommand.Parameters.Add("@Id_Konfiguracji", SqlDbType.Int).Value = Globalne.IdKonfiguracji;
					SQLCommand.Parameters.Add("@Id_Firmy", SqlDbType.Int).Value = Globalne.IdFirmy;

					SQLCommand.Parameters.Add("@Id_Uzytkownika", SqlDbType.Int).Value = Globalne.IdUzytkownika;

					SQLCommand.Parameters.Add("@Id_Programu", SqlDbType.Int).Value = Globalne.IdProgramu;
					// The full MIME text is bound as the Text type, which has no VarChar length
					// limit. ModyfikujEmaila binds the same parameter as VarChar.
					SQLCommand.Parameters.Add("@Email_Mime", SqlDbType.Text).Value = strEmailMimeFormat;
					
					// Marks the user parameter as nullable, even though this overload always sends
					// Globalne.IdUzytkownika.
					SQLCommand.Parameters["@Id_Uzytkownika"].IsNullable = true;
					
					SQLConnection.ConnectionString = Globalne.ConnectionString;
					SQLConnection.Open();
					
					// The result is read into a table rather than with ExecuteScalar, so the id is
					// picked out by the column name ID instead of by its position.
					DataTable dtDane = new DataTable("EmailId");
					dtDane.Load(SQLCommand.ExecuteReader());

                    int? iEmailId = null;

					// With zero rows, iEmailId stays null and null is returned. The caller has to
					// handle a null id.
					if (dtDane != null &&
					    dtDane.Rows.Count > 0)
					{
                        // Unboxing to int? works only if the ID column holds an int. A different
                        // numeric type would throw InvalidCastException, and a DBNull in the
                        // column would throw as well.
                        iEmailId = (int?)dtDane.Rows[0]["ID"];
					}
                    
					SQLConnection.Close();
					SQLConnection.Dispose();
                    
					return iEmailId;
				}
			}
		}

        /// <summary>
        /// Zapisuje nowego emaila w bazie danych
        /// </summary>
        /// <param name="IIdKonfiguracji">Identyfikator konfiguracji maila</param>
        /// <param name="IdUzytkownika">NULL dla konta wspólnego a identyfikator dla kont indyw.</param>
        public static int? DodajEmaila(string strEmailDo,
                                      string strEmailDW,
                                      string strEmailOd,
                                      string strEmailUDW,
		                              string strTresc,
                                      DateTime dData,
                                      int iIleZalacznikow,
                                      bool? bPotwierdzenieOdczytu,
                                      string strPriorytet,
                                      string strTemat,
                                      string strEmailReplyTo,
                                      string strEmailMessageId,
                                      string strPop3UniqueId,
                                      bool? bEmailPrzeczytany,
                                      bool bEmailRoboczy,
                                      bool bEmailWyslany,
		                              string strEmailMimeFormat,
		                              int iIDFolderu,
                                      int IIdKonfiguracji,
                                      int? IdUzytkownika)
        {
            // Same insert as the overload above, but the configuration and the user come from the
            // arguments. Every exception is caught and shown in a message box, and null is
            // returned instead.
            try
            {

                using (SqlConnection SQLConnection = new SqlConnection())
                {
                    using (SqlCommand SQLCommand = new SqlCommand("[dbo].[ZD_sp_Dodaj_Email]", SQLConnection))
                    {
                        SQLCommand.CommandType = CommandType.StoredProcedure;

                        SQLCommand.Parameters.Add("@Email_Do", SqlDbType.VarChar).Value = strEmailDo;
                        SQLCommand.Parameters.Add("@Email_DW", SqlDbType.VarChar).Value = strEmailDW;
                        SQLCommand.Parameters.Add("@Email_Od", SqlDbType.VarChar).Value = ((strEmailOd != null) ? (object)strEmailOd : DBNull.Value);
                        SQLCommand.Parameters.Add("@Email_UDW", SqlDbType.VarChar).Value = strEmailUDW;

                        SQLCommand.Parameters.Add("@Tresc", SqlDbType.VarChar).Value = strTresc;

                        SQLCommand.Parameters.Add("@Data", SqlDbType.DateTime).Value = dData;
                        SQLCommand.Parameters.Add("@Liczba_Zalacznikow", SqlDbType.Int).Value = iIleZalacznikow;
                        SQLCommand.Parameters.Add("@Potwierdzenie_Odczytu", SqlDbType.Bit).Value = bPotwierdzenieOdczytu;
                        SQLCommand.Parameters.Add("@Priorytet", SqlDbType.VarChar).Value = strPriorytet;
                        SQLCommand.Parameters.Add("@Temat", SqlDbType.VarChar).Value = strTemat;
                        SQLCommand.Parameters.Add("@Email_InReplyTo", SqlDbType.VarChar).Value = strEmailReplyTo;
                        SQLCommand.Parameters.Add("@Email_MessageId", SqlDbType.VarChar).Value = strEmailMessageId;
                        SQLCommand.Parameters.Add("@Pop3_UniqueId", SqlDbType.VarChar).Value = ((strPop3UniqueId != null) ? strPop3UniqueId : DBNull.Value.ToString());
                        SQLCommand.Parameters.Add("@Email_Przeczytany", SqlDbType.Bit).Value = bEmailPrzeczytany;
                        SQLCommand.Parameters.Add("@Email_Roboczy", SqlDbType.Bit).Value = bEmailRoboczy;
                        SQLCommand.Parameters.Add("@Email_Wyslany", SqlDbType.Bit).Value = bEmailWyslany;
                        SQLCommand.Parameters.Add("@Id_Folderu", SqlDbType.Int).Value = iIDFolderu;
                        // Unlike the first overload, which uses Globalne.IdKonfiguracji, this one
                        // uses the configuration id passed in. That lets mail be saved for an
                        // account other than the current one.
                        SQLCommand.Parameters.Add("@Id_Konfiguracji", SqlDbType.Int).Value = IIdKonfiguracji;
                        SQLCommand.Parameters.Add("@Id_Firmy", SqlDbType.Int).Value = Globalne.IdFirmy;

                        if (!IdUzytkownika.HasValue)
                        {
                            SQLCommand.Parameters.Add("@Id_Uzytkownika", SqlDbType.Int).Value = DBNull.Value ;
                        }
                        else
                        {
                            SQLCommand.Parameters.Add("@Id_Uzytkownika", SqlDbType.Int).Value = Globalne.IdUzytkownika;
                        }
                        SQLCommand.Parameters.Add("@Id_Programu", SqlDbType.Int).Value = Globalne.IdProgramu;
                        SQLCommand.Parameters.Add("@Email_Mime", SqlDbType.Text).Value = strEmailMimeFormat;

                        SQLCommand.Parameters["@Id_Uzytkownika"].IsNullable = true;

                        SQLConnection.ConnectionString = Globalne.ConnectionString;
                        SQLConnection.Open();

                        // Unlike the overload above, this one reads the new id from the first
                        // column of the first row. If no row comes back, oId is null and the
                        // ToString call throws, which the catch turns into a message box and a
                        // null result.
                        object oId = SQLCommand.ExecuteScalar();

                        int? iEmailId = int.Parse(oId.ToString());

                        SQLConnection.Close();
                        SQLConnection.Dispose();

                        return iEmailId;
                    }
                }
            }
            catch (Exception ex)
            {
                // The message box is shown from this data-access method itself. A null result can
                // therefore mean either a failure that was already shown to the user or a
                // successful insert; the return value alone does not tell which.
                System.Windows.Forms.MessageBox.Show("Wystąpił błąd:" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Zapisuje w istniejącym mailu nowe wartości
        /// </summary>
        /// <param name="iId">Identyfikator maila</param>
        /// <param name="strTresc">Treść wiadomości</param>
        /// <param name="dData">Data wysyłania / pobrania wiadomości</param>
        /// <param name="iIleZalacznikow">Ilość załączników</param>
        /// <param name="strEmailMimeFormat">Cała treść maila w formacie MIME</param>
        public static void ModyfikujEmaila(string strEmailDo,
                                      string strEmailOd,
		                              string strTresc,
                                      DateTime dData,
                                      int iIleZalacznikow,
                                      bool? bPotwierdzenieOdczytu,
                                      string strPriorytet,
                                      string strTemat,
		                              string strEmailMimeFormat,
                                      int iIdFolderu,
                                      int iId)
        {
            // Overwrites an existing email found by iId through a separate update procedure. It
            // sends only the recipient, sender, body, date, attachment count, receipt flag,
            // priority, subject, MIME text and folder. Company, user and configuration are not
            // sent.
            using (SqlConnection SQLConnection = new SqlConnection())
            {
                using (SqlCommand SQLCommand = new SqlCommand("[dbo].[ZD_sp_Zapisz_Email]", SQLConnection))
                {
                    SQLCommand.CommandType = CommandType.StoredProcedure;
                    
                    SQLCommand.Parameters.Add("@Email_Do", SqlDbType.VarChar).Value = strEmailDo;
                    // A null sender becomes SQL NULL, the same way as in DodajEmaila.
                    SQLCommand.Parameters.Add("@Email_Od", SqlDbType.VarChar).Value = ((strEmailOd != null) ? (object)strEmailOd : DBNull.Value);
                    
                    SQLCommand.Parameters.Add("@Tresc", SqlDbType.VarChar).Value = strTresc;

                    SQLCommand.Parameters.Add("@Data", SqlDbType.DateTime).Value = dData;
                    SQLCommand.Parameters.Add("@Liczba_Zalacznikow", SqlDbType.Int).Value = iIleZalacznikow;
                    SQLCommand.Parameters.Add("@Potwierdzenie_Odczytu", SqlDbType.Bit).Value = bPotwierdzenieOdczytu;
                    SQLCommand.Parameters.Add("@Priorytet", SqlDbType.VarChar).Value = strPriorytet;
                    SQLCommand.Parameters.Add("@Temat", SqlDbType.VarChar).Value = strTemat;
                    // The MIME text is bound as VarChar here, whereas DodajEmaila binds it as
                    // Text.
                    SQLCommand.Parameters.Add("@Email_Mime", SqlDbType.VarChar).Value = strEmailMimeFormat;
                    SQLCommand.Parameters.Add("@Id_Folderu", SqlDbType.Int).Value = iIdFolderu;
                    SQLCommand.Parameters.Add("@Id", SqlDbType.Int).Value = iId;
                    
                    SQLConnection.ConnectionString = Globalne.ConnectionString;
                    SQLConnection.Open();
                    SQLCommand.ExecuteNonQuery();
                    SQLConnection.Close();
                    SQLConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Removes the stored address intersection of one email for the field given in pole. The
        /// method returns true whenever the procedure completes. A failure comes back as an
        /// exception, never as false.
        /// </summary>
        public static bool UsunAdresyIntersekcji(int idEmail, string pole)
        {
            using (SqlConnection SQLConnection = new SqlConnection())
            {
                using (SqlCommand SQLCommand = new SqlCommand("ZD_sp_Email_UsunIntersekcja", SQLConnection))
                {
                    SQLCommand.CommandType = CommandType.StoredProcedure;

                    SQLCommand.Parameters.Add("@IdEmail", SqlDbType.Int).Value = idEmail;
                    // The @pole parameter is declared with a size of 4 characters.
                    SQLCommand.Parameters.Add("@pole", SqlDbType.VarChar, 4).Value = pole;

                    SQLConnection.ConnectionString = Globalne.ConnectionString;
                    SQLConnection.Open();
                    SQLCommand.ExecuteNonQuery();
                    SQLConnection.Close();
                    SQLConnection.Dispose();

                    return true;
                }
            }
        }

        /// <summary>
        /// Liczy ilość emaili w bieżącym folderze
        /// </summary>
        /// <returns>ilosc Emaili</returns>
        public static string PoliczEmaile()
        {
            // Counts the emails in the current folder Globalne.IdFolderu for the current
            // configuration. The count is returned as the text of the procedure's scalar result,
            // not as a number.
            using (SqlConnection SQLConnection = new SqlConnection())
            {
                using (SqlCommand SQLCommand = new SqlCommand("[ZD_sp_Policz_Emaile]", SQLConnection))
                {
                    string strResult;
                    SQLCommand.CommandType = CommandType.StoredProcedure;
                    SQLCommand.Parameters.Add("@IdKonfiguracji", SqlDbType.Int).Value = Globalne.IdKonfiguracji;
                    SQLCommand.Parameters.Add("@IdFolderu", SqlDbType.Int).Value = Globalne.IdFolderu;

                    // The comparison with true is false for both false and null, so only a
                    // KontoIndywidualne of true sends the user id. For example, null and false
                    // both bind SQL NULL. The HasValue test is already true whenever the first
                    // test passes.
                    if (Globalne.KontoIndywidualne == true && Globalne.KontoIndywidualne.HasValue)
                        SQLCommand.Parameters.Add("@IdUzytkownika", SqlDbType.Int).Value = Globalne.IdUzytkownika;
                    else
                        SQLCommand.Parameters.Add("@IdUzytkownika", SqlDbType.Int).Value = System.Data.SqlTypes.SqlInt32.Null;

                    SQLCommand.Parameters.Add("@IdFirmy", SqlDbType.Int).Value = Globalne.IdFirmy;
                    SQLCommand.Parameters.Add("@IdProgramu", SqlDbType.Int).Value = Globalne.IdProgramu;

                    SQLConnection.ConnectionString = Globalne.ConnectionString;
                    SQLConnection.Open();
                    // ExecuteScalar returns the first column of the first row. If there are no
                    // rows it returns null, and the method then returns null. A DBNull value would
                    // turn into an empty string when ToString is called.
                    object obresult = SQLCommand.ExecuteScalar();
                    SQLConnection.Close();
                    SQLConnection.Dispose();

                    if (obresult != null)
                        strResult = obresult.ToString();
                    else
                        strResult = null;

                    return strResult;
                }
            }
        }

		/// <summary>
		/// Liczy ilość emaili w podanym folderze
		/// </summary>
		/// <returns>ilosc Emaili</returns>
		public static string PoliczEmaile(int idFolderu)
		{
			// Same count as the overload above, but for the folder passed in. Any exception,
			// including a failure to connect, is swallowed and turned into null, exactly like the
			// no-rows case.
			using (SqlConnection SQLConnection = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("[ZD_sp_Policz_Emaile]", SQLConnection))
				{
                    // The try sits inside both using blocks, so the command and the connection are
                    // still disposed when the catch returns null.
                    try
                    {
                        string strResult;
                        SQLCommand.CommandType = CommandType.StoredProcedure;
                        SQLCommand.Parameters.Add("@IdKonfiguracji", SqlDbType.Int).Value = Globalne.IdKonfiguracji;
                        SQLCommand.Parameters.Add("@IdFolderu", SqlDbType.Int).Value = idFolderu;

                        if (Globalne.KontoIndywidualne == true && Globalne.KontoIndywidualne.HasValue)
                            SQLCommand.Parameters.Add("@IdUzytkownika", SqlDbType.Int).Value = Globalne.IdUzytkownika;
                        else
                            SQLCommand.Parameters.Add("@IdUzytkownika", SqlDbType.Int).Value = System.Data.SqlTypes.SqlInt32.Null;

                        SQLCommand.Parameters.Add("@IdFirmy", SqlDbType.Int).Value = Globalne.IdFirmy;
                        SQLCommand.Parameters.Add("@IdProgramu", SqlDbType.Int).Value = Globalne.IdProgramu;

                        SQLConnection.ConnectionString = Globalne.ConnectionString;
                        SQLConnection.Open();
                        object obresult = SQLCommand.ExecuteScalar();
                        SQLConnection.Close();
                        SQLConnection.Dispose();

                        if (obresult != null)
                            strResult = obresult.ToString();
                        else
                            strResult = null;

                        return strResult;
                    }
                    catch
                    {
                        return null;
                    }
				}
			}
		}

		/// <summary>
		/// Zwraca wartość mail.Pop3UniqueId najnowszego, pobranego przez program emaila. Konto pobiera się na podstawie Konfiguracji
		/// </summary>
        /// <param name="Id_konf">identyfikator konfiguracji</param>
		/// <returns>Pop3UniqueId</returns>
        public static string PobierzPop3IdNajnowszegoEmaila(int Id_konf)
		{
			// Returns the POP3 id stored for a configuration as the procedure's scalar result. No
			// rows gives null, while a DBNull value gives an empty string.
			using (SqlConnection SQLConnection = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("[ZD_sp_Pobierz_Pop3Id_Odebrany_Email]", SQLConnection))
				{
					SQLCommand.CommandType = CommandType.StoredProcedure;
					SQLCommand.Parameters.Add("@Id_Konfiguracji", SqlDbType.Int).Value = Id_konf;

					SQLConnection.ConnectionString = Globalne.ConnectionString;
					SQLConnection.Open();
					object obResult = SQLCommand.ExecuteScalar();
					SQLConnection.Close();
					SQLConnection.Dispose();

                    if (obResult != null)
                        return obResult.ToString();
                    else
                        return null;
				}
			}
		}

		/// <summary>
		/// Pobiera datę odebranego emaila. Konto pobiera się na podstawie ID użytkownika, firmy i programu
		/// </summary>
		/// <param name="Id_konf">identyfikator konfiguracji</param>
		/// <returns>Data</returns>
		public static DateTime? PobierzDateNajnoweszegoPobraneEmaila(int Id_konf)
		{
			// Returns the date of the newest mail for the current company and program. The
			// configuration is chosen on the server from those ids, and from the user id only when
			// KontoIndywidualne is true.
			using (SqlConnection SQLConnection = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("dbo.ZD_sp_Pobierz_Date_Najnowszy_Email", SQLConnection))
				{
					SQLCommand.CommandType = CommandType.StoredProcedure;

					if (Globalne.KontoIndywidualne == true && Globalne.KontoIndywidualne.HasValue)
				SQLCommand.Parameters.Add("@Id_Uzytkownika", SqlDbType.Int).Value = Globalne.IdUzytkownika;
					else
						SQLCommand.Parameters.Add("@Id_Uzytkownika", SqlDbType.Int).Value = System.Data.SqlTypes.SqlInt32.Null;

					SQLCommand.Parameters.Add("@Id_Firmy", SqlDbType.Int).Value = Globalne.IdFirmy;
					SQLCommand.Parameters.Add("@Id_Programu", SqlDbType.Int).Value = Globalne.IdProgramu;
					
					SQLCommand.Parameters["@Id_Uzytkownika"].IsNullable = true;

					SQLConnection.ConnectionString = Globalne.ConnectionString;
					SQLConnection.Open();
					object obResult = SQLCommand.ExecuteScalar();
					SQLConnection.Close();
					SQLConnection.Dispose();
                    
                    // A SQL NULL comes back as DBNull.Value and is turned into null. Any other
                    // value is turned into text and parsed back into a DateTime, using the current
                    // culture both times.
                    if (obResult != System.DBNull.Value)
                        return DateTime.Parse(obResult.ToString());
                    else
                        return null;
				}
			}
		}

		/// <summary>
		/// Przenosi Email do usuniętych
		/// </summary>
		/// <param name="iId">Id maila</param>
		/// <returns>Pozytywny status wykonania</returns>
		public static bool UsunEmaila(int iId)
		{
			// Moves one email to deleted items by its id. The method returns true when the
			// procedure completes; failures are thrown.
			using (SqlConnection SQLConnection = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("dbo.ZD_sp_Przenies_Email_Do_Usunietych", SQLConnection))
				{
					SQLCommand.CommandType = CommandType.StoredProcedure;

					SQLCommand.Parameters.Add("@IdEmail", SqlDbType.Int).Value = iId;

					SQLConnection.ConnectionString = Globalne.ConnectionString;
					SQLConnection.Open();
					SQLCommand.ExecuteNonQuery();
					SQLConnection.Close();
					SQLConnection.Dispose();

					return true;
				}
			}
		}
		
		/// <summary>
		/// Zapisuje usunięcia emaili bieżącego użytkownika
		/// </summary>
		/// <returns>True jeżeli operacja przebiegła pomyślnie</returns>
		public static bool UsunEmaile()
		{
			// Sends only the current user's id. The set of emails the procedure deletes is decided
			// on the server from that id. The method returns true when the procedure completes.
			using (SqlConnection SQLConnection = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("dbo.ZD_sp_Zapisz_Usuniecia_Emaili", SQLConnection))
				{
					SQLCommand.CommandType = CommandType.StoredProcedure;

					SQLCommand.Parameters.Add("@IdUzytkownika", SqlDbType.Int).Value = Globalne.IdUzytkownika;

					SQLConnection.ConnectionString = Globalne.ConnectionString;
					SQLConnection.Open();
					SQLCommand.ExecuteNonQuery();
					SQLConnection.Close();
					SQLConnection.Dispose();

					return true;
				}
			}
		}

		/// <summary>
		/// Przenosi podanego maila do wysłanych, bez wysyłki
		/// </summary>
		/// <param name="iId">Id maila</param>
		/// <returns>Pozytywny status wykonania</returns>
		public static bool PrzeniesEmailaDoWyslanych(int iId)
		{
			// Moves one email to the sent folder without sending it. The method returns true when
			// the procedure completes; failures are thrown.
			using (SqlConnection SQLConnection = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("ZD_sp_Przenies_Email_Do_Wyslanych", SQLConnection))
				{
					SQLCommand.CommandType = CommandType.StoredProcedure;

					SQLCommand.Parameters.Add("@IdEmail", SqlDbType.Int).Value = iId;

					SQLConnection.ConnectionString = Globalne.ConnectionString;
					SQLConnection.Open();
					SQLCommand.ExecuteNonQuery();
					SQLConnection.Close();
					SQLConnection.Dispose();

					return true;
				}
			}
		}

		/// <summary>
		/// Zwracanie treści emaila w formacie MIME
		/// </summary>
		/// <param name="iIdEmail">Id emaila, którego format chcemy pobrać</param>
		/// <returns>Treść emaila w MIME</returns>

		public static Rebex.Mail.MailMessage PobierzEmailMimeFormat(int iIdEmail)
		{
			// Rebuilds a Rebex MailMessage from the MIME text stored for an email. The reader is
			// read row by row, and the message object is created before the loop. When no row
			// comes back, a new, empty MailMessage is returned rather than null.
			using (SqlConnection cnn = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("ZD_sp_Pobierz_Email_Mime_Format", cnn))
				{
					SQLCommand.CommandType = CommandType.StoredProcedure;
					SQLCommand.Parameters.Add("@EmailId", SqlDbType.Int).Value = iIdEmail;
					
					cnn.ConnectionString = Globalne.ConnectionString;
					cnn.Open();

					using (SqlDataReader SQLReader = SQLCommand.ExecuteReader())
					{
						if (SQLReader != null)
						{
							Rebex.Mail.MailMessage mes = new Rebex.Mail.MailMessage();

							while (SQLReader.Read())
							{
								// The column is found by name and its value is turned into text.
								// The text is encoded as UTF-8 bytes and loaded into the same
								// message, once for each row returned.
								mes.Load(Encoding.UTF8.GetBytes(SQLReader.GetValue(SQLReader.GetOrdinal("Email_Mime_Format")).ToString()));
							}

							SQLReader.Close();
							cnn.Close();
							cnn.Dispose();

							return mes;
						}
						else
						{
							cnn.Close();
							cnn.Dispose();
							return null;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Pobiera listę Emaili przypisanych do bieżącego folderu
		/// </summary>
		/// <returns>DataTable</returns>
		public static DataTable PobierzEmaile()
		{
			// Lists the emails of the current folder under the Globalne context. The user id is
			// sent only when KontoIndywidualne is true; otherwise SQL NULL is sent.
			DataTable dt = new DataTable();

			using (SqlConnection cnn = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("ZD_sp_Pobierz_Emaile", cnn))
				{
					SQLCommand.CommandType = CommandType.StoredProcedure;

					if ( Globalne.KontoIndywidualne == true && Globalne.KontoIndywidualne.HasValue)
				SQLCommand.Parameters.Add("@IdUzytkownika", SqlDbType.Int).Value = Globalne.IdUzytkownika;
					else
						SQLCommand.Parameters.Add("@IdUzytkownika", SqlDbType.Int).Value = System.Data.SqlTypes.SqlInt32.Null;

					SQLCommand.Parameters.Add("@IdFirmy", SqlDbType.Int).Value = Globalne.IdFirmy;
					SQLCommand.Parameters.Add("@IdProgramu", SqlDbType.Int).Value = Globalne.IdProgramu;
					SQLCommand.Parameters.Add("@IdKonfiguracji", SqlDbType.Int).Value = Globalne.IdKonfiguracji;
					// When no folder is selected, the folder id is taken from Globalne.dictIdKod
					// under the key "Received". That lookup needs the key to be present.
					if (Globalne.IdFolderu == null)
					SQLCommand.Parameters.Add("@IdFolderu", SqlDbType.Int).Value = Globalne.dictIdKod["Received"];
					else
						SQLCommand.Parameters.Add("@IdFolderu", SqlDbType.Int).Value = Globalne.IdFolderu;    

					cnn.ConnectionString = Globalne.ConnectionString;
					cnn.Open();
					dt.Load(SQLCommand.ExecuteReader());
					cnn.Close();
					cnn.Dispose();
				}
			}
			return dt;
		}

		/// <summary>
		/// Same listing as the overload above, but for the folder passed in. This skips the
		/// fallback to the "Received" entry.
		/// </summary>
		public static DataTable PobierzEmaile(int iIdFolderu)
		{
			DataTable dt = new DataTable();

			using (SqlConnection cnn = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("ZD_sp_Pobierz_Emaile", cnn))
				{
					SQLCommand.CommandType = CommandType.StoredProcedure;

					if (Globalne.KontoIndywidualne == true && Globalne.KontoIndywidualne.HasValue)
				SQLCommand.Parameters.Add("@IdUzytkownika", SqlDbType.Int).Value = Globalne.IdUzytkownika;
					else
						SQLCommand.Parameters.Add("@IdUzytkownika", SqlDbType.Int).Value = System.Data.SqlTypes.SqlInt32.Null;

					SQLCommand.Parameters.Add("@IdFirmy", SqlDbType.Int).Value = Globalne.IdFirmy;
					SQLCommand.Parameters.Add("@IdProgramu", SqlDbType.Int).Value = Globalne.IdProgramu;
					SQLCommand.Parameters.Add("@IdKonfiguracji", SqlDbType.Int).Value = Globalne.IdKonfiguracji;
					SQLCommand.Parameters.Add("@IdFolderu", SqlDbType.Int).Value = iIdFolderu;

					cnn.ConnectionString = Globalne.ConnectionString;
					cnn.Open();
					dt.Load(SQLCommand.ExecuteReader());
					cnn.Close();
					cnn.Dispose();
				}
			}
			return dt;
		}

		/// <summary>
		/// Przygotowuje zapis treści wiadomości email
		/// </summary>
		/// <param name="iId">Integer; ID wiadomości</param>
		public static void ZapiszTrescEmaila(int iId, string strTresc)
		{
			// Overwrites only the body text of one email. The rest of its fields stay as they are.
			using (SqlConnection cnn = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("ZD_sp_Zapisz_Tresc", cnn))
				{
					SQLCommand.CommandType = CommandType.StoredProcedure;

					SQLCommand.Parameters.Add("@Id", SqlDbType.Int).Value = iId;
					SQLCommand.Parameters.Add("@Tresc", SqlDbType.VarChar).Value = strTresc;

					cnn.ConnectionString = Globalne.ConnectionString;
					cnn.Open();
					SQLCommand.ExecuteNonQuery();
					cnn.Close();
					cnn.Dispose();
				}
			}
		}

		/// <summary>
		/// Pobiera treść wiadomości email i zwraca jako string
		/// </summary>
		/// <param name="iId">Integer; ID wiadomości</param>
		/// <returns>String</returns>
		public static string PobierzTrescEmaila(int iId)
		{
			// Returns the body of one email as the procedure's scalar result. No rows gives null,
			// and a DBNull value gives an empty string.
			using (SqlConnection cnn = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("ZD_sp_Pobierz_Tresc", cnn))
				{
					SQLCommand.CommandType = CommandType.StoredProcedure;

					SQLCommand.Parameters.Add("@EmailId", SqlDbType.Int).Value = iId;

					cnn.ConnectionString = Globalne.ConnectionString;
					cnn.Open();
					object obResult = SQLCommand.ExecuteScalar();
					cnn.Close();
					cnn.Dispose();

                    if (obResult != null)
                        return obResult.ToString();
                    else
                        return null;
				}
			}
		}

		/// <summary>
		/// Dodaje zaznaczenie wiadomości email
		/// </summary>
		/// <param name="iIdUzycie">Integer; Używane do Operacji na emailach</param>
		/// <param name="iId">Integer; ID Email</param>
		public static void DodajZaznaczenie(int iIdUzycie, int iId, int iId2)
		{
			// Records a selection entry. The user id is sent as @IdSesji, so selections are kept
			// per user. iIdUzycie is the selection type, and iId and iId2 are the two ids stored
			// with it.
			using (SqlConnection cnn = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("ZD_sp_Dodaj_Email_Zaznaczenie", cnn))
				{
					SQLCommand.CommandType = CommandType.StoredProcedure;

					// OdznaczZaznaczenia and UsunZaznaczenie key their deletes on this same
					// @IdSesji value. They only match entries that were written under the current
					// user's id.
					SQLCommand.Parameters.Add("@IdSesji", SqlDbType.Int).Value = Globalne.IdUzytkownika;
					SQLCommand.Parameters.Add("@Uzycie", SqlDbType.Int).Value = iIdUzycie;
					SQLCommand.Parameters.Add("@Id", SqlDbType.Int).Value = iId;
					SQLCommand.Parameters.Add("@Id2", SqlDbType.Int).Value = iId2;

					cnn.ConnectionString = Globalne.ConnectionString;
					cnn.Open();
					SQLCommand.ExecuteNonQuery();
					cnn.Close();
					cnn.Dispose();
				}
			}
		}

		/// <summary>
		/// Odznacza wszystkie zaznaczenia danego typu
		/// </summary>
		/// <param name="iIdUzycie">Integer; ID typu zaznaczenia</param>
		public static void OdznaczZaznaczenia(int iIdUzycie)
		{
			// Clears the current user's selections of one type (iIdUzycie). Entries of other types
			// are left in place.
			using (SqlConnection cnn = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("ZD_sp_Odznacz_Email_Zaznaczenia", cnn))
				{
					SQLCommand.CommandType = CommandType.StoredProcedure;

					SQLCommand.Parameters.Add("@IdSesji", SqlDbType.Int).Value = Globalne.IdUzytkownika;
					SQLCommand.Parameters.Add("@Uzycie", SqlDbType.Int).Value = iIdUzycie;

					cnn.ConnectionString = Globalne.ConnectionString;
					cnn.Open();
					SQLCommand.ExecuteNonQuery();
					cnn.Close();
					cnn.Dispose();
				}
			}
		}

		/// <summary>
		/// Removes a single selection entry of the current user by its id, whatever its type.
		/// </summary>
		public static void UsunZaznaczenie(int iId)
		{
			using (SqlConnection cnn = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("ZD_sp_Usun_Email_Zaznaczenie", cnn))
				{
					SQLCommand.CommandType = CommandType.StoredProcedure;

					SQLCommand.Parameters.Add("@IdSesji", SqlDbType.Int).Value = Globalne.IdUzytkownika;
					SQLCommand.Parameters.Add("@Id", SqlDbType.Int).Value = iId;

					cnn.ConnectionString = Globalne.ConnectionString;
					cnn.Open();
					SQLCommand.ExecuteNonQuery();
					cnn.Close();
					cnn.Dispose();
				}
			}
		}
		
		/// <summary>
		/// Usuwa wszystkie zaznaczenia emaili
		/// </summary>
		public static void UsunWszystkieZaznaczenia()
		{
			// Removes every selection of the current user. The id is sent under the name
			// @IdUzytkownika rather than @IdSesji.
			using (SqlConnection cnn = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("ZD_sp_Usun_Wszystkie_Zaznaczenia", cnn))
				{
					SQLCommand.CommandType = CommandType.StoredProcedure;

					SQLCommand.Parameters.Add("@IdUzytkownika", SqlDbType.Int).Value = Globalne.IdUzytkownika;

					cnn.ConnectionString = Globalne.ConnectionString;
					cnn.Open();
					SQLCommand.ExecuteNonQuery();
					cnn.Close();
					cnn.Dispose();
				}
			}
		}

		/// <summary>
		/// Ustawia status przeczytania podanego emaila
		/// </summary>
		public static bool UstawEmailPrzeczytany(int iId, bool bPrzeczytany)
		{
			// Sets the read flag of one email by its id. The method returns true when the
			// procedure completes.
			using (SqlConnection SQLConnection = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("ZD_sp_Ustaw_EmailPrzeczytany", SQLConnection))
				{
					SQLCommand.CommandType = CommandType.StoredProcedure;

					SQLCommand.Parameters.Add("@EmailID",SqlDbType.Int).Value = iId;
					SQLCommand.Parameters.Add("@Przeczytany", SqlDbType.Bit).Value = bPrzeczytany;

					SQLConnection.ConnectionString = Globalne.ConnectionString;
					SQLConnection.Open();
					SQLCommand.ExecuteNonQuery();
					SQLConnection.Close();
					SQLConnection.Dispose();

					return true;
				}
			}
		}

		/// <summary>
		/// Sets the read flag through a separate procedure. Only the current user's id is passed,
		/// so the affected emails are chosen on the server. The method returns true when the
		/// procedure completes.
		/// </summary>
		public static bool UstawEmailPrzeczytany(bool bPrzeczytany)
		{
			using (SqlConnection SQLConnection = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("ZD_sp_Zapisz_Emaile_Przeczytany", SQLConnection))
				{
					SQLCommand.CommandType = CommandType.StoredProcedure;

					SQLCommand.Parameters.Add("@IdUzytkownika", SqlDbType.Int).Value = Globalne.IdUzytkownika;
					SQLCommand.Parameters.Add("@Przeczytany", SqlDbType.Bit).Value = bPrzeczytany;

					SQLConnection.ConnectionString = Globalne.ConnectionString;
					SQLConnection.Open();
					SQLCommand.ExecuteNonQuery();
					SQLConnection.Close();
					SQLConnection.Dispose();

					return true;
				}
			}
		}

		/// <summary>
		/// Zapisuje podpis w bazie danych
		/// </summary>
		/// <param name="iIdPodpisu">Identyfikator podpisu; null dla nowego podpisu</param>
		/// <param name="strNazwaPodpisu">Nazwa podpisu</param>
		/// <param name="strPodpis">Treść podpisu</param>
		public static void ZapiszPodpis(int? iIdPodpisu, string strNazwaPodpisu, string strPodpis, bool bPodpisDomyslny)
		{
			// Saves a signature for the current company, program and configuration. A null
			// iIdPodpisu is sent as SQL NULL. The user id is sent only for an individual account.
			using (SqlConnection cnn = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("[dbo].[ZD_sp_Zapisz_Podpis_Konta]", cnn))
				{
					SQLCommand.CommandType = CommandType.StoredProcedure;

					SQLCommand.Parameters.Add("@IdFirmy", SqlDbType.Int).Value = Globalne.IdFirmy;

					if (Globalne.KontoIndywidualne == true && Globalne.KontoIndywidualne.HasValue)
					SQLCommand.Parameters.Add("@IdUzytkownika", SqlDbType.Int).Value = Globalne.IdUzytkownika;
					else
						SQLCommand.Parameters.Add("@IdUzytkownika", SqlDbType.Int).Value = System.Data.SqlTypes.SqlInt32.Null;

					// With SqlInt32.Null, @Id is present in the call as NULL and not omitted. The
					// procedure can therefore tell a new signature apart from an update of an
					// existing one.
					if (!iIdPodpisu.HasValue)
						SQLCommand.Parameters.Add("@Id", SqlDbType.Int).Value = System.Data.SqlTypes.SqlInt32.Null;
					else
						SQLCommand.Parameters.Add("@Id", SqlDbType.Int).Value = iIdPodpisu;					

					SQLCommand.Parameters.Add("@IdKonfiguracji", SqlDbType.Int).Value = Globalne.IdKonfiguracji;
					SQLCommand.Parameters.Add("@IdProgramu", SqlDbType.Int).Value = Globalne.IdProgramu;
					SQLCommand.Parameters.Add("@Podpis", SqlDbType.VarChar).Value = strPodpis;
					SQLCommand.Parameters.Add("@Nazwa", SqlDbType.VarChar).Value = strNazwaPodpisu;
					// The default flag is passed through unchanged. Whether setting it clears the
					// flag on other signatures is decided by the procedure.
					SQLCommand.Parameters.Add("@PodpisDomyslny", SqlDbType.Bit).Value = bPodpisDomyslny;

					cnn.ConnectionString = Globalne.ConnectionString;
					cnn.Open();
					SQLCommand.ExecuteNonQuery();
					
					cnn.Close();
					cnn.Dispose();
				}
			}
		}

		/// <summary>
		/// Usuwa podpis konta
		/// </summary>
		/// <param name="idPodpisu">Identyfikator podpisu, który zostanie usunięty</param>
		/// <returns>Pozytywny status wykonania</returns>
		public static bool UsunPodpis(int idPodpisu)
		{
			using (SqlConnection SQLConnection = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("dbo.ZD_sp_Usun_Podpis_Konta", SQLConnection))
				{
					SQLCommand.CommandType = CommandType.StoredProcedure;

					SQLCommand.Parameters.Add("@Id", SqlDbType.Int).Value = idPodpisu;

					SQLConnection.ConnectionString = Globalne.ConnectionString;
					SQLConnection.Open();
					SQLCommand.ExecuteNonQuery();
					SQLConnection.Close();
					SQLConnection.Dispose();

					return true;
				}
			}
		}

		/// <summary>
		/// Pobiera podpisy z bazy danych
		/// </summary>
		public static DataTable PobierzPodpisy()
		{
			// Lists signatures. When Globalne.bKontoZmienione is false, it uses the current
			// configuration and the usual user rule. When it is true, both the user rule and the
			// configuration source change.
			using (SqlConnection SQLConnection = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("[dbo].[ZD_sp_Pobierz_Podpisy]", SQLConnection))
				{	
					DataTable dtDane = new DataTable();

					SQLCommand.Parameters.Add("@IdFirmy", SqlDbType.Int).Value = Globalne.IdFirmy;

					// This branch follows the same rule as other methods here: the user id is sent
					// only if KontoIndywidualne is true.
					if (!Globalne.bKontoZmienione)
					{
						if (Globalne.KontoIndywidualne == true && Globalne.KontoIndywidualne.HasValue)
							SQLCommand.Parameters.Add("@IdUzytkownika", SqlDbType.Int).Value = Globalne.IdUzytkownika;
						else
							SQLCommand.Parameters.Add("@IdUzytkownika", SqlDbType.Int).Value = System.Data.SqlTypes.SqlInt32.Null;

						SQLCommand.Parameters.Add("@IdKonfiguracji", SqlDbType.Int).Value = Globalne.IdKonfiguracji;
					}
					else
					{
						// In the switched-account branch the choice is reversed. An individual
						// current account sends NULL, and any other value sends the user id.
						if (Globalne.KontoIndywidualne == true && Globalne.KontoIndywidualne.HasValue)
							SQLCommand.Parameters.Add("@IdUzytkownika", SqlDbType.Int).Value = System.Data.SqlTypes.SqlInt32.Null;
						else
							SQLCommand.Parameters.Add("@IdUzytkownika", SqlDbType.Int).Value = Globalne.IdUzytkownika;

						// The configuration id is read from the first row of
						// Globalne.dtDrugieKonto. That table must hold at least one row whose Id
						// column unboxes to int, or this line throws.
						SQLCommand.Parameters.Add("@IdKonfiguracji", SqlDbType.Int).Value = (int)Globalne.dtDrugieKonto.Rows[0]["Id"]; 
					}
					
					SQLCommand.Parameters.Add("@IdProgramu", SqlDbType.Int).Value = Globalne.IdProgramu;
					SQLCommand.CommandType = CommandType.StoredProcedure;

					SQLConnection.ConnectionString = Globalne.ConnectionString;					
					SQLConnection.Open();
					dtDane.Load(SQLCommand.ExecuteReader());
					SQLConnection.Close();
					SQLConnection.Dispose();

					return dtDane;
				}
			}
		}

		/// <summary>
		/// Pobiera szczegóły podpisu z bazy danych
		/// </summary>
		/// <param name="iIdPodpisu">Identyfikator podpisu, którego dane chcemy ściągnąć</param>
		/// <returns>DataTable; zawierający spis parametrów podpisu</returns>
		public static DataTable PobierzSzczegolyPodpisu(int iIdPodpisu)
		{
			// Returns the details of one signature, selected only by its id. No company, user or
			// configuration filter is sent.
			DataTable dt = new DataTable();

			using (SqlConnection cnn = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("[dbo].[ZD_sp_Pobierz_SzczegolyPodpisu]", cnn))
				{
					SQLCommand.Parameters.Add("@IdPodpisu", SqlDbType.Int).Value = iIdPodpisu;
					SQLCommand.CommandType = CommandType.StoredProcedure;

					cnn.ConnectionString = Globalne.ConnectionString;
					cnn.Open();
					dt.Load(SQLCommand.ExecuteReader());
					cnn.Close();
					cnn.Dispose();
				}
			}
			
			return dt;
		}
		/// <summary>
		/// Pobiera szczegóły podpisu z bazy danych
		/// </summary>
		/// <param name="nazwaPodpisu">Nazwa podpisu, którego dane chcemy ściągnąć</param>
		/// <returns>DataTable; zawierający spis parametrów podpisu</returns>
		public static DataTable PobierzSzczegolyPodpisuPoNazwie(string nazwaPodpisu)
		{
			// Looks up a signature by name within the current company and program. The
			// configuration is chosen the same way as in PobierzPodpisy. No user id is sent.
			DataTable dt = new DataTable();

			using (SqlConnection cnn = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("[dbo].[ZD_sp_Pobierz_SzczegolyPodpisu_PoNazwie]", cnn))
				{
					SQLCommand.Parameters.Add("@Id_Firmy", SqlDbType.Int).Value = Globalne.IdFirmy;
					SQLCommand.Parameters.Add("@Id_Programu", SqlDbType.Int).Value = Globalne.IdProgramu;

					// When bKontoZmienione is true, the configuration id again comes from the
					// first row of Globalne.dtDrugieKonto. That row must exist.
					if (!Globalne.bKontoZmienione)
					{
						SQLCommand.Parameters.Add("@Id_Konfiguracji", SqlDbType.Int).Value = Globalne.IdKonfiguracji;
					}
					else
					{
						SQLCommand.Parameters.Add("@Id_Konfiguracji", SqlDbType.Int).Value = (int)Globalne.dtDrugieKonto.Rows[0]["Id"];
					}

					SQLCommand.Parameters.Add("@Nazwa_Podpisu", SqlDbType.VarChar).Value = nazwaPodpisu;
					SQLCommand.CommandType = CommandType.StoredProcedure;

					cnn.ConnectionString = Globalne.ConnectionString;
					cnn.Open();
					dt.Load(SQLCommand.ExecuteReader());
					cnn.Close();
					cnn.Dispose();
				}
			}

			return dt;
		}

		/// <summary>
		/// Pobiera domyślny podpis
		/// </summary>
		/// <returns>Identyfikator domyślnego podpisu; null jeżeli nie istnieje taki wpis</returns>
		public static int? PobierzPodpisDomyslny()
		{
			// Returns the id of the default signature as int?. The user and configuration are
			// chosen exactly as in PobierzPodpisy, including the reversed user rule after an
			// account switch.
			using (SqlConnection SQLConnection = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("[dbo].[ZD_sp_Pobierz_Domyslny_Podpis]", SQLConnection))
				{
					SQLCommand.CommandType = CommandType.StoredProcedure;

					SQLCommand.Parameters.Add("@IdFirmy", SqlDbType.Int).Value = Globalne.IdFirmy;

					
					if (!Globalne.bKontoZmienione)
					{
						if (Globalne.KontoIndywidualne == true && Globalne.KontoIndywidualne.HasValue)
						SQLCommand.Parameters.Add("@IdUzytkownika", SqlDbType.Int).Value = Globalne.IdUzytkownika;
						else
							SQLCommand.Parameters.Add("@IdUzytkownika", SqlDbType.Int).Value = System.Data.SqlTypes.SqlInt32.Null;

						SQLCommand.Parameters.Add("@IdKonfiguracji", SqlDbType.Int).Value = Globalne.IdKonfiguracji;
					}
					else
					{
						if (Globalne.KontoIndywidualne == true && Globalne.KontoIndywidualne.HasValue)
							SQLCommand.Parameters.Add("@IdUzytkownika", SqlDbType.Int).Value = System.Data.SqlTypes.SqlInt32.Null;
						else
							SQLCommand.Parameters.Add("@IdUzytkownika", SqlDbType.Int).Value = Globalne.IdUzytkownika;

						SQLCommand.Parameters.Add("@IdKonfiguracji", SqlDbType.Int).Value = (int)Globalne.dtDrugieKonto.Rows[0]["Id"]; 
					}

					SQLCommand.Parameters.Add("@IdProgramu", SqlDbType.Int).Value = Globalne.IdProgramu;

					SQLConnection.ConnectionString = Globalne.ConnectionString;
					SQLConnection.Open();
					// The scalar is parsed from its text form. No rows gives null. A SQL NULL
					// value would become an empty string, which int.Parse rejects with a
					// FormatException.
					object oId = SQLCommand.ExecuteScalar();
					SQLConnection.Close();
					SQLConnection.Dispose();

					if (oId != null)
						return int.Parse(oId.ToString());
					else
						return null;
				}
			}
		}

        /// <summary>
        /// Pobiera dane z Tabeli zmiennych 
        /// </summary>
        public static DataTable PobierzParametry(string strIdSesji)
		{
			// Loads the rows stored for a session id. The id is sent as VarChar text and is not
			// tied to the Globalne context.
			using (SqlConnection SQLConnection = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("[dbo].[ZD_sp_Pobierz_Parametry]", SQLConnection))
				{
					DataTable dtDane = new DataTable();
					
					SQLCommand.Parameters.Add("@IdSesji", SqlDbType.VarChar).Value = strIdSesji;

					SQLCommand.CommandType = CommandType.StoredProcedure;

					SQLConnection.ConnectionString = Globalne.ConnectionString;					
					SQLConnection.Open();
					dtDane.Load(SQLCommand.ExecuteReader());
					SQLConnection.Close();
					SQLConnection.Dispose();

					return dtDane;
				}
			}
		}

		/// <summary>
		/// Dodaje ID pobranego maila z serwera Pop3
		/// </summary>
		/// <param name="strPop3Id">Pop3.UniqueID usuniętego maila</param>
		public static void DodajEmailUsuniety(string strPop3Id)
		{
			// Records a POP3 unique id in the procedure's table. The text id is bound to a
			// parameter named @IdEmail, declared as VarChar.
			using (SqlConnection cnn = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("[dbo].[ZD_sp_Dodaj_Email_Usuniety]", cnn))
				{
					// POP3 unique ids are strings, so the parameter is VarChar even though its
					// name matches the int email-id parameters elsewhere.
					SQLCommand.Parameters.Add("@IdEmail", SqlDbType.VarChar).Value = strPop3Id;
					SQLCommand.CommandType = CommandType.StoredProcedure;

					cnn.ConnectionString = Globalne.ConnectionString;
					cnn.Open();
					SQLCommand.ExecuteNonQuery();
					cnn.Close();
					cnn.Dispose();
				}
			}
		}
		
		/// <summary>
		/// Sprawdza w tabeli czy email był usunięty z serwera
		/// </summary>
		/// <param name="strPop3Id">Pop3.UniqueId emaila</param>
		/// <returns>Pop3.UniqueId jeżeli wiadomość była usunięta</returns>
		public static string PobierzEmailUsuniety(string strPop3Id)
		{
			// Checks a POP3 id against the same data that DodajEmailUsuniety writes. The method
			// returns the procedure's scalar result as text, or null if no row is found.
			using (SqlConnection cnn = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("[dbo].[ZD_sp_Pobierz_Email_Usuniety]", cnn))
				{
					SQLCommand.Parameters.Add("@IdPop3Email", SqlDbType.VarChar).Value = strPop3Id;
					SQLCommand.CommandType = CommandType.StoredProcedure;

					cnn.ConnectionString = Globalne.ConnectionString;
					cnn.Open();
                    object obResult = SQLCommand.ExecuteScalar();
					cnn.Close();
					cnn.Dispose();

                    // A null result means no row. A DBNull value would instead give an empty
                    // string.
                    if (obResult == null)
                        return null;
                    else
                        return obResult.ToString();
				}
			}
		}

		/// <summary>
		/// Returns the rows for the current configuration, Globalne.IdKonfiguracji, as a DataTable.
		/// </summary>
		public static DataTable PobierzListeEmailiDoPobrania()
		{
			DataTable dt = new DataTable();

			using (SqlConnection cnn = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("[dbo].[ZD_sp_Pobierz_Pop3Id_Do_Pobrania]", cnn))
				{
					SQLCommand.Parameters.Add("@IdKonfiguracji", SqlDbType.Int).Value = Globalne.IdKonfiguracji;
					SQLCommand.CommandType = CommandType.StoredProcedure;

					cnn.ConnectionString = Globalne.ConnectionString;
					cnn.Open();
					dt.Load(SQLCommand.ExecuteReader());
					cnn.Close();
					cnn.Dispose();
				}
			}

			return dt;
		}

		/// <summary>
		/// Deletes POP3 ids grouped under a Guid. The Guid's ToString default "D" form, 36
		/// characters with hyphens, is the text sent.
		/// </summary>
		public static void UsunPop3Ids(Guid gGuid)
		{
			using (SqlConnection SQLConnection = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("dbo.ZD_sp_Usun_Pop3Ids", SQLConnection))
				{
					SQLCommand.CommandType = CommandType.StoredProcedure;

					// Writers of these rows must use the same "D" text form of the Guid, because
					// the comparison is made on the string.
					SQLCommand.Parameters.Add("@Guid", SqlDbType.VarChar).Value = gGuid.ToString();

					SQLConnection.ConnectionString = Globalne.ConnectionString;
					SQLConnection.Open();
					SQLCommand.ExecuteNonQuery();
					SQLConnection.Close();
					SQLConnection.Dispose();
				}
			}
		}

		/// <summary>
		/// Uzupełnia obiekty dodanego uprzednio Emaila
		/// </summary>
		/// <param name="strIdSesji"></param>
		/// <param name="ID_maila"></param>
		public static void UzupelnijObiektyEmaila(string strIdSesji, int? ID_maila)
		{
			// Attaches the objects held under a session id to an email, for the current program.
			// ID_maila has the int? type that DodajEmaila returns. A null id is assigned as a
			// plain null rather than DBNull.
			using (SqlConnection SQLConnection = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("[dbo].[ZD_sp_Dodaj_Email_Obiekty]", SQLConnection))
				{
					SQLCommand.Parameters.Add("@IDEMAIL", SqlDbType.Int).Value = ID_maila;
					SQLCommand.Parameters.Add("@IDSESJI", SqlDbType.VarChar).Value = strIdSesji;
					SQLCommand.Parameters.Add("@IDPROGRAMU", SqlDbType.Int).Value = Globalne.IdProgramu;
					SQLCommand.CommandType = CommandType.StoredProcedure;

					SQLConnection.ConnectionString = Globalne.ConnectionString;
					SQLConnection.Open();
					SQLCommand.ExecuteNonQuery();
					SQLConnection.Close();
					SQLConnection.Dispose();
				}
			}
		}


		/// <summary>
		/// Uzupełnia obiekty dodanego uprzednio Emaila
		/// </summary>
		/// <param name="iIdObiektu">Identyfikator obiektu</param>
		public static void UzupelnijObiektyEmaila(string strKod, int iIdObiektu, string strIdSesji, int? ID_emaila)
        {
            // Attaches a single object, given by kind code and object id, to an email within a
            // session. This differs from the overload above, which takes the whole session.
            using (SqlConnection SQLConnection = new SqlConnection())
            {
                using (SqlCommand SQLCommand = new SqlCommand("[dbo].[ZD_sp_Dodaj_Email_Obiekt]", SQLConnection))
                {
                    SQLCommand.Parameters.Add("@IDEMAIL", SqlDbType.Int).Value = ID_emaila;
                    SQLCommand.Parameters.Add("@KOD", SqlDbType.VarChar).Value = strKod;
                    SQLCommand.Parameters.Add("@IDPROGRAMU", SqlDbType.Int).Value = Globalne.IdProgramu;
                    SQLCommand.Parameters.Add("@IDOBIEKTU", SqlDbType.Int).Value = iIdObiektu;
                    SQLCommand.Parameters.Add("@IDSESJI", SqlDbType.VarChar).Value = strIdSesji;
					SQLCommand.CommandType = CommandType.StoredProcedure;

                    SQLConnection.ConnectionString = Globalne.ConnectionString;
                    SQLConnection.Open();
                    SQLCommand.ExecuteNonQuery();
                    SQLConnection.Close();
                    SQLConnection.Dispose();
                }
            }
        }

		/// <summary>
		/// Uzupełnia obiekty dodanego uprzednio Emaila na podstawie wyboru z książki adresowej
		/// </summary>
		/// <param name="iIdObiektu">Identyfikator obiektu</param>
		public static void UzupelnijObiektyEmailaOWyborZKsiazki(string strKod, int iIdObiektu, int? ID_emaila, string strAdresat)
		{
			// Attaches one object picked from the address book. The recipient text is passed as
			// @ADRESAT, and no session id is sent.
			using (SqlConnection SQLConnection = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("[dbo].[ZD_sp_Dodaj_Email_Obiekt_z_Ksiazki]", SQLConnection))
				{
					SQLCommand.Parameters.Add("@IDEMAIL", SqlDbType.Int).Value = ID_emaila;
					SQLCommand.Parameters.Add("@KOD", SqlDbType.VarChar).Value = strKod;
					SQLCommand.Parameters.Add("@IDPROGRAMU", SqlDbType.Int).Value = Globalne.IdProgramu;
					SQLCommand.Parameters.Add("@IDOBIEKTU", SqlDbType.Int).Value = iIdObiektu;
					SQLCommand.Parameters.Add("@ADRESAT", SqlDbType.VarChar).Value = strAdresat;
					SQLCommand.CommandType = CommandType.StoredProcedure;

					SQLConnection.ConnectionString = Globalne.ConnectionString;
					SQLConnection.Open();
					SQLCommand.ExecuteNonQuery();
					SQLConnection.Close();
					SQLConnection.Dispose();
				}
			}
		}
		/// <summary>
		/// Zwraca zakodowane hasło
		/// </summary>
		/// <param name="strHaslo">hasło do zakodowania</param>
		public static string ZakodujHaslo(string strHaslo)
		{
			// Sends the password to the procedure and returns the HasloZakodowane column of the
			// first row. If no row comes back, the initial value of strKodHasla is returned as it
			// is.
			using (SqlConnection cnn = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("[dbo].[ZD_sp_ZakodujHaslo]", cnn))
				{
					SQLCommand.CommandType = CommandType.StoredProcedure;

					SQLCommand.Parameters.Add("@haslo", SqlDbType.VarChar).Value = strHaslo;

					cnn.ConnectionString = Globalne.ConnectionString;
					cnn.Open();

					DataTable dtDane = new DataTable();
					dtDane.Load(SQLCommand.ExecuteReader());

					string strKodHasla = "";

					// The string cast requires a non-null value in the column. A DBNull there
					// would throw InvalidCastException.
					if (dtDane != null &&
						dtDane.Rows.Count > 0)
						strKodHasla = (string)dtDane.Rows[0]["HasloZakodowane"];

					cnn.Close();
					cnn.Dispose();

					return strKodHasla;
				}
			}
		}

		/// <summary>
		/// Zwraca odkodowane hasło
		/// </summary>
		/// <param name="strHaslo">zakodowane hasło</param>
		public static string OdkodujHaslo(string strHaslo)
		{
			// Reverses ZakodujHaslo through a second procedure and reads the HasloOdkodowane
			// column of the first row. The empty-result and DBNull behaviour are the same as in
			// ZakodujHaslo.
			using (SqlConnection cnn = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("[dbo].[ZD_sp_OdkodujHaslo]", cnn))
				{
					SQLCommand.CommandType = CommandType.StoredProcedure;

					SQLCommand.Parameters.Add("@haslo", SqlDbType.VarChar).Value = strHaslo;

					cnn.ConnectionString = Globalne.ConnectionString;
					cnn.Open();

					DataTable dtDane = new DataTable();
					dtDane.Load(SQLCommand.ExecuteReader());

					string strKodHasla = "";

					// Only the first row is read; any further rows in the result set are ignored.
					if (dtDane != null &&
						dtDane.Rows.Count > 0)
					{
						strKodHasla = (string)dtDane.Rows[0]["HasloOdkodowane"];
					}

					cnn.Close();
					cnn.Dispose();

					return strKodHasla;
				}
			}
		}

		/// <summary>
		/// Zwraca numer wersji bazy danych ePoczty
		/// </summary>
		public static string ZwrocNrWersji()
		{
			// Reads the WERSJA column of the first row. The method returns null when the procedure
			// returns no rows.
			using (SqlConnection cnn = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("[dbo].[ZD_sp_Pobierz_Wersje_ePoczty]", cnn))
				{
					SQLCommand.CommandType = CommandType.StoredProcedure;

					cnn.ConnectionString = Globalne.ConnectionString;
					cnn.Open();

					DataTable dtDane = new DataTable();
					dtDane.Load(SQLCommand.ExecuteReader());

					string strWersja = null;

					if (dtDane != null &&
						dtDane.Rows.Count > 0)
					{
						// ToString is used here, so a DBNull value gives an empty string, unlike
						// the string casts in the password methods.
						strWersja = dtDane.Rows[0]["WERSJA"].ToString();
					}

					cnn.Close();
					cnn.Dispose();

					return strWersja;
				}
			}
		}
		
		/// <summary>
		/// Usuwa wszystkie maile powiązane z daną konfiguracją
		/// </summary>
        /// <param name="idKonfiguracji">Identyfikator konfiguracji, z którego będą usunięte maile</param>
		public static void UsunMaileKonfiguracji(int? idKonfiguracji)
		{
			// Deletes all emails of one configuration. A null id is assigned as a plain null, not
			// DBNull, so it is not sent as SQL NULL.
			using (SqlConnection SQLConnection = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("[dbo].[ZD_sp_Usun_Emaile_Konfiguracji]", SQLConnection))
				{
					SQLCommand.Parameters.Add("@ID_KONFIGURACJI", SqlDbType.Int).Value = idKonfiguracji;
					SQLCommand.CommandType = CommandType.StoredProcedure;

					SQLConnection.ConnectionString = Globalne.ConnectionString;
					SQLConnection.Open();
					SQLCommand.ExecuteNonQuery();
					SQLConnection.Close();
					SQLConnection.Dispose();
				}
			}
		}

        /// <summary>
        /// Deletes a configuration through its own procedure. Emails are handled by separate
        /// methods: UsunMaileKonfiguracji deletes them, and PrzepnijMaileNaKonfiguracje moves them
        /// to another configuration.
        /// </summary>
        public static void UsunKonfiguracje(int? idKonfiguracji)
        {
            using (SqlConnection SQLConnection = new SqlConnection())
            {
                using (SqlCommand SQLCommand = new SqlCommand("[dbo].[ZD_sp_Usun_Konfiguracje]", SQLConnection))
                {
                    SQLCommand.Parameters.Add("@ID_KONFIGURACJI", SqlDbType.Int).Value = idKonfiguracji;
                    SQLCommand.CommandType = CommandType.StoredProcedure;

                    SQLConnection.ConnectionString = Globalne.ConnectionString;
                    SQLConnection.Open();
                    SQLCommand.ExecuteNonQuery();
                    SQLConnection.Close();
                    SQLConnection.Dispose();
                }
            }
        }

		/// <summary>
		/// Przenosi maile konfiguracji źródłowej do docelowej.
		/// </summary>
		/// <param name="idKonfiguracjiZrodlowej">Identyfikator konfiguracji źródłowej</param>
		/// <param name="idKonfiguracjiDecelowej">Identyfikator konfiguracji docelowej</param>
		public static void PrzepnijMaileNaKonfiguracje(int? idKonfiguracjiZrodlowej, int? idKonfiguracjiDecelowej)
		{
			// Moves all emails from the source configuration to the target one in a single
			// procedure call. Both ids are int? and are assigned directly.
			using (SqlConnection SQLConnection = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("[dbo].[ZD_sp_Przepnij_Maile_Pomiedzy_Konfiguracjami]", SQLConnection))
				{
					SQLCommand.Parameters.Add("@ID_KONFIGURACJI_ZRODLOWEJ", SqlDbType.Int).Value = idKonfiguracjiZrodlowej;
					SQLCommand.Parameters.Add("@ID_KONFIGURACJI_DOCELOWEJ", SqlDbType.Int).Value = idKonfiguracjiDecelowej;
					SQLCommand.CommandType = CommandType.StoredProcedure;

					SQLConnection.ConnectionString = Globalne.ConnectionString;
					SQLConnection.Open();
					SQLCommand.ExecuteNonQuery();
					SQLConnection.Close();
					SQLConnection.Dispose();
				}
			}
		}

		/// <summary>
		/// Dodaje do tabeli przeanalizowane adresy
		/// </summary>
		/// <param name="idEmail">id Emaila</param>
		/// <param name="strAdresy">Lista adresów</param>
		/// <param name="strPole">Pole, w którym występuje intersekcja. W przypadku, gdy Od, podaje się OD, w przypadku reszty TODWUDW</param>
		public static void DodajIntersekcje(int idEmail, string strAdresy, string strPole)
		{
			// Stores the addresses of one email split for the field given in strPole. The email id
			// is bound as VarChar text.
			using (SqlConnection SQLConnection = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("[dbo].[ZD_sp_Email_Intersekcja]", SQLConnection))
				{
					SQLCommand.Parameters.Add("@IdEmail", SqlDbType.VarChar).Value = idEmail;
					// Only a comma followed by a space becomes a semicolon. For example, "A, B,C"
					// is sent as "A;B,C". A null strAdresy throws before any connection is opened.
					SQLCommand.Parameters.Add("@AdresyEmail", SqlDbType.VarChar).Value = strAdresy.Replace(", ", ";");
					SQLCommand.Parameters.Add("@Pole", SqlDbType.VarChar).Value = strPole;
					SQLCommand.CommandType = CommandType.StoredProcedure;

					SQLConnection.ConnectionString = Globalne.ConnectionString;
					SQLConnection.Open();
					SQLCommand.ExecuteNonQuery();
					SQLConnection.Close();
					SQLConnection.Dispose();
				}
			}
		}

		/// <summary>
		/// Dodaje wszystkie wpisane adresy email
		/// </summary>
		/// <param name="strAdresy">Lista adresów</param>
		public static void DodajAdresyEmail(string strAdresy)
		{
			// Saves the typed addresses in one call, after the same separator change as
			// DodajIntersekcje.
			using (SqlConnection SQLConnection = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("[dbo].[ZD_sp_Dodaj_Adresy_Email]", SQLConnection))
				{
					// Separators are changed first, then every double quote is removed. For
					// example, "\"N\" <A>, B" becomes "N <A>;B".
					SQLCommand.Parameters.Add("@AdresyEmail", SqlDbType.VarChar).Value = strAdresy.Replace(", ", ";").Replace("\"", "");
					SQLCommand.CommandType = CommandType.StoredProcedure;

					SQLConnection.ConnectionString = Globalne.ConnectionString;
					SQLConnection.Open();
					SQLCommand.ExecuteNonQuery();
					SQLConnection.Close();
					SQLConnection.Dispose();
				}
			}
		}

		/// <summary>
		/// Pobiera ustawienia kontrolki z bazy danych
		/// </summary>
		/// <param name="KodKontrolki">Kod kontrolki</param>
		public static DataTable PobierzUstawieniaKontrolek(string KodKontrolki)
		{
			// Returns the saved settings rows of one control for the current company, program and
			// user as a DataTable.
			using (SqlConnection SQLConnection = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("[dbo].[ZD_sp_Pobierz_Ustawienia_Kontrolek]", SQLConnection))
				{
					DataTable dtDane = new DataTable();
					SQLCommand.Parameters.Add("@IdFirmy", SqlDbType.Int).Value = Globalne.IdFirmy;
					SQLCommand.Parameters.Add("@IdProgramu", SqlDbType.Int).Value = Globalne.IdProgramu;
					SQLCommand.Parameters.Add("@IdUzytkownika", SqlDbType.Int).Value = Globalne.IdUzytkownika;
					SQLCommand.Parameters.Add("@Kontrolka", SqlDbType.VarChar).Value = KodKontrolki;
					SQLCommand.CommandType = CommandType.StoredProcedure;

					SQLConnection.ConnectionString = Globalne.ConnectionString;
					SQLConnection.Open();
					dtDane.Load(SQLCommand.ExecuteReader());
					SQLConnection.Close();
					SQLConnection.Dispose();

					return dtDane;
				}
			}
		}

        /// <summary>
        /// Pobiera ustawienia kontrolki z bazy danych jako strumień
        /// </summary>
        /// <param name="KodKontrolki">Kod kontrolki</param>
        public static System.IO.Stream PobierzUstawieniaKontrolekStream(string KodKontrolki)
        {
            // Reads the same procedure as PobierzUstawieniaKontrolek but keeps only the first
            // column of the first row. That value is returned as a UTF-8 MemoryStream positioned
            // at its start.
            using (SqlConnection SQLConnection = new SqlConnection())
            {
                using (SqlCommand SQLCommand = new SqlCommand("[dbo].[ZD_sp_Pobierz_Ustawienia_Kontrolek]", SQLConnection))
                {
                    SQLCommand.Parameters.Add("@IdFirmy", SqlDbType.Int).Value = Globalne.IdFirmy;
                    SQLCommand.Parameters.Add("@IdProgramu", SqlDbType.Int).Value = Globalne.IdProgramu;
                    SQLCommand.Parameters.Add("@IdUzytkownika", SqlDbType.Int).Value = Globalne.IdUzytkownika;
                    SQLCommand.Parameters.Add("@Kontrolka", SqlDbType.VarChar).Value = KodKontrolki;
                    SQLCommand.CommandType = CommandType.StoredProcedure;

                    SQLConnection.ConnectionString = Globalne.ConnectionString;
                    SQLConnection.Open();
                    // ExecuteScalar gives null when no row exists. A DBNull value would instead
                    // produce an empty stream.
                    object o =  SQLCommand.ExecuteScalar();
                    SQLConnection.Close();
                    SQLConnection.Dispose();

                    if (o == null)
                        return null;

                    // The bytes are UTF-8, which matches the default encoding of the StreamReader
                    // in ZapiszUstawieniaKontrolek. Text saved there therefore reads back here
                    // unchanged.
                    System.IO.Stream stream = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(o.ToString()));

                    return stream;
                }
            }
        }

        /// <summary>
        /// Zapisuje ustawienia kontrolki w bazie danych
        /// </summary>
        /// <param name="KodKontrolki">Kod kontrolki</param>
        public static void ZapiszUstawieniaKontrolek(System.IO.Stream stream, string KodKontrolki)
        {
            // The stream is rewound so that the whole content is read, even if the writer left the
            // position at the end. This requires a seekable stream.
            stream.Seek(0, System.IO.SeekOrigin.Begin);

            // Before anything is bound, the reader decodes the stream from its start, as UTF-8
            // unless a byte-order mark says otherwise.
            System.IO.StreamReader sr = new System.IO.StreamReader(stream);

            using (SqlConnection SQLConnection = new SqlConnection())
            {
                using (SqlCommand SQLCommand = new SqlCommand("[dbo].[ZD_sp_Zapisz_Ustawienia_Kontrolek]", SQLConnection))
                {
                    SQLCommand.Parameters.Add("@IdFirmy", SqlDbType.Int).Value = Globalne.IdFirmy;
                    SQLCommand.Parameters.Add("@IdProgramu", SqlDbType.Int).Value = Globalne.IdProgramu;
                    SQLCommand.Parameters.Add("@IdUzytkownika", SqlDbType.Int).Value = Globalne.IdUzytkownika;
                    SQLCommand.Parameters.Add("@Kontrolka", SqlDbType.VarChar).Value = KodKontrolki;

                    // A size of -1 declares varchar(max), so the XML is not cut to a fixed length.
                    SQLCommand.Parameters.Add("@UstawieniaXml", SqlDbType.VarChar, -1).Value = sr.ReadToEnd();
                    // The width and height are sent as SQL NULL. This overload saves only the XML,
                    // while the width/height overload sends NULL XML instead.
                    SQLCommand.Parameters.Add("@Szerokosc", SqlDbType.Int).Value = System.Data.SqlTypes.SqlInt32.Null;
                    SQLCommand.Parameters.Add("@Wysokosc", SqlDbType.Int).Value = System.Data.SqlTypes.SqlInt32.Null;

                    SQLCommand.CommandType = CommandType.StoredProcedure;

                    SQLConnection.ConnectionString = Globalne.ConnectionString;
                    SQLConnection.Open();
                    SQLCommand.ExecuteNonQuery();
                    SQLConnection.Close();
                    SQLConnection.Dispose();
                }
            }
        }
		
		/// <summary>
		/// Pobiera z bazy danych zmienne zdefiniowane przez użytkownika
		/// </summary>
		public static DataTable PobierzZmienne()
		{
			// Returns the variables for the current program only. Company and user are not sent.
			using (SqlConnection SQLConnection = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("[dbo].[ZD_Sp_PobierzZmienne]", SQLConnection))
				{
					DataTable dtDane = new DataTable();
					SQLCommand.Parameters.Add("@Id_Programu", SqlDbType.Int).Value = Globalne.IdProgramu;
					SQLCommand.CommandType = CommandType.StoredProcedure;

					SQLConnection.ConnectionString = Globalne.ConnectionString;
					SQLConnection.Open();
					dtDane.Load(SQLCommand.ExecuteReader());
					SQLConnection.Close();
					SQLConnection.Dispose();

					return dtDane;
				}
			}
		}		
		
		/// <summary>
		/// Zapisuje rozmiar kontrolki w bazie danych
        /// </summary>
		/// <param name="KodKontrolki">Kod kontrolki</param>
		public static void ZapiszUstawieniaKontrolek(string KodKontrolki, int Szerokosc, int Wysokosc)
		 {
			// Saves a control's width and height through the same procedure as the XML overload.
			// The XML parameter is sent as SQL NULL.
			using (SqlConnection SQLConnection = new SqlConnection())
			{
				using (SqlCommand SQLCommand = new SqlCommand("[dbo].[ZD_sp_Zapisz_Ustawienia_Kontrolek]", SQLConnection))
				{
					SQLCommand.Parameters.Add("@IdFirmy", SqlDbType.Int).Value = Globalne.IdFirmy;
					SQLCommand.Parameters.Add("@IdProgramu", SqlDbType.Int).Value = Globalne.IdProgramu;
					SQLCommand.Parameters.Add("@IdUzytkownika", SqlDbType.Int).Value = Globalne.IdUzytkownika;
					SQLCommand.Parameters.Add("@Kontrolka", SqlDbType.VarChar).Value = KodKontrolki;

					// DBNull.Value makes the XML an explicit NULL. The two overloads therefore
					// differ only in which values are NULL.
					SQLCommand.Parameters.Add("@UstawieniaXml", SqlDbType.VarChar).Value = System.DBNull.Value;
					SQLCommand.Parameters.Add("@Szerokosc", SqlDbType.Int).Value = Szerokosc;
					SQLCommand.Parameters.Add("@Wysokosc", SqlDbType.Int).Value = Wysokosc;

					SQLCommand.CommandType = CommandType.StoredProcedure;
					
					SQLConnection.ConnectionString = Globalne.ConnectionString;
					SQLConnection.Open();
					SQLCommand.ExecuteNonQuery();
					SQLConnection.Close();
					SQLConnection.Dispose();
				}
			}
		}
		
	#endregion

    }
}
