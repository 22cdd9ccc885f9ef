-- The mail library's database (PostgreSQL, served to the library by the SQL Server stand-in).
-- One function per stored procedure that ProceduryWbudowane calls: parameters named and typed as
-- its wrapper sends them (NULL default for each), result columns named as the callers read them.
-- Loading this file resets the database.
DROP SCHEMA IF EXISTS public CASCADE;
CREATE SCHEMA public;

-- ---------- Tables ----------
CREATE TABLE zd_wersja (wersja text NOT NULL);
INSERT INTO zd_wersja VALUES ('8.10.6');

CREATE TABLE zd_email_folder (
    id_folderu serial PRIMARY KEY, kod text NOT NULL, nazwa_folderu text NOT NULL, domyslny boolean NOT NULL DEFAULT false,
    id_firmy int, id_programu int, id_uzytkownika int, id_konfiguracji int);
INSERT INTO zd_email_folder (id_folderu, kod, nazwa_folderu, domyslny) VALUES
    (1, 'Received', 'Odebrane', true), (2, 'Sent', 'Wysłane', true), (3, 'Outbox', 'Do wysłania', true), (4, 'Deleted', 'Usunięte', true);
SELECT setval('zd_email_folder_id_folderu_seq', 4);

CREATE TABLE zd_email_konfiguracja (
    id serial PRIMARY KEY, nazwa text, adres_email text, login text, haslo text,
    serwer_poczty_wychodzacej text, port_poczty_wychodzacej int, ssl_poczty_wychodzacej text, aut_poczty_wychodzacej text,
    serwer_poczty_przychodzacej text, port_poczty_przychodzacej int, ssl_poczty_przychodzacej text, aut_poczty_przychodzacej text,
    imap boolean NOT NULL DEFAULT true, kasuj_emaile boolean NOT NULL DEFAULT false, interwal int, odbierz boolean NOT NULL DEFAULT false,
    konto_indywidualne boolean NOT NULL DEFAULT false, potwierdzenie_odbioru boolean NOT NULL DEFAULT false, nr_skrzynki int,
    id_firmy int, id_programu int, id_uzytkownika int);

CREATE TABLE zd_konfiguracja_poz (id_konfiguracji int NOT NULL, kod text NOT NULL, wartosc text, wartosc_domyslna text,
    PRIMARY KEY (id_konfiguracji, kod));

CREATE TABLE zd_email_kategoria (id serial PRIMARY KEY, nazwa text NOT NULL);
INSERT INTO zd_email_kategoria (nazwa) VALUES ('Kategoria czerwona'), ('Kategoria zielona'), ('Kategoria niebieska'), ('Kategoria żółta');

CREATE TABLE zd_email (
    id serial PRIMARY KEY, email_do text, email_dw text, email_od text, email_udw text, tresc text, data timestamp,
    liczba_zalacznikow int, potwierdzenie_odczytu boolean, priorytet text, temat text, email_inreplyto text,
    email_messageid text, pop3_uniqueid text, email_przeczytany boolean, email_roboczy boolean, email_wyslany boolean,
    id_folderu int REFERENCES zd_email_folder, id_konfiguracji int, id_firmy int, id_uzytkownika int, id_programu int,
    email_mime text, id_kategoria_emaila int REFERENCES zd_email_kategoria);

CREATE TABLE zd_adres_email (id serial PRIMARY KEY, adres text NOT NULL UNIQUE);
CREATE TABLE zd_email_intersekcja (id_email int NOT NULL REFERENCES zd_email ON DELETE CASCADE, id_adresu int NOT NULL REFERENCES zd_adres_email, pole text NOT NULL);

-- Selections: a user (session id = user id) marks mails for operations on the selected mails.
CREATE TABLE zd_email_zaznaczone (id_auto serial PRIMARY KEY, id_sesji int, uzycie int, id int, id2 int);

CREATE TABLE zd_email_podpis (id serial PRIMARY KEY, nazwa text, podpis text, podpis_domyslny boolean NOT NULL DEFAULT false,
    id_firmy int, id_uzytkownika int, id_konfiguracji int, id_programu int);

-- Filled by the host program: a session's parameters and the address book.
CREATE TABLE zd_parametry (id_sesji text NOT NULL, kod text NOT NULL, wartosc text);
CREATE TABLE zd_ksiazka_adresowa (id_obiektu int NOT NULL, kod text NOT NULL, nazwa text, email text, id_programu int, id_firmy int);

-- Links of a mail to the objects of the session or to an address-book pick.
CREATE TABLE zd_email_obiekty (id_email int NOT NULL REFERENCES zd_email ON DELETE CASCADE, kod text, id_obiektu int,
    id_programu int, id_sesji text, adresat text);

CREATE TABLE "ZD_EMAIL_Pop3Id" ("Guid" text, "Pop3Id" text, "Pozycja" int, "Id_konfiguracji" int);
CREATE TABLE zd_email_usuniety (pop3id text PRIMARY KEY);
CREATE TABLE zd_ustawienia_kontrolek (id_firmy int, id_programu int, id_uzytkownika int, kontrolka text NOT NULL,
    ustawieniaxml text, szerokosc int, wysokosc int);
CREATE TABLE zd_zmienne (id serial PRIMARY KEY, id_programu int, nazwa text NOT NULL, wartosc text);

CREATE VIEW zd_email_v AS
SELECT e.id, e.email_od, e.email_do, e.data, e.tresc, e.liczba_zalacznikow, e.potwierdzenie_odczytu, e.priorytet, e.temat,
       e.email_messageid, e.id_kategoria_emaila, e.id_konfiguracji, e.id_folderu,
       (SELECT count(*)::int FROM zd_email_zaznaczone z WHERE z.id = e.id) AS zaznaczone, e.email_przeczytany
FROM zd_email e;

-- ---------- Helpers ----------
-- The addresses of a ';'-separated list, each as its bare address ("Name <a@b>" gives a@b).
CREATE FUNCTION zd_adresy(lista text) RETURNS SETOF text LANGUAGE sql IMMUTABLE AS $$
    SELECT DISTINCT trim(COALESCE(substring(a FROM '<([^>]*)>'), a))
    FROM unnest(string_to_array(lista, ';')) a WHERE trim(COALESCE(substring(a FROM '<([^>]*)>'), a)) <> '' $$;

CREATE FUNCTION zd_folder(p_kod text) RETURNS int LANGUAGE sql STABLE AS $$
    SELECT id_folderu FROM zd_email_folder WHERE kod = p_kod AND domyslny $$;

-- The mails the user has selected.
CREATE FUNCTION zd_zaznaczone(p_uzytkownik int) RETURNS SETOF int LANGUAGE sql STABLE AS $$
    SELECT DISTINCT id FROM zd_email_zaznaczone WHERE id_sesji = p_uzytkownik $$;

-- ---------- Version and passwords ----------
CREATE FUNCTION zd_sp_pobierz_wersje_epoczty() RETURNS TABLE (wersja text) LANGUAGE sql AS $$ SELECT wersja FROM zd_wersja $$;

CREATE FUNCTION zd_sp_zakodujhaslo(haslo text DEFAULT NULL) RETURNS TABLE (haslozakodowane text) LANGUAGE sql AS $$
    SELECT encode(convert_to(haslo, 'UTF8'), 'base64') $$;
CREATE FUNCTION zd_sp_odkodujhaslo(haslo text DEFAULT NULL) RETURNS TABLE (hasloodkodowane text) LANGUAGE sql AS $$
    SELECT convert_from(decode(haslo, 'base64'), 'UTF8') $$;

-- ---------- Accounts ----------
CREATE FUNCTION zd_sp_zapisz_konfiguracje_konta(nazwakonta text DEFAULT NULL, adresemail text DEFAULT NULL, login text DEFAULT NULL,
    haslo text DEFAULT NULL, smtpport int DEFAULT NULL, smtp text DEFAULT NULL, sslsmtp text DEFAULT NULL, pop3port int DEFAULT NULL,
    pop3 text DEFAULT NULL, sslpop3 text DEFAULT NULL, typautpop3 text DEFAULT NULL, typautsmtp text DEFAULT NULL,
    imap boolean DEFAULT NULL, idfirmy int DEFAULT NULL, iduzytkownika int DEFAULT NULL, idprogramu int DEFAULT NULL,
    kasujemaile boolean DEFAULT NULL, kontoindywidualne boolean DEFAULT NULL, interwal int DEFAULT NULL, odbierz boolean DEFAULT NULL,
    nr_skrzynki int DEFAULT NULL, potwierdzenieodbioru boolean DEFAULT NULL) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
    UPDATE zd_email_konfiguracja k SET nazwa = nazwakonta, adres_email = adresemail, login = $3, haslo = $4,
        serwer_poczty_wychodzacej = smtp, port_poczty_wychodzacej = smtpport, ssl_poczty_wychodzacej = sslsmtp, aut_poczty_wychodzacej = typautsmtp,
        serwer_poczty_przychodzacej = pop3, port_poczty_przychodzacej = pop3port, ssl_poczty_przychodzacej = sslpop3, aut_poczty_przychodzacej = typautpop3,
        imap = COALESCE($13, true), kasuj_emaile = COALESCE(kasujemaile, false), interwal = $19, odbierz = COALESCE($20, false),
        konto_indywidualne = COALESCE(kontoindywidualne, false), potwierdzenie_odbioru = COALESCE(potwierdzenieodbioru, false), nr_skrzynki = $21
    WHERE k.id_firmy = idfirmy AND k.id_programu = idprogramu AND k.id_uzytkownika IS NOT DISTINCT FROM iduzytkownika;
    IF NOT FOUND THEN
        INSERT INTO zd_email_konfiguracja (nazwa, adres_email, login, haslo, serwer_poczty_wychodzacej, port_poczty_wychodzacej,
            ssl_poczty_wychodzacej, aut_poczty_wychodzacej, serwer_poczty_przychodzacej, port_poczty_przychodzacej, ssl_poczty_przychodzacej,
            aut_poczty_przychodzacej, imap, kasuj_emaile, interwal, odbierz, konto_indywidualne, potwierdzenie_odbioru, nr_skrzynki,
            id_firmy, id_programu, id_uzytkownika)
        VALUES (nazwakonta, adresemail, $3, $4, smtp, smtpport, sslsmtp, typautsmtp, pop3, pop3port, sslpop3, typautpop3, COALESCE($13, true),
            COALESCE(kasujemaile, false), $19, COALESCE($20, false), COALESCE(kontoindywidualne, false), COALESCE(potwierdzenieodbioru, false), $21,
            idfirmy, idprogramu, iduzytkownika);
    END IF;
END $$;

CREATE FUNCTION zd_sp_pobierz_konfiguracje_konta(iduzytkownika int DEFAULT NULL, idprogramu int DEFAULT NULL, idfirmy int DEFAULT NULL,
    kontoindywidualne boolean DEFAULT NULL) RETURNS SETOF zd_email_konfiguracja LANGUAGE sql AS $$
    SELECT * FROM zd_email_konfiguracja k WHERE k.id_firmy = $3 AND k.id_programu = $2 AND k.id_uzytkownika IS NOT DISTINCT FROM $1 ORDER BY k.id $$;

CREATE FUNCTION zd_zapiszkonfiguracjepoz(id_konfiguracji text DEFAULT NULL, kod text DEFAULT NULL, wartosc text DEFAULT NULL,
    wartosc_domyslna text DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
    INSERT INTO zd_konfiguracja_poz VALUES ($1::int, $2, $3, $4)
    ON CONFLICT (id_konfiguracji, kod) DO UPDATE SET wartosc = EXCLUDED.wartosc, wartosc_domyslna = EXCLUDED.wartosc_domyslna $$;

CREATE FUNCTION zd_pobierz_konfiguracje_poz(id_konfiguracji int DEFAULT NULL) RETURNS TABLE (kod text, wartosc text, wartosc_domyslna text)
LANGUAGE sql AS $$ SELECT p.kod, p.wartosc, p.wartosc_domyslna FROM zd_konfiguracja_poz p WHERE p.id_konfiguracji = $1 ORDER BY p.kod $$;

CREATE FUNCTION zd_sp_usun_emaile_konfiguracji(id_konfiguracji int DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
    DELETE FROM zd_email e WHERE e.id_konfiguracji = $1 $$;

CREATE FUNCTION zd_sp_usun_konfiguracje(id_konfiguracji int DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
    DELETE FROM zd_konfiguracja_poz p WHERE p.id_konfiguracji = $1;
    DELETE FROM zd_email_podpis p WHERE p.id_konfiguracji = $1;
    DELETE FROM zd_email_konfiguracja k WHERE k.id = $1 $$;

CREATE FUNCTION zd_sp_przepnij_maile_pomiedzy_konfiguracjami(id_konfiguracji_zrodlowej int DEFAULT NULL, id_konfiguracji_docelowej int DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$ UPDATE zd_email e SET id_konfiguracji = $2 WHERE e.id_konfiguracji = $1 $$;

-- ---------- Folders ----------
CREATE FUNCTION zd_sp_pobierz_foldery(idfirmy int DEFAULT NULL, idprogramu int DEFAULT NULL, iduzytkownika int DEFAULT NULL,
    idkonfiguracji int DEFAULT NULL, domyslny boolean DEFAULT NULL) RETURNS TABLE (id_folderu int, kod text, nazwa_folderu text)
LANGUAGE sql AS $$
    SELECT f.id_folderu, f.kod, f.nazwa_folderu FROM zd_email_folder f
    WHERE f.domyslny OR (NOT COALESCE($5, false) AND f.id_firmy = $1 AND f.id_programu = $2
                         AND f.id_uzytkownika IS NOT DISTINCT FROM $3 AND f.id_konfiguracji = $4)
    ORDER BY f.id_folderu $$;

-- ---------- Mails ----------
CREATE FUNCTION zd_sp_dodaj_email(email_do text DEFAULT NULL, email_dw text DEFAULT NULL, email_od text DEFAULT NULL, email_udw text DEFAULT NULL,
    tresc text DEFAULT NULL, data timestamp DEFAULT NULL, liczba_zalacznikow int DEFAULT NULL, potwierdzenie_odczytu boolean DEFAULT NULL,
    priorytet text DEFAULT NULL, temat text DEFAULT NULL, email_inreplyto text DEFAULT NULL, email_messageid text DEFAULT NULL,
    pop3_uniqueid text DEFAULT NULL, email_przeczytany boolean DEFAULT NULL, email_roboczy boolean DEFAULT NULL, email_wyslany boolean DEFAULT NULL,
    id_folderu int DEFAULT NULL, id_konfiguracji int DEFAULT NULL, id_firmy int DEFAULT NULL, id_uzytkownika int DEFAULT NULL,
    id_programu int DEFAULT NULL, email_mime text DEFAULT NULL) RETURNS TABLE ("ID" int) LANGUAGE sql AS $$
    INSERT INTO zd_email (email_do, email_dw, email_od, email_udw, tresc, data, liczba_zalacznikow, potwierdzenie_odczytu, priorytet, temat,
        email_inreplyto, email_messageid, pop3_uniqueid, email_przeczytany, email_roboczy, email_wyslany, id_folderu, id_konfiguracji,
        id_firmy, id_uzytkownika, id_programu, email_mime)
    VALUES ($1, $2, $3, $4, $5, $6, $7, $8, $9, $10, $11, $12, $13, $14, $15, $16, $17, $18, $19, $20, $21, $22)
    RETURNING id $$;

CREATE FUNCTION zd_sp_zapisz_email(email_do text DEFAULT NULL, email_od text DEFAULT NULL, tresc text DEFAULT NULL, data timestamp DEFAULT NULL,
    liczba_zalacznikow int DEFAULT NULL, potwierdzenie_odczytu boolean DEFAULT NULL, priorytet text DEFAULT NULL, temat text DEFAULT NULL,
    email_mime text DEFAULT NULL, id_folderu int DEFAULT NULL, id int DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
    UPDATE zd_email e SET email_do = $1, email_od = $2, tresc = $3, data = $4, liczba_zalacznikow = $5, potwierdzenie_odczytu = $6,
        priorytet = $7, temat = $8, email_mime = $9, id_folderu = $10, email_wyslany = ($10 = zd_folder('Sent')) OR e.email_wyslany
    WHERE e.id = $11 $$;

CREATE FUNCTION zd_sp_pobierz_email_mime_format(emailid int DEFAULT NULL) RETURNS TABLE (email_mime_format text) LANGUAGE sql AS $$
    SELECT e.email_mime FROM zd_email e WHERE e.id = $1 $$;

CREATE FUNCTION zd_sp_zapisz_tresc(id int DEFAULT NULL, tresc text DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
    UPDATE zd_email e SET tresc = $2 WHERE e.id = $1 $$;

CREATE FUNCTION zd_sp_pobierz_tresc(emailid int DEFAULT NULL) RETURNS TABLE (tresc text) LANGUAGE sql AS $$
    SELECT e.tresc FROM zd_email e WHERE e.id = $1 $$;

CREATE FUNCTION zd_sp_pobierz_emaile(iduzytkownika int DEFAULT NULL, idfirmy int DEFAULT NULL, idprogramu int DEFAULT NULL,
    idkonfiguracji int DEFAULT NULL, idfolderu int DEFAULT NULL) RETURNS SETOF zd_email_v LANGUAGE sql AS $$
    SELECT v.* FROM zd_email_v v JOIN zd_email e ON e.id = v.id
    WHERE e.id_konfiguracji = $4 AND e.id_folderu = $5 AND ($1 IS NULL OR e.id_uzytkownika = $1)
    ORDER BY v.data DESC, v.id DESC $$;

CREATE FUNCTION zd_sp_policz_emaile(idkonfiguracji int DEFAULT NULL, idfolderu int DEFAULT NULL, iduzytkownika int DEFAULT NULL,
    idfirmy int DEFAULT NULL, idprogramu int DEFAULT NULL) RETURNS TABLE (ilosc int) LANGUAGE sql AS $$
    SELECT count(*)::int FROM zd_email e WHERE e.id_konfiguracji = $1 AND e.id_folderu = $2 AND ($3 IS NULL OR e.id_uzytkownika = $3) $$;

CREATE FUNCTION zd_sp_ustaw_emailprzeczytany(emailid int DEFAULT NULL, przeczytany boolean DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
    UPDATE zd_email e SET email_przeczytany = $2 WHERE e.id = $1 $$;

CREATE FUNCTION zd_sp_zapisz_emaile_przeczytany(iduzytkownika int DEFAULT NULL, przeczytany boolean DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
    UPDATE zd_email e SET email_przeczytany = $2 WHERE e.id IN (SELECT zd_zaznaczone($1)) $$;

CREATE FUNCTION zd_sp_przenies_email_do_usunietych(idemail int DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
    UPDATE zd_email e SET id_folderu = zd_folder('Deleted') WHERE e.id = $1 $$;

CREATE FUNCTION zd_sp_zapisz_usuniecia_emaili(iduzytkownika int DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
    UPDATE zd_email e SET id_folderu = zd_folder('Deleted') WHERE e.id IN (SELECT zd_zaznaczone($1)) $$;

CREATE FUNCTION zd_sp_przenies_email_do_wyslanych(idemail int DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
    UPDATE zd_email e SET id_folderu = zd_folder('Sent'), email_wyslany = true WHERE e.id = $1 $$;

-- ---------- Addresses and intersections ----------
CREATE FUNCTION zd_sp_dodaj_adresy_email(adresyemail text DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
    INSERT INTO zd_adres_email (adres) SELECT zd_adresy($1) ON CONFLICT (adres) DO NOTHING $$;

CREATE FUNCTION zd_sp_email_intersekcja(idemail text DEFAULT NULL, adresyemail text DEFAULT NULL, pole text DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
    INSERT INTO zd_adres_email (adres) SELECT zd_adresy($2) ON CONFLICT (adres) DO NOTHING;
    INSERT INTO zd_email_intersekcja (id_email, id_adresu, pole)
    SELECT $1::int, a.id, $3 FROM zd_adres_email a WHERE a.adres IN (SELECT zd_adresy($2)) $$;

CREATE FUNCTION zd_sp_email_usunintersekcja(idemail int DEFAULT NULL, pole text DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
    DELETE FROM zd_email_intersekcja i WHERE i.id_email = $1 AND i.pole = $2 $$;

-- ---------- Categories ----------
CREATE FUNCTION zd_sp_pobierz_kategorie() RETURNS TABLE (id int, nazwa text) LANGUAGE sql AS $$
    SELECT k.id, k.nazwa FROM zd_email_kategoria k ORDER BY k.id $$;

CREATE FUNCTION zd_sp_zapisz_kategorie_emaila(idemail text DEFAULT NULL, idkategoria text DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
    UPDATE zd_email e SET id_kategoria_emaila = $2::int WHERE e.id = $1::int $$;

CREATE FUNCTION zd_sp_zapisz_kategorie_w_emailach(iduzytkownika text DEFAULT NULL, idkategoria text DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
    UPDATE zd_email e SET id_kategoria_emaila = $2::int WHERE e.id IN (SELECT zd_zaznaczone($1::int)) $$;

CREATE FUNCTION zd_sp_zmien_nazwe_kategorii(idkategorii text DEFAULT NULL, nazwa text DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
    UPDATE zd_email_kategoria k SET nazwa = $2 WHERE k.id = $1::int $$;

-- ---------- Selections ----------
CREATE FUNCTION zd_sp_dodaj_email_zaznaczenie(idsesji int DEFAULT NULL, uzycie int DEFAULT NULL, id int DEFAULT NULL, id2 int DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO zd_email_zaznaczone (id_sesji, uzycie, id, id2) SELECT $1, $2, $3, $4
    WHERE NOT EXISTS (SELECT 1 FROM zd_email_zaznaczone z WHERE z.id_sesji = $1 AND z.uzycie = $2 AND z.id = $3 AND z.id2 IS NOT DISTINCT FROM $4) $$;

CREATE FUNCTION zd_sp_odznacz_email_zaznaczenia(idsesji int DEFAULT NULL, uzycie int DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
    DELETE FROM zd_email_zaznaczone z WHERE z.id_sesji = $1 AND z.uzycie = $2 $$;

CREATE FUNCTION zd_sp_usun_email_zaznaczenie(idsesji int DEFAULT NULL, id int DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
    DELETE FROM zd_email_zaznaczone z WHERE z.id_sesji = $1 AND z.id = $2 $$;

CREATE FUNCTION zd_sp_usun_wszystkie_zaznaczenia(iduzytkownika int DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
    DELETE FROM zd_email_zaznaczone z WHERE z.id_sesji = $1 $$;

-- ---------- Signatures ----------
CREATE FUNCTION zd_sp_zapisz_podpis_konta(idfirmy int DEFAULT NULL, iduzytkownika int DEFAULT NULL, id int DEFAULT NULL, idkonfiguracji int DEFAULT NULL,
    idprogramu int DEFAULT NULL, podpis text DEFAULT NULL, nazwa text DEFAULT NULL, podpisdomyslny boolean DEFAULT NULL) RETURNS void LANGUAGE plpgsql AS $$
DECLARE v_id int := $3;
BEGIN
    IF v_id IS NULL THEN
        INSERT INTO zd_email_podpis (nazwa, podpis, podpis_domyslny, id_firmy, id_uzytkownika, id_konfiguracji, id_programu)
        VALUES ($7, $6, COALESCE($8, false), $1, $2, $4, $5) RETURNING zd_email_podpis.id INTO v_id;
    ELSE
        UPDATE zd_email_podpis p SET nazwa = $7, podpis = $6, podpis_domyslny = COALESCE($8, false) WHERE p.id = v_id;
    END IF;
    -- One default signature per account scope.
    IF COALESCE($8, false) THEN
        UPDATE zd_email_podpis p SET podpis_domyslny = false
        WHERE p.id <> v_id AND p.id_firmy = $1 AND p.id_programu = $5 AND p.id_konfiguracji = $4 AND p.id_uzytkownika IS NOT DISTINCT FROM $2;
    END IF;
END $$;

CREATE FUNCTION zd_sp_usun_podpis_konta(id int DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
    DELETE FROM zd_email_podpis p WHERE p.id = $1 $$;

CREATE FUNCTION zd_sp_pobierz_podpisy(idfirmy int DEFAULT NULL, iduzytkownika int DEFAULT NULL, idkonfiguracji int DEFAULT NULL, idprogramu int DEFAULT NULL)
RETURNS TABLE (id int, nazwa text, podpis text, podpis_domyslny boolean) LANGUAGE sql AS $$
    SELECT p.id, p.nazwa, p.podpis, p.podpis_domyslny FROM zd_email_podpis p
    WHERE p.id_firmy = $1 AND p.id_programu = $4 AND p.id_konfiguracji = $3 AND p.id_uzytkownika IS NOT DISTINCT FROM $2 ORDER BY p.id $$;

CREATE FUNCTION zd_sp_pobierz_szczegolypodpisu(idpodpisu int DEFAULT NULL) RETURNS TABLE (id int, nazwa text, podpis text, podpis_domyslny boolean)
LANGUAGE sql AS $$ SELECT p.id, p.nazwa, p.podpis, p.podpis_domyslny FROM zd_email_podpis p WHERE p.id = $1 $$;

CREATE FUNCTION zd_sp_pobierz_szczegolypodpisu_ponazwie(id_firmy int DEFAULT NULL, id_programu int DEFAULT NULL, id_konfiguracji int DEFAULT NULL,
    nazwa_podpisu text DEFAULT NULL) RETURNS TABLE (id int, nazwa text, podpis text, podpis_domyslny boolean) LANGUAGE sql AS $$
    SELECT p.id, p.nazwa, p.podpis, p.podpis_domyslny FROM zd_email_podpis p
    WHERE p.id_firmy = $1 AND p.id_programu = $2 AND p.id_konfiguracji = $3 AND p.nazwa = $4 ORDER BY p.id $$;

CREATE FUNCTION zd_sp_pobierz_domyslny_podpis(idfirmy int DEFAULT NULL, iduzytkownika int DEFAULT NULL, idkonfiguracji int DEFAULT NULL, idprogramu int DEFAULT NULL)
RETURNS TABLE (id int) LANGUAGE sql AS $$
    SELECT p.id FROM zd_email_podpis p WHERE p.podpis_domyslny
      AND p.id_firmy = $1 AND p.id_programu = $4 AND p.id_konfiguracji = $3 AND p.id_uzytkownika IS NOT DISTINCT FROM $2
    ORDER BY p.id LIMIT 1 $$;

-- ---------- Session parameters, object links, address book ----------
CREATE FUNCTION zd_sp_pobierz_parametry(idsesji text DEFAULT NULL) RETURNS TABLE (kod text, wartosc text) LANGUAGE sql AS $$
    SELECT p.kod, p.wartosc FROM zd_parametry p WHERE p.id_sesji = $1 ORDER BY p.ctid $$;

-- Links the mail to every object of the session: each parameter row other than the mail's own fields.
CREATE FUNCTION zd_sp_dodaj_email_obiekty(idemail int DEFAULT NULL, idsesji text DEFAULT NULL, idprogramu int DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
    INSERT INTO zd_email_obiekty (id_email, kod, id_obiektu, id_programu, id_sesji)
    SELECT $1, p.kod, p.wartosc::int, $3, $2 FROM zd_parametry p
    WHERE p.id_sesji = $2 AND lower(p.kod) NOT IN ('do', 'temat', 'tresc', 'zalacznik') AND p.wartosc ~ '^\s*-?\d+\s*$' $$;

CREATE FUNCTION zd_sp_dodaj_email_obiekt(idemail int DEFAULT NULL, kod text DEFAULT NULL, idprogramu int DEFAULT NULL, idobiektu int DEFAULT NULL,
    idsesji text DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
    INSERT INTO zd_email_obiekty (id_email, kod, id_obiektu, id_programu, id_sesji) VALUES ($1, $2, $4, $3, $5) $$;

CREATE FUNCTION zd_sp_dodaj_email_obiekt_z_ksiazki(idemail int DEFAULT NULL, kod text DEFAULT NULL, idprogramu int DEFAULT NULL, idobiektu int DEFAULT NULL,
    adresat text DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
    INSERT INTO zd_email_obiekty (id_email, kod, id_obiektu, id_programu, adresat) VALUES ($1, $2, $4, $3, $5) $$;

CREATE FUNCTION zd_sp_pobierz_ksiazke_aplikacja(prgkod int DEFAULT NULL, id_firmy int DEFAULT NULL)
RETURNS TABLE (id_obiektu int, kod text, nazwa text, email text) LANGUAGE sql AS $$
    SELECT k.id_obiektu, k.kod, k.nazwa, k.email FROM zd_ksiazka_adresowa k
    WHERE (k.id_programu IS NULL OR k.id_programu = $1) AND (k.id_firmy IS NULL OR k.id_firmy = $2) ORDER BY k.nazwa $$;

-- ---------- Download bookkeeping ----------
CREATE FUNCTION zd_sp_pobierz_pop3id_do_pobrania(idkonfiguracji int DEFAULT NULL) RETURNS TABLE (pozycja int, pop3id text) LANGUAGE sql AS $$
    SELECT DISTINCT p."Pozycja", p."Pop3Id" FROM "ZD_EMAIL_Pop3Id" p
    WHERE p."Id_konfiguracji" = $1
      AND NOT EXISTS (SELECT 1 FROM zd_email e WHERE e.id_konfiguracji = $1 AND e.pop3_uniqueid = p."Pop3Id")
    ORDER BY 1 $$;

CREATE FUNCTION zd_sp_usun_pop3ids(guid text DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
    DELETE FROM "ZD_EMAIL_Pop3Id" p WHERE p."Guid" = $1 $$;

CREATE FUNCTION zd_sp_pobierz_pop3id_odebrany_email(id_konfiguracji int DEFAULT NULL) RETURNS TABLE (pop3_uniqueid text) LANGUAGE sql AS $$
    SELECT e.pop3_uniqueid FROM zd_email e
    WHERE e.id_konfiguracji = $1 AND e.id_folderu = zd_folder('Received') AND COALESCE(e.pop3_uniqueid, '') <> ''
    ORDER BY e.data DESC, e.id DESC LIMIT 1 $$;

CREATE FUNCTION zd_sp_pobierz_date_najnowszy_email(id_uzytkownika int DEFAULT NULL, id_firmy int DEFAULT NULL, id_programu int DEFAULT NULL)
RETURNS TABLE (data timestamp) LANGUAGE sql AS $$
    SELECT max(e.data) FROM zd_email e WHERE e.id_folderu = zd_folder('Received') AND e.id_firmy = $2 AND e.id_programu = $3
      AND e.id_uzytkownika IS NOT DISTINCT FROM $1 $$;

CREATE FUNCTION zd_sp_dodaj_email_usuniety(idemail text DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
    INSERT INTO zd_email_usuniety VALUES ($1) ON CONFLICT DO NOTHING $$;

CREATE FUNCTION zd_sp_pobierz_email_usuniety(idpop3email text DEFAULT NULL) RETURNS TABLE (pop3id text) LANGUAGE sql AS $$
    SELECT u.pop3id FROM zd_email_usuniety u WHERE u.pop3id = $1 $$;

-- ---------- Control settings and user variables ----------
CREATE FUNCTION zd_sp_pobierz_ustawienia_kontrolek(idfirmy int DEFAULT NULL, idprogramu int DEFAULT NULL, iduzytkownika int DEFAULT NULL,
    kontrolka text DEFAULT NULL) RETURNS TABLE (ustawieniaxml text, szerokosc int, wysokosc int) LANGUAGE sql AS $$
    SELECT u.ustawieniaxml, u.szerokosc, u.wysokosc FROM zd_ustawienia_kontrolek u
    WHERE u.id_firmy = $1 AND u.id_programu = $2 AND u.id_uzytkownika IS NOT DISTINCT FROM $3 AND u.kontrolka = $4 $$;

-- The XML and the size are saved apart: a NULL keeps what is stored.
CREATE FUNCTION zd_sp_zapisz_ustawienia_kontrolek(idfirmy int DEFAULT NULL, idprogramu int DEFAULT NULL, iduzytkownika int DEFAULT NULL,
    kontrolka text DEFAULT NULL, ustawieniaxml text DEFAULT NULL, szerokosc int DEFAULT NULL, wysokosc int DEFAULT NULL) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
    UPDATE zd_ustawienia_kontrolek u SET ustawieniaxml = COALESCE($5, u.ustawieniaxml), szerokosc = COALESCE($6, u.szerokosc), wysokosc = COALESCE($7, u.wysokosc)
    WHERE u.id_firmy = $1 AND u.id_programu = $2 AND u.id_uzytkownika IS NOT DISTINCT FROM $3 AND u.kontrolka = $4;
    IF NOT FOUND THEN
        INSERT INTO zd_ustawienia_kontrolek VALUES ($1, $2, $3, $4, $5, $6, $7);
    END IF;
END $$;

CREATE FUNCTION zd_sp_pobierzzmienne(id_programu int DEFAULT NULL) RETURNS TABLE (id int, nazwa text, wartosc text) LANGUAGE sql AS $$
    SELECT z.id, z.nazwa, z.wartosc FROM zd_zmienne z WHERE z.id_programu IS NULL OR z.id_programu = $1 ORDER BY z.id $$;
